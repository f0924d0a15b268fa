using Unity.Netcode;

/// <summary>
/// The player's score: a local total in single player, a network total the server writes in
/// multiplayer.
/// </summary>
public class PlayerScore : NetworkBehaviour
{
    public static PlayerScore Local;

    public float localTotalScore;
    public NetworkVariable<float> totalScore = new NetworkVariable<float>();

    private void Awake()
    {
        if (!GameMode.IsMultiplayer)
            Local = this;
    }

    public override void OnNetworkSpawn()
    {
        if (IsOwner)
            Local = this;
    }

    /// <summary>
    /// Called on the server in multiplayer.
    /// </summary>
    public void AddScore(float hit, float distance, float rotation)
    {
        float points = hit + distance + rotation;
        if (GameMode.IsMultiplayer)
            totalScore.Value += points;
        else
            localTotalScore += points;
    }
}
