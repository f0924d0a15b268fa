/*
 * In single-player, disables every NetworkRigidbody in the scene one frame after start and returns
 * its Rigidbody to local physics: non-kinematic, with gravity, interpolation and continuous
 * dynamic collision detection.
 */
using UnityEngine;
using System.Collections;
using Unity.Netcode.Components;

public class NeutralizeNetworkRigidbodies : MonoBehaviour
{
    private void Start()
    {
        if (!GameMode.IsMultiplayer)
        {
            StartCoroutine(NeutralizeNextFrame());
        }
    }

    private IEnumerator NeutralizeNextFrame()
    {
        yield return null; // Wait one frame to let Netcode spawn everything

        int count = 0;
        // Only objects that exist and are active at this point are found; anything spawned or
        // activated later keeps its NetworkRigidbody.
        foreach (var nrb in Object.FindObjectsByType<NetworkRigidbody>(FindObjectsSortMode.None))
        {
            nrb.enabled = false;
            var rb = nrb.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.isKinematic = false;
                rb.useGravity = true;
                rb.interpolation = RigidbodyInterpolation.Interpolate;
                rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
                // Objects with no Rigidbody are still disabled but not counted.
                count++;
            }
        }

        Debug.Log($"[SinglePlayer] Neutralized {count} NetworkRigidbodies after spawn.");
    }
}
