/*
 * Wraps the Unity Gaming Services leaderboard for one leaderboard id. It keeps a single instance
 * that survives scene loads. Start initialises the services and signs in anonymously, and only
 * then sets IsInitialized and playerId. Submissions attach nickname and UTC timestamp metadata and
 * return the service's entry to the caller. The query helpers only log their JSON results.
 */
using System;
using UnityEngine;
using Unity.Services.Core;
using Unity.Services.Authentication;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Models;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Collections.Generic;

public class HighscoreManager : MonoBehaviour
{
    /// <summary>
    /// Default target for submissions and GetTopScores; some query methods take their own
    /// leaderboardId parameter, which hides this field.
    /// </summary>
    public string leaderboardId = "Top_Disassembler";

    public string playerId { get; private set; }

    public static HighscoreManager Instance { get; private set; }

    /// <summary>
    /// Becomes true only after sign-in finishes, so callers can check it before submitting.
    /// </summary>
    public static bool IsInitialized { get; private set; }

    void Awake()
    {
        // The first instance becomes Instance; any later copy has its GameObject destroyed.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Declared async void, so Unity does not wait for it; other code can run before sign-in
    /// completes.
    /// </summary>
    async void Start()
    {
        // Initialize Unity services
        await UnityServices.InitializeAsync();

        // Sign in anonymously
        if (!AuthenticationService.Instance.IsSignedIn)
        {
            await AuthenticationService.Instance.SignInAnonymouslyAsync();
        }

        playerId = AuthenticationService.Instance.PlayerId;
        IsInitialized = true;
        Debug.Log("Signed in as " + playerId);
    }

    // Singleplayer score submission
    public async Task<LeaderboardEntry> SubmitScore(long score)
    {
        // The nickname comes from the "PlayerName" PlayerPrefs key and defaults to "Player" when
        // none is saved.
        string nickname = PlayerPrefs.GetString("PlayerName", "Player");
        Debug.Log($"[HighscoreManager] Submitting score as {nickname} (local) with score {score}");
        var metadata = new Dictionary<string, string>
        {
            { "nickname", nickname },
            { "timestamp", DateTime.UtcNow.ToString("o") }
        };

        // The score is recorded for the signed-in player, with the metadata attached through the
        // options.
        var playerEntry = await LeaderboardsService.Instance.AddPlayerScoreAsync(
            leaderboardId,
            score,
            new AddPlayerScoreOptions { Metadata = metadata }
        );
        Debug.Log($"[HighscoreManager] Your best score is {playerEntry.Score}");
        var serializedEntry = JsonConvert.SerializeObject(playerEntry);
        Debug.Log(serializedEntry);

        return playerEntry;
    }

    // Multiplayer score submission (per-client)
    public async Task<LeaderboardEntry> SubmitScoreForPlayer(long score, string playerName, string customPlayerId = null)
    {
        // customPlayerId appears only in this log line and falls back to playerId; the nickname
        // metadata uses playerName.
        Debug.Log($"[HighscoreManager] Submitting score for {playerName} (ID: {customPlayerId ?? playerId}) score: {score}");
        var metadata = new Dictionary<string, string>
        {
            { "nickname", playerName },
            { "timestamp", DateTime.UtcNow.ToString("o") }
        };

        var playerEntry = await LeaderboardsService.Instance.AddPlayerScoreAsync(
            leaderboardId,
            score,
            new AddPlayerScoreOptions { Metadata = metadata }
        );

        Debug.Log($"[HighscoreManager] Multiplayer best score is {playerEntry.Score}");
        Debug.Log(JsonConvert.SerializeObject(playerEntry));

        return playerEntry;
    }

    public async Task<List<LeaderboardEntry>> GetTopScores(int limit = 10)
    {
        // IncludeMetadata asks the service to return the nickname and timestamp stored at
        // submission time.
        var options = new GetScoresOptions
        {
            Limit = limit,
            IncludeMetadata = true
        };

        var scores = await LeaderboardsService.Instance.GetScoresAsync(leaderboardId, options);

        Debug.Log($"[HighscoreManager] Fetched {scores.Results.Count} leaderboard entries.");
        foreach (var entry in scores.Results)
        {
            Debug.Log($"Rank: {entry.Rank}, Score: {entry.Score}, Player: {entry.PlayerName}, Metadata: {entry.Metadata}");
        }

        return scores.Results; // return the actual results list
    }


    /// <summary>
    /// Declared async void, so the caller cannot await it; the result is only written to the log.
    /// </summary>
    public async void GetPlayerScore(string leaderboardId)
    {
        var options = new GetPlayerScoreOptions
        {
            IncludeMetadata = true
        };
        var score = await LeaderboardsService.Instance.GetPlayerScoreAsync(leaderboardId, options);
        Debug.Log(JsonConvert.SerializeObject(score));
    }

    public async void GetVersionScoresByTierWithMetadata(string versionId)
    {
        
        // The tier is fixed to "silver"; only versionId varies between calls.
        var tier = "silver";

        var options = new GetVersionScoresByTierOptions
        {
            IncludeMetadata = true
        };


        var scorePage = await LeaderboardsService.Instance.GetVersionScoresByTierAsync(
                    leaderboardId,
                    versionId,
                    tier,
                    options
                );

        Debug.Log(JsonConvert.SerializeObject(scorePage));
    }
    public async void GetPlayerRange(string leaderboardId)
    {
        
        // Asks the service for a range of entries around the signed-in player, with RangeLimit set
        // to 5.
        int rangeLimit = 5;

        var options = new GetPlayerRangeOptions
        {
            RangeLimit = rangeLimit
        };

        var range = await LeaderboardsService.Instance.GetPlayerRangeAsync(leaderboardId, options);
        Debug.Log(JsonConvert.SerializeObject(range));
    }

    public async void GetScoresByTierWithMetadata(string leaderboardId)
    {
        

        // As in the version-based query, the tier is fixed to "silver" and the result is only
        // logged.
        var tier = "silver";

        var options = new GetScoresByTierOptions
        {
            IncludeMetadata = true
        };

        var scorePage = await LeaderboardsService.Instance.GetScoresByTierAsync(
                    leaderboardId,
                    tier,
                    options
        );

        Debug.Log(JsonConvert.SerializeObject(scorePage));
    }
}
