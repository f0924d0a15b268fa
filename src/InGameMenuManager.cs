/*
 * Pauses and resumes play when the input manager raises its toggle event, keeping the pause UI, UI
 * state, time scale and cursor in step. TogglePauseMenu flips a local paused flag. The button
 * methods switch between the pause and settings panels, which changes panels and state but leaves
 * that flag alone.
 */
using UnityEngine;

public class InGameMenuManager : MonoBehaviour
{
    [SerializeField] private GameObject pauseMenuUI;
    public GameObject pauseMenuPanel; 
    public GameObject settingsMenuPanel;
    public GameObject postHighscoreButton; 
    private bool isPaused = false;

    void OnEnable()
    {
        InputManager.OnTogglePauseMenu += TogglePauseMenu;
        UIState.ChangeState(GameUIState.InGame);
    }

    void OnDisable()
    {
        InputManager.OnTogglePauseMenu -= TogglePauseMenu;
    }

    void TogglePauseMenu()
    {
        // Toggling is refused while results are showing, so the flag and panels stay as they are.
        if (UIState.CurrentState == GameUIState.Results)
            return;

        isPaused = !isPaused;
        UIState.ChangeState(isPaused ? GameUIState.Paused : GameUIState.InGame);

        // Both sub-panels are hidden on resume so the next pause does not reopen settings left
        // visible; each pause shows the pause panel again.
        if (!isPaused) 
        {
            pauseMenuPanel.SetActive(false);
            settingsMenuPanel.SetActive(false);
        }
        else
            pauseMenuPanel.SetActive(true);

        pauseMenuUI.SetActive(isPaused);

        // Time is frozen only in single player, so in multiplayer the game keeps running behind
        // the menu.
        if (!GameMode.IsMultiplayer)
        {
            Time.timeScale = isPaused ? 0f : 1f;
        }

        Cursor.lockState = isPaused ? CursorLockMode.None : CursorLockMode.Locked;
        Cursor.visible = isPaused;
    }

    public void QuitToMenu()
    {
        Debug.Log("Rebooting game...");
        UIState.ChangeState(GameUIState.MainMenu);
        UIFader.Instance.FadeToBlack(0.5f, () =>
        {
            // This runs once the fade to black has finished, so the reset happens off screen.
            SceneResetter sceneResetter = FindFirstObjectByType<SceneResetter>();
            sceneResetter.ResetGameToMainMenu();
        });
    }

    public void ShowSettingsMenu()
    {
        pauseMenuPanel.SetActive(false); 
        settingsMenuPanel.SetActive(true); 
        UIState.ChangeState(GameUIState.Settings);
    }

    public void ShowPauseMenu()
    {
        pauseMenuPanel.SetActive(true); 
        settingsMenuPanel.SetActive(false); 
        UIState.ChangeState(GameUIState.Paused);
    }

    public void ClosePauseMenu()
    {
        // Toggles only when the state is Paused, so from settings or during play this does
        // nothing.
        if (UIState.CurrentState == GameUIState.Paused)
        {
            TogglePauseMenu();
        }
    }
}
