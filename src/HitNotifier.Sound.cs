using UnityEngine;
using Unity.Netcode;

public partial class HitNotifier
{
    [ClientRpc]
    private void PlaySoundClientRpc(SFXType type, Vector3 pos, float magnitude)
    {
        SFXManager.Instance.PlaySFX(type, pos, magnitude);
    }
}
