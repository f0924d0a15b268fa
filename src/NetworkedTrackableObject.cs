using Unity.Netcode;

/// <summary>
/// Marks an object whose position and rotation ObjectStateManager saves and restores.
/// </summary>
public class NetworkedTrackableObject : NetworkBehaviour
{
}
