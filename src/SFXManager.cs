using UnityEngine;

public class SFXManager : MonoBehaviour
{
    public static SFXManager Instance;

    public AudioClip hitClip;
    public AudioClip destructionClip;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// The magnitude is not used yet; every sound plays at full volume.
    /// </summary>
    public void PlaySFX(SFXType type, Vector3 position, float magnitude)
    {
        AudioClip clip = type == SFXType.Hit ? hitClip : destructionClip;
        if (clip == null)
        {
            Debug.LogWarning("No sound set for " + type + ".");
            return;
        }
        AudioSource.PlayClipAtPoint(clip, position);
    }
}
