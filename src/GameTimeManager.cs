/*
 * Runs the match countdown and the end-of-round score flow in both singleplayer and networked
 * play. In singleplayer, Start seeds a local timer and Update counts it down. In multiplayer,
 * OnNetworkSpawn seeds a NetworkVariable that only the server decrements, and every peer displays
 * it. When time runs out, each player's rounded score goes to the leaderboard through
 * HighscoreManager. Each client then reports that score to the server, which waits until the
 * number of reports matches the connected client count. It then broadcasts the highest score to
 * every ResultsPanel.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;
using Unity.Netcode;
using System.Collections.Generic;
using Unity.Services.Leaderboards.Models;
using Unity.Services.Leaderboards;
using System.Threading.Tasks;

public class GameTimeManager : NetworkBehaviour
{
    [Header("Timer Settings")]
    public float startTime = 30f; // Singleplayer default timer; server sets in multiplayer
    public float resultsDisplayTime = -1f;

    [Header("UI")]
    public TMP_Text timerText;
    public ResultsPanel resultsPanel;

    /// <summary>
    /// Counts down only in singleplayer; in multiplayer the displayed time comes from networkTimer
    /// instead.
    /// </summary>
    private float localTimer; // For singleplayer only
    public bool timerActive; // Both modes

    // Networked timer for multiplayer (server sets value, clients read it)
    private NetworkVariable<float> networkTimer = new NetworkVariable<float>();
    // Whether the timer has ended
    private NetworkVariable<bool> timerEnded = new NetworkVariable<bool>(false);

    /// <summary>
    /// Guards the end-of-timer branch so it runs once per round; RestartTimer clears it.
    /// </summary>
    private bool scoreSubmitted;

    // Server-side: track submitted scores by clientId for winner logic
    private Dictionary<ulong, long> submittedScores = new Dictionary<ulong, long>();
    /// <summary>
    /// Makes sure the winner is announced only once per round, even if more score reports arrive
    /// later.
    /// </summary>
    private bool allScoresSubmittedHandled = false;

    public override void OnNetworkSpawn()
    {
        if (GameMode.IsMultiplayer)
        {
            // Listen for timer end
            timerEnded.OnValueChanged += OnTimerEndedChanged;
            timerActive = true;
            scoreSubmitted = false;     // Ensure both will submit

            // Only the server may write these NetworkVariables; clients receive the values through
            // sync.
            if (IsServer)
            {
                networkTimer.Value = startTime;
                timerEnded.Value = false;
            }
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        // Mirrors the subscription condition in OnNetworkSpawn, so the handler is only removed
        // where it was added.
        if (GameMode.IsMultiplayer)
            timerEnded.OnValueChanged -= OnTimerEndedChanged;
    }

    void Start()
    {
        // Multiplayer setup happens in OnNetworkSpawn instead, because the networked timer needs
        // the object to be spawned first.
        if (!GameMode.IsMultiplayer)
        {
            localTimer = startTime;
            timerActive = true;
            scoreSubmitted = false;
        }
    }

    void Update()
    {
        if (!timerActive) return;

        if (GameMode.IsMultiplayer && NetworkManager.Singleton != null)
        {
            // Only the server decrements the shared timer. Clients just render the synced value,
            // so every peer shows the same time.
            if (IsServer)
            {
                networkTimer.Value -= Time.deltaTime;
                if (networkTimer.Value <= 0 && !scoreSubmitted)
                {
                    networkTimer.Value = 0;
                    timerEnded.Value = true; // sync to clients
                    timerActive = false;
                    scoreSubmitted = true;
                    Debug.Log("[GameTimeManager] Timer ended (server).");
                    // Every client, including a host's own client, receives this RPC and submits
                    // its own score, because only the client knows its local PlayerScore.
                    TriggerClientsToSubmitScoreClientRpc();
                }
            }
            if (timerText != null)
                timerText.text = FormatTimeWithMillis(networkTimer.Value);
        }
        else
        {
            localTimer -= Time.deltaTime;
            // The scoreSubmitted check stops a second submission on later frames, even if
            // timerActive is re-enabled before RestartTimer runs.
            if (localTimer <= 0 && !scoreSubmitted)
            {
                localTimer = 0f;
                timerActive = false;
                scoreSubmitted = true;
                Debug.Log("[GameTimeManager] Timer ended (singleplayer).");
                SubmitScoreToLeaderboard();
            }
            if (timerText != null)
                timerText.text = FormatTimeWithMillis(localTimer);
        }
    }

    public void ClearTimer()
    {
        if (timerText != null)
            timerText.text = "";
    }

    private void OnTimerEndedChanged(bool previousValue, bool currentValue)
    {
        // All clients get notified the timer is done
        // Only set local UI/state, NOT submit score here!
        if (currentValue && !scoreSubmitted)
        {
            timerActive = false;
            scoreSubmitted = true;
            Debug.Log("[GameTimeManager] Timer ended (OnValueChanged handler).");
            // Do NOT call SubmitScoreToLeaderboard here!
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void ReturnToLobbyServerRpc()
    {
        // RequireOwnership is false, so any client can ask, but the load runs on the server
        // through the network scene manager so connected clients follow it.
        NetworkManager.SceneManager.LoadScene("MainMenu", LoadSceneMode.Single);
    }

    [ClientRpc]
    void TriggerClientsToSubmitScoreClientRpc()
    {
        Debug.Log("[GameTimeManager] Triggered to submit score (ClientRpc).");
        SubmitScoreToLeaderboard();
    }

    async Task SubmitScoreToLeaderboard()
    {
        // Multiplayer reads the networked totalScore and singleplayer reads localTotalScore.
        // Without a local PlayerScore, nothing is submitted and no panel is shown.
        float finalScore = 0f;
        if (PlayerScore.Local != null)
        {
            Debug.Log($"[GameTimeManager] Submitting score. localTotalScore={PlayerScore.Local.localTotalScore}, totalScore.Value={PlayerScore.Local.totalScore.Value}");
            if (GameMode.IsMultiplayer)
                finalScore = PlayerScore.Local.totalScore.Value;
            else
                finalScore = PlayerScore.Local.localTotalScore;
        }
        else
        {
            Debug.LogWarning("[GameTimeManager] No PlayerScore.Local found at submit time!");
            return;
        }

        LeaderboardEntry entry = null;
        // Math.Round defaults to round-half-to-even, so 12.5 becomes 12 and 13.5 becomes 14.
        long roundedScore = (long)Math.Round(finalScore);

        if (HighscoreManager.Instance != null)
        {
            entry = await HighscoreManager.Instance.SubmitScore(roundedScore);
            if (GameMode.IsMultiplayer)
            {
                // Runs only after the leaderboard call completes. If HighscoreManager is missing,
                // the server never gets this client's score and no winner can be announced.
                SubmitPlayerScoreServerRpc(roundedScore);
            }
        }

        if (resultsPanel != null)
            resultsPanel.Show(roundedScore, entry);
    }

    // Returns "mm:ss:ms" as pseudo-millis (1/100th of second)
    string FormatTimeWithMillis(float seconds)
    {
        // Worked example: 75.43 s gives min 1, sec 15, and hundredths of about 43, which shows as
        // "1:15:43".
        int min = Mathf.FloorToInt(seconds / 60);
        int sec = Mathf.FloorToInt(seconds % 60);
        int hundredths = Mathf.FloorToInt((seconds - (min * 60) - sec) * 100);
        return string.Format("{0}:{1:00}:{2:00}", min, sec, hundredths);
    }

    public void RestartTimer(float newTime)
    {
        // Clients in multiplayer fall through both branches and change nothing; only the server
        // can restart a networked round.
        if (GameMode.IsMultiplayer && NetworkManager.Singleton != null && IsServer)
        {
            networkTimer.Value = newTime;
            timerEnded.Value = false;
            timerActive = true;
            scoreSubmitted = false;
            submittedScores.Clear();
            allScoresSubmittedHandled = false;
        }
        else if (!GameMode.IsMultiplayer)
        {
            localTimer = newTime;
            timerActive = true;
            scoreSubmitted = false;
        }
    }

    // Server-side: called when all have submitted
    private void AnnounceWinnerToAllClients()
    {
        ulong winnerId = 0;
        long winnerScore = long.MinValue;
        // The strict greater-than means a tie keeps whichever entry the dictionary enumerates
        // first.
        foreach (var kv in submittedScores)
        {
            if (kv.Value > winnerScore)
            {
                winnerScore = kv.Value;
                winnerId = kv.Key;
            }
        }
        string winnerName = PlayerNameForId(winnerId);

        AnnounceWinnerClientRpc(winnerName, winnerScore, winnerId);
    }

    [ClientRpc]
    void AnnounceWinnerClientRpc(string winnerName, long winnerScore, ulong winnerId)
    {
        if (resultsPanel != null)
        {
            resultsPanel.SetWinner(winnerName, winnerScore, winnerId);
        }
    }

    // Helper for server: get player name for client id
    string PlayerNameForId(ulong clientId)
    {
        // Looks up the lobby's player list by client id and falls back to "Unknown" when no lobby
        // state or matching entry exists.
        var state = UnityEngine.Object.FindFirstObjectByType<NetworkLobbyState>();
        if (state != null)
        {
            int idx = state.IndexOfClient(clientId);
            if (idx >= 0)
                return state.playerList[idx].playerName.ToString();
        }
        return "Unknown";
    }

    [ServerRpc(RequireOwnership = false)]
    public void SubmitPlayerScoreServerRpc(long score, ServerRpcParams rpcParams = default)
    {
        // The sender id comes from the RPC metadata rather than the caller, so each client can
        // only report for itself.
        ulong clientId = rpcParams.Receive.SenderClientId;

        // A repeated report from the same client is ignored, so the first score sent stands.
        if (!submittedScores.ContainsKey(clientId))
            submittedScores[clientId] = score;

        // The announcement fires when the report count reaches the connected client count at that
        // moment.
        if (!allScoresSubmittedHandled && submittedScores.Count == NetworkManager.Singleton.ConnectedClientsList.Count)
        {
            allScoresSubmittedHandled = true;
            AnnounceWinnerToAllClients();
        }
    }
}
