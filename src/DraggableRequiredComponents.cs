using UnityEngine;
using Unity.Netcode;
using Unity.Netcode.Components;

// Requires: NetworkObject, NetworkTransform, Rigidbody, NetworkRigidbody, NetworkedTrackableObject
[RequireComponent(typeof(NetworkObject))]
[RequireComponent(typeof(NetworkTransform))]
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(NetworkRigidbody))]
[RequireComponent(typeof(NetworkedTrackableObject))]
[RequireComponent(typeof(HoldableIdentifier))]
[RequireComponent(typeof(HitNotifier))]

public class DraggableRequiredComponents : MonoBehaviour
{
}
