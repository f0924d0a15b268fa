/*
 * Drives the game through scripted input steps passed to Do, then checks panel visibility, text,
 * log lines and engine state such as Time.timeScale and the cursor lock. Each test begins by
 * clicking PlayButton and waiting for the game scene before it asserts.
 */
using UnityEngine;
using Xunit;

public class SinglePlayerTests : GameTest
{
    [Fact]
    public void PlayLoadsTheGameSceneBehindTheLoadingBarAndTheTimerRuns()
    {
        Do("click PlayButton", "wait 0.2");
        Assert.True(Shown("LoadingPanel"));
        // At 0.2 seconds the load is still running, so the bar must be partly filled but not yet
        // full.
        Assert.InRange(Find<UnityEngine.UI.Slider>("LoadingBar").value, 0.1f, 0.99f);
        Do("wait 1");
        Assert.Equal("GameScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.True(Logged("[SinglePlayer] Neutralized 3 NetworkRigidbodies after spawn."));
        Assert.False(Find<Rigidbody>("Crate").isKinematic);
        Assert.StartsWith("0:29:", Text("TimerText"));
        Do("wait 2");
        // Two more seconds of waiting take the countdown from 0:29 to 0:27.
        Assert.StartsWith("0:27:", Text("TimerText"));
    }

    [Fact]
    public void EscapePausesSettingsGoBackResumeAndQuitToMenu()
    {
        Do("click PlayButton", "wait 1", "key Escape");
        Assert.True(Shown("PausePanel"));
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        string stopped = Text("TimerText");
        Do("wait 1");
        // With timeScale at 0, the timer text must not change across a one-second wait.
        Assert.Equal(stopped, Text("TimerText"));

        Do("click PauseSettingsButton");
        Assert.True(Shown("SettingsPanel"));
        Do("key Escape");
        Assert.True(Shown("PausePanel"));
        Assert.False(Shown("SettingsPanel"));
        Do("key Escape");
        Assert.False(Shown("PausePanel"));
        Assert.Equal(1f, Time.timeScale);

        Do("key Escape", "click QuitToMenuButton", "wait 1");
        // Quitting from the pause menu must put timeScale back to 1, although pausing had set it
        // to 0.
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Shown("MainMenuPanel"));
        Do("click PlayButton", "wait 1");
        Assert.True(Shown("TimerText"));
    }

    [Fact]
    public void TimerShowsMinutesSecondsAndHundredthsAndRestartsAndClears()
    {
        Do("click PlayButton", "wait 1");
        var timer = Object.FindFirstObjectByType<GameTimeManager>();
        // The extra 1/60 s covers one frame of countdown during wait 0, so 65.5 seconds shows as
        // 1:05:50.
        timer.RestartTimer(65.5f + 1f / 60f);
        Do("wait 0");
        Assert.Equal("1:05:50", Text("TimerText"));
        timer.ClearTimer();
        Assert.Equal("", Text("TimerText"));
    }

    [Fact]
    public void EscapeOnTheResultsScreenDoesNotPause()
    {
        // Thirty-one seconds outlasts the countdown that started below 0:30, so the results screen
        // is up.
        Do("click PlayButton", "wait 31");
        Assert.True(Shown("ResultsPanel"));
        Do("key Escape");
        Assert.False(Shown("PausePanel"));
        Assert.Equal(1f, Time.timeScale);
    }
}
