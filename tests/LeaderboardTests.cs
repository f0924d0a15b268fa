/*
 * Checks the high scores against a leaderboard file in the data folder. At the end of a round the
 * score is submitted, and the results show rank, best and the table, with the local row faded. A
 * lower score does not replace a best. The query methods log their answers as JSON.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using Unity.Services.Authentication;
using UnityEngine;
using Xunit;

public class LeaderboardTests : GameTest
{
    /// <summary>Other players' scores from earlier runs, as the service's file holds them.</summary>
    void Table(string mine = "")
    {
        // Bob's metadata is not valid JSON and Cid has none, so only Ann is expected to show a
        // nickname; the others keep their full PlayerName. The mine argument is appended inside
        // Entries, so it starts with a comma.
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "leaderboards.json"), @"{ """ + HighscoreManager.Instance.leaderboardId + @""": {
          ""Entries"": [
            { ""PlayerId"": ""a"", ""PlayerName"": ""Ann#1"", ""Score"": 100, ""Tier"": ""silver"", ""Metadata"": ""{\""nickname\"":\""Ann\""}"" },
            { ""PlayerId"": ""b"", ""PlayerName"": ""Bob#2"", ""Score"": 50, ""Metadata"": ""{oops"" },
            { ""PlayerId"": ""c"", ""PlayerName"": ""Cid#3"", ""Score"": 2, ""Tier"": ""silver"" }" + mine + @"],
          ""Versions"": { ""v1"": [ { ""PlayerId"": ""d"", ""PlayerName"": ""Dee#4"", ""Score"": 7, ""Tier"": ""silver"" } ] } } }");
    }

    static string[] Row(Transform row) => row.GetComponentsInChildren<TMP_Text>().Select(t => t.text).ToArray();

    [Fact]
    public void RoundEndSubmitsTheScoreAndShowsRankAndTheTable()
    {
        Table();
        PlayerPrefs.SetString("PlayerName", "Me");
        // One held hit scores 4, and the 30 s wait reaches the results.
        Do("click PlayButton", "wait 1", "aim Crate", "mouse down", "collide Crate Monitor 5", "collide Monitor Ground 8", "wait 30");

        Assert.Equal("Score: 4", Text("ResultScore"));
        // A score of 4 falls below 100 and 50 and above 2, which is third.
        Assert.Equal("Rank: 3", Text("ResultRank"));
        Assert.Equal("Best: 4", Text("ResultBest"));
        var rows = Find("LeaderboardContent").transform;
        Assert.Equal(new[] { "1", "Ann", "100" }, Row(rows.GetChild(0)));
        Assert.Equal(new[] { "2", "Bob#2", "50" }, Row(rows.GetChild(1)));
        Assert.Equal(new[] { "3", "Me", "4" }, Row(rows.GetChild(2)));
        Assert.Equal(new[] { "4", "Cid#3", "2" }, Row(rows.GetChild(3)));
        // The local row is drawn at half alpha and the others at full alpha.
        Assert.Equal(0.5f, rows.GetChild(2).GetComponent<UnityEngine.UI.Image>().color.a);
        Assert.Equal(1f, rows.GetChild(1).GetComponent<UnityEngine.UI.Image>().color.a);
        // The list is scrolled to the local row. With index 2 of rows 0 to 3, the position is 1 -
        // 2/3 = 1/3.
        Assert.Equal(1f / 3f, Find<UnityEngine.UI.ScrollRect>("Leaderboard").verticalNormalizedPosition, 3);

        // Shown again, it lists the table once.
        var board = Find("Leaderboard");
        board.SetActive(false);
        board.SetActive(true);
        Do("wait 0.1");
        Assert.Equal(4, rows.childCount);
    }

    [Fact]
    public async Task ABestScoreIsKeptOverALowerOne()
    {
        Table(@", { ""PlayerId"": """ + AuthenticationService.Instance.PlayerId + @""", ""PlayerName"": ""Me#0"", ""Score"": 60 }");
        // The stored 60 beats the submitted 10, so 60 comes back.
        var entry = await HighscoreManager.Instance.SubmitScore(10);
        Assert.Equal(60, entry.Score);
        // Ann's 100 stands above the 60, yet the rank is 1, so Rank counts from zero; the results
        // screen adds one, as in Rank: 3 above.
        Assert.Equal(1, entry.Rank);
        // A higher score, 70, replaces the best.
        entry = await HighscoreManager.Instance.SubmitScoreForPlayer(70, "Me");
        Assert.Equal(70, entry.Score);
        Assert.Equal(1, entry.Rank);
    }

    [Fact]
    public void TheQueriesAnswerFromTheStoredEntriesAndAMissingOneIsLogged()
    {
        Table(@", { ""PlayerId"": """ + AuthenticationService.Instance.PlayerId + @""", ""PlayerName"": ""Me#0"", ""Score"": 60, ""Tier"": ""silver"" }");
        // The calls come from the game's main thread, as a frame runs them.
        Do("wait 0.1");
        var scores = HighscoreManager.Instance;
        scores.GetPlayerScore(scores.leaderboardId);
        // The own entry is logged with rank 1 and score 60.
        Assert.Contains(@"""Rank"":1,""Score"":60.0", Log.Last());
        scores.GetPlayerRange(scores.leaderboardId);
        // Total counts all four entries, the local one included.
        Assert.Contains(@"""Total"":4", Log.Last());
        scores.GetScoresByTierWithMetadata(scores.leaderboardId);
        // Filtering by tier drops Bob, who has none, and leaves Ann, Me and Cid in score order.
        Assert.Equal(new[] { "Ann#1", "Me#0", "Cid#3" }, PlayerNames(Log.Last()));
        scores.GetVersionScoresByTierWithMetadata("v1");
        Assert.Equal(new[] { "Dee#4" }, PlayerNames(Log.Last()));

        scores.GetVersionScoresByTierWithMetadata("v9");
        Do("wait 0.1");
        // A missing version is reported in the log a frame later.
        Assert.Contains($"Version 'v9' of leaderboard '{scores.leaderboardId}' not found", Log.Last());
        // A round still starts after the failed query.
        Do("click PlayButton", "wait 1");
        Assert.True(Shown("TimerText"));
    }

    static string[] PlayerNames(string json) =>
        Newtonsoft.Json.Linq.JObject.Parse(json)["Results"].Select(e => (string)e["PlayerName"]).ToArray();
}
