using UnityEngine;
using TMPro;
using Unity.Services.Leaderboards.Models;

/// <summary>
/// The end-of-round panel. Its LeaderboardDisplay child fills itself when the panel is shown.
/// </summary>
public class ResultsPanel : MonoBehaviour
{
    public GameObject panel;
    public GameObject lobbyButton;
    public TMP_Text scoreText;
    public TMP_Text rankText;
    public TMP_Text bestScoreText;
    public TMP_Text winnerText;

    /// <summary>
    /// A null entry (the leaderboard did not answer) leaves rank and best score as they are.
    /// </summary>
    public void Show(long score, LeaderboardEntry entry)
    {
        panel.SetActive(true);
        lobbyButton.SetActive(GameMode.IsMultiplayer);
        scoreText.text = "Score: " + score;
        if (entry != null)
        {
            // Rank is zero-based.
            rankText.text = "Rank: " + (entry.Rank + 1);
            bestScoreText.text = "Best: " + entry.Score;
        }

        UIState.ChangeState(GameUIState.Results);
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    public void SetWinner(string name, long score, ulong clientId)
    {
        winnerText.text = $"Winner: {name} ({score})";
    }

    public void BackToMenu()
    {
        FindFirstObjectByType<SceneResetter>().ResetGameToMainMenu();
    }

    public void BackToLobby()
    {
        FindFirstObjectByType<GameTimeManager>().ReturnToLobbyServerRpc();
    }
}
