// Stand-in for the online services (sign-in and leaderboards): anonymous sign-in gives a player id
// kept in PlayerPrefs, and the leaderboards keep their entries in a JSON file under
// persistentDataPath, so earlier runs' scores are there and a table can be set up as input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Unity.Services.Authentication;
using Unity.Services.Leaderboards.Models;
using UnityEngine;

namespace Unity.Services.Core
{
    public static class UnityServices
    {
        public static Task InitializeAsync() => Task.CompletedTask;
    }
}

namespace Unity.Services.Authentication
{
    public class AuthenticationService
    {
        public static AuthenticationService Instance { get; } = new AuthenticationService();
        public bool IsSignedIn => PlayerId != null;
        public string PlayerId { get; private set; }
        public string PlayerName => PlayerId == null ? null : "Player#" + PlayerId.Substring(0, 4);

        public Task SignInAnonymouslyAsync()
        {
            if (!PlayerPrefs.HasKey("AuthPlayerId")) PlayerPrefs.SetString("AuthPlayerId", Guid.NewGuid().ToString("N"));
            PlayerId = PlayerPrefs.GetString("AuthPlayerId");
            return Task.CompletedTask;
        }

    }
}

namespace Unity.Services.Leaderboards.Models
{
    public class LeaderboardEntry
    {
        public string PlayerId { get; set; }
        public string PlayerName { get; set; }
        public int Rank { get; set; }
        public double Score { get; set; }
        public string Tier { get; set; }
        public DateTime UpdatedTime { get; set; }
        public string Metadata { get; set; }
    }

    public class LeaderboardScoresPage
    {
        public int Offset { get; set; }
        public int Limit { get; set; }
        public int Total { get; set; }
        public List<LeaderboardEntry> Results { get; set; }
    }
}

namespace Unity.Services.Leaderboards
{
    public class AddPlayerScoreOptions { public object Metadata; }
    public class GetScoresOptions { public int? Offset, Limit; public bool IncludeMetadata; }
    public class GetPlayerScoreOptions { public bool IncludeMetadata; }
    public class GetPlayerRangeOptions { public int RangeLimit; public bool IncludeMetadata; }
    public class GetScoresByTierOptions { public int? Offset, Limit; public bool IncludeMetadata; }
    public class GetVersionScoresByTierOptions { public int? Offset, Limit; public bool IncludeMetadata; }

    public class LeaderboardsException : Exception
    {
        public LeaderboardsException(string message) : base(message) { }
    }

    /// <summary>One leaderboard in the file: its entries and its archived versions.</summary>
    public class StoredLeaderboard
    {
        public List<LeaderboardEntry> Entries = new List<LeaderboardEntry>();
        public Dictionary<string, List<LeaderboardEntry>> Versions = new Dictionary<string, List<LeaderboardEntry>>();
    }

    public class LeaderboardsService
    {
        public static LeaderboardsService Instance { get; } = new LeaderboardsService();
        static string FilePath => Path.Combine(Application.persistentDataPath, "leaderboards.json");
        static string Me => AuthenticationService.Instance.PlayerId ?? throw new LeaderboardsException("Player is not signed in");

        static Dictionary<string, StoredLeaderboard> Load() => File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, StoredLeaderboard>>(File.ReadAllText(FilePath))
            : new Dictionary<string, StoredLeaderboard>();

        static StoredLeaderboard Board(string leaderboardId) =>
            Load().TryGetValue(leaderboardId, out var board) ? board : throw new LeaderboardsException($"Leaderboard '{leaderboardId}' not found");

        /// <summary>Best first, each entry's rank its zero-based place.</summary>
        static List<LeaderboardEntry> Ranked(IEnumerable<LeaderboardEntry> entries, bool includeMetadata) =>
            entries.OrderByDescending(e => e.Score).ThenBy(e => e.UpdatedTime).Select((e, i) => new LeaderboardEntry
            {
                PlayerId = e.PlayerId, PlayerName = e.PlayerName, Rank = i, Score = e.Score, Tier = e.Tier,
                UpdatedTime = e.UpdatedTime, Metadata = includeMetadata ? e.Metadata : null
            }).ToList();

        static LeaderboardScoresPage Page(List<LeaderboardEntry> ranked, int? offset, int? limit) => new LeaderboardScoresPage
        {
            Offset = offset ?? 0, Limit = limit ?? 10, Total = ranked.Count,
            Results = ranked.Skip(offset ?? 0).Take(limit ?? 10).ToList()
        };

        static LeaderboardEntry Mine(List<LeaderboardEntry> ranked) =>
            ranked.FirstOrDefault(e => e.PlayerId == Me) ?? throw new LeaderboardsException("Entry not found for this player");

        /// <summary>Keeps the player's best score with its metadata and returns the player's entry.</summary>
        public Task<LeaderboardEntry> AddPlayerScoreAsync(string leaderboardId, double score, AddPlayerScoreOptions options = null)
        {
            var all = Load();
            if (!all.TryGetValue(leaderboardId, out var board)) all[leaderboardId] = board = new StoredLeaderboard();
            var entry = board.Entries.FirstOrDefault(e => e.PlayerId == Me);
            if (entry == null) board.Entries.Add(entry = new LeaderboardEntry { PlayerId = Me, PlayerName = AuthenticationService.Instance.PlayerName, Score = double.MinValue });
            if (score > entry.Score)
            {
                entry.Score = score;
                entry.UpdatedTime = DateTime.UtcNow;
                entry.Metadata = options?.Metadata == null ? null : JsonConvert.SerializeObject(options.Metadata);
            }
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(all, Formatting.Indented));
            return Task.FromResult(Mine(Ranked(board.Entries, true)));
        }

        public Task<LeaderboardScoresPage> GetScoresAsync(string leaderboardId, GetScoresOptions options = null) =>
            Task.FromResult(Page(Ranked(Board(leaderboardId).Entries, options?.IncludeMetadata == true), options?.Offset, options?.Limit));

        public Task<LeaderboardEntry> GetPlayerScoreAsync(string leaderboardId, GetPlayerScoreOptions options = null) =>
            Task.FromResult(Mine(Ranked(Board(leaderboardId).Entries, options?.IncludeMetadata == true)));

        /// <summary>The player's entry with up to RangeLimit entries on each side.</summary>
        public Task<LeaderboardScoresPage> GetPlayerRangeAsync(string leaderboardId, GetPlayerRangeOptions options = null)
        {
            var ranked = Ranked(Board(leaderboardId).Entries, options?.IncludeMetadata == true);
            int range = options?.RangeLimit ?? 5, rank = Mine(ranked).Rank, from = Math.Max(0, rank - range);
            return Task.FromResult(Page(ranked, from, rank - from + range + 1));
        }

        public Task<LeaderboardScoresPage> GetScoresByTierAsync(string leaderboardId, string tierId, GetScoresByTierOptions options = null) =>
            Task.FromResult(Page(Ranked(Board(leaderboardId).Entries.Where(e => e.Tier == tierId), options?.IncludeMetadata == true), options?.Offset, options?.Limit));

        public Task<LeaderboardScoresPage> GetVersionScoresByTierAsync(string leaderboardId, string versionId, string tierId, GetVersionScoresByTierOptions options = null)
        {
            if (!Board(leaderboardId).Versions.TryGetValue(versionId, out var entries))
                throw new LeaderboardsException($"Version '{versionId}' of leaderboard '{leaderboardId}' not found");
            return Task.FromResult(Page(Ranked(entries.Where(e => e.Tier == tierId), options?.IncludeMetadata == true), options?.Offset, options?.Limit));
        }
    }
}
