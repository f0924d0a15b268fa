/*
 * Fills a scroll list with the top ten highscores whenever the object is enabled, then scrolls to
 * the local player's row. It waits for the highscore manager to be ready and rebuilds the rows
 * from a prefab, tagging each with its player ID through LeaderboardRow. A coroutine then finds
 * the row whose tag matches the local ID and sets the scroll position from it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Unity.Services.Leaderboards.Models;
using System.Collections;
using Newtonsoft.Json;

public class LeaderboardDisplay : MonoBehaviour
{
    public GameObject rowPrefab;
    public Transform contentParent;
    public ScrollRect scrollRect;

    private string localPlayerId => HighscoreManager.Instance != null ? HighscoreManager.Instance.playerId : null;

    private async void OnEnable()
    {
        await ShowLeaderboard();
    }

    public async Task ShowLeaderboard()
    {
        Debug.Log("[LeaderboardDisplay] Show");
        float waited = 0f;
        // Polls every 100 ms for up to about five seconds by adding 0.1 per wait; the count is not
        // measured time, so the real wait can run longer.
        while ((HighscoreManager.Instance == null || !HighscoreManager.IsInitialized) && waited < 5.0f)
        {
            await Task.Delay(100);
            waited += 0.1f;
        }

        if (HighscoreManager.Instance == null || !HighscoreManager.IsInitialized)
        {
            Debug.LogWarning("HighscoreManager not initialized or not signed in after waiting!");
            return;
        }

        var scores = await HighscoreManager.Instance.GetTopScores(10);

        // The rows of an earlier showing are removed, so each enable shows one set.
        foreach (Transform child in contentParent)
            Destroy(child.gameObject);
        foreach (var entry in scores)
        {
            var row = Instantiate(rowPrefab, contentParent);

            var rowComponent = row.GetComponent<LeaderboardRow>();
            if (rowComponent != null)
            {
                rowComponent.playerId = entry.PlayerId;
            }

            TMP_Text[] texts = row.GetComponentsInChildren<TMP_Text>();

            // Rows with fewer than three texts keep the prefab's text but still get the player ID
            // and highlight.
            if (texts.Length >= 3)
            {
                // The entry's rank is zero-based, so one is added for display.
                texts[0].text = (entry.Rank + 1).ToString(); // Rank

                // Parse nickname from metadata if available
                string nickname = entry.PlayerName;
                if (!string.IsNullOrEmpty(entry.Metadata))
                {
                    try
                    {
                        // A nickname in the JSON metadata overrides the player name; malformed
                        // metadata is ignored and the player name stays.
                        var metadataObj = JsonConvert.DeserializeObject<Dictionary<string, string>>(entry.Metadata);
                        if (metadataObj != null && metadataObj.ContainsKey("nickname"))
                            nickname = metadataObj["nickname"];
                    }
                    catch { }
                }
                texts[1].text = nickname; // Name
                texts[2].text = entry.Score.ToString(); // Score
            }

            if (!string.IsNullOrEmpty(localPlayerId) && entry.PlayerId == localPlayerId)
            {
                var image = row.GetComponent<Image>();
                if (image)
                {
                    image.color = new Color(1f, 1f, 0.5f, 0.5f); // light yellow tint
                }
            }
        }

        // Layout is forced here so the new rows have sizes before scrolling.
        Canvas.ForceUpdateCanvases();
        ScrollToLocalPlayer();
    }

    public void ScrollToLocalPlayer()
    {
        StartCoroutine(ScrollToLocalPlayerCoroutine());
    }

    private IEnumerator ScrollToLocalPlayerCoroutine()
    {
        yield return null; // wait one frame for layout update



        string myId = HighscoreManager.Instance.playerId;
        int index = -1;
        int currentIndex = 0;

        foreach (Transform child in contentParent)
        {
            var row = child.GetComponent<LeaderboardRow>();
            if (row != null && row.playerId == myId)
            {
                index = currentIndex;
                break;
            }
            currentIndex++;
        }

        // If the local player is not among the listed rows, the scroll position is left unchanged.
        if (index >= 0)
        {
            float rows = contentParent.childCount;
            // The top is 1 and the bottom 0: with 10 rows, the row at index 3 gives 1 - 3/9 ≈
            // 0.667.
            float normalized = rows > 1f ? 1f - (index / (rows - 1)) : 1f;
            scrollRect.verticalNormalizedPosition = Mathf.Clamp01(normalized);
            Debug.Log($"Scrolled to player row {index} / {rows}: {scrollRect.verticalNormalizedPosition}");
        }
    }
}
