/*
 * Runs the main menu. It switches which panel is visible, starts single-player or a LAN session,
 * and shows the lobby panel once the host or client is running. Hosting listens on all interfaces
 * at port 7777. Joining uses the typed address, stores it in PlayerPrefs under LastServerIP and
 * waits up to ten seconds for the connection. LoadingManager.Instance shows the progress bar and
 * status text for both joining and scene loading, and LoadSceneAsync holds scene activation back
 * until the bar is full.
 */
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class MainMenuManager : MonoBehaviour
{
    /// <summary>
    /// Only PlaySinglePlayer loads this scene.
    /// </summary>
    [SerializeField] string gameSceneName = "GameScene";

    public GameObject mainMenuPanel;
    public GameObject multiplayerPanel;
    public GameObject joinMenuPanel;
    public GameObject settingsMenuPanel;
    public GameObject creditsMenuPanel;
    public GameObject creditsTextObject;
    public GameObject lobbyPanel;
    public GameObject creditsPanel;

    [SerializeField] private TMP_InputField ipAddressInput;
    /// <summary>
    /// Seconds handed to UIFader when fading into and out of the credits.
    /// </summary>
    public float fadeDuration;

    void Start()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        // The input is pre-filled with the last address that JoinGame stored.
        if (PlayerPrefs.HasKey("LastServerIP"))
            ipAddressInput.text = PlayerPrefs.GetString("LastServerIP");

        LoadingManager.Instance.SetStatus("");

        // If the network session is still listening when this menu starts, the lobby panel is
        // shown instead of the main menu.
        if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsListening)
            ShowLobbyPanel();
        else
            ShowMainMenu();
    }

    public void PlaySinglePlayer()
    {
        GameMode.IsMultiplayer = false;

        // Any running network session is shut down before the game scene loads for single-player.
        if (NetworkManager.Singleton != null)
            NetworkManager.Singleton.Shutdown();

        StartCoroutine(FadeAndLoadScene(gameSceneName));
    }

    public void ShowMainMenu()
    {
        mainMenuPanel.SetActive(true);
        multiplayerPanel.SetActive(false);
        joinMenuPanel.SetActive(false);
        settingsMenuPanel.SetActive(false);
        creditsMenuPanel.SetActive(false);
        if (lobbyPanel != null)
            lobbyPanel.SetActive(false);
        LoadingManager.Instance.Hide();
        LoadingManager.Instance.SetStatus("");

        // The LAN address status is hidden on the main menu and shown on the multiplayer menu.
        LanUIManager lanUI = FindFirstObjectByType<LanUIManager>();
        if (lanUI != null)
            lanUI.HideIPStatus();
    }

    public void ShowMultiplayerMenu()
    {
        multiplayerPanel.SetActive(true);
        joinMenuPanel.SetActive(false);
        mainMenuPanel.SetActive(false);
        settingsMenuPanel.SetActive(false);
        creditsMenuPanel.SetActive(false);
        if (lobbyPanel != null)
            lobbyPanel.SetActive(false);

        LanUIManager lanUI = FindFirstObjectByType<LanUIManager>();
        if (lanUI != null)
            lanUI.ShowIPStatus();
    }

    public void ShowJoinMenu()
    {
        joinMenuPanel.SetActive(true);
        multiplayerPanel.SetActive(false);
        mainMenuPanel.SetActive(false);
        settingsMenuPanel.SetActive(false);
        creditsMenuPanel.SetActive(false);
        if (lobbyPanel != null)
            lobbyPanel.SetActive(false);
    }

    public void ShowSettingsMenu()
    {
        settingsMenuPanel.SetActive(true);
        multiplayerPanel.SetActive(false);
        joinMenuPanel.SetActive(false);
        mainMenuPanel.SetActive(false);
        creditsMenuPanel.SetActive(false);
        if (lobbyPanel != null)
            lobbyPanel.SetActive(false);
    }

    public void ShowCreditsMenu()
    {
        creditsMenuPanel.SetActive(true);
        creditsTextObject.SetActive(true);
        // The credits panel turns on before the fade, while the other panels are switched off only
        // inside the callback passed to FadeToBlack.
        UIFader.Instance.FadeToBlack(fadeDuration, () =>
        {
            settingsMenuPanel.SetActive(false);
            multiplayerPanel.SetActive(false);
            joinMenuPanel.SetActive(false);
            mainMenuPanel.SetActive(false);
            if (lobbyPanel != null)
                lobbyPanel.SetActive(false);
        });
    }

    public void HostGame()
    {
        GameMode.IsMultiplayer = true;
        LoadingManager.Instance.Show("Hosting on LAN...");

        // A session that is still listening is shut down before StartHost runs; if StartHost
        // returns false, the loading screen is hidden and the menu stays as it was.
        if (NetworkManager.Singleton.IsListening)
            NetworkManager.Singleton.Shutdown();

        UnityTransport transport = NetworkManager.Singleton.GetComponent<UnityTransport>();
        transport.SetConnectionData("0.0.0.0", 7777);
        if (!NetworkManager.Singleton.StartHost())
        {
            LoadingManager.Instance.Hide();
            return;
        }

        StartCoroutine(ShowLobbyWhenHostReady());
    }

    private IEnumerator ShowLobbyWhenHostReady()
    {
        // Polls once per frame until IsHost becomes true, with no timeout.
        while (!NetworkManager.Singleton.IsHost)
            yield return null;

        LoadingManager.Instance.Hide();
        ShowLobbyPanel();
    }

    public void JoinGame()
    {
        GameMode.IsMultiplayer = true;
        LoadingManager.Instance.Show("Connecting to Host...");

        string input = ipAddressInput.text.Trim();
        // An empty address stops here, and the loading screen opened above is hidden again.
        if (string.IsNullOrEmpty(input))
        {
            LoadingManager.Instance.SetStatus("Please enter a valid IP.");
            LoadingManager.Instance.Hide();
            return;
        }

        if (NetworkManager.Singleton.IsListening)
            NetworkManager.Singleton.Shutdown();

        UnityTransport transport = NetworkManager.Singleton.GetComponent<UnityTransport>();
        transport.SetConnectionData(input, 7777);

        // The address is saved before the connection is tried, so Start pre-fills it next time
        // even if joining fails.
        PlayerPrefs.SetString("LastServerIP", input);
        PlayerPrefs.Save();

        StartCoroutine(JoinGameRoutine());
    }

    private IEnumerator JoinGameRoutine()
    {
        LoadingManager.Instance.Show("Connecting to Host...");
        LoadingManager.Instance.SetProgress(0f);

        LanUIManager lanUI = FindFirstObjectByType<LanUIManager>();
        if (lanUI != null)
            lanUI.HideIPStatus();

        // Every object tagged MenuSpawn is destroyed before the client starts.
        DestroyMenuObjects();

        // Cosmetic fill from 0.1 to 0.3 at 0.5 per second, about 0.4 seconds in total, before
        // StartClient runs; at 60 fps each frame adds roughly 0.0083.
        float progress = 0.1f;
        while (progress < 0.3f)
        {
            progress += Time.deltaTime * 0.5f;
            LoadingManager.Instance.SetProgress(progress);
            yield return null;
        }

        NetworkManager.Singleton.StartClient();

        const float timeout = 10f;
        float elapsed = 0f;
        while (!NetworkManager.Singleton.IsConnectedClient && elapsed < timeout)
        {
            elapsed += Time.deltaTime;
            // The status counts down in whole seconds: with elapsed at 2.3, the remaining 7.7
            // shows as "Connecting... 8s".
            float remaining = timeout - elapsed;
            LoadingManager.Instance.SetStatus($"Connecting... {Mathf.CeilToInt(remaining)}s");
            yield return null;
        }

        // On timeout the client started above is shut down, the failure shows for two seconds, and
        // the menu scene is loaded again to bring back the menu objects destroyed earlier.
        if (!NetworkManager.Singleton.IsConnectedClient)
        {
            NetworkManager.Singleton.Shutdown();
            LoadingManager.Instance.SetStatus("Connection failed.");
            Debug.LogWarning("[JoinGame] Connection timeout.");
            yield return new WaitForSeconds(2f);
            LoadingManager.Instance.Hide();
            SceneManager.LoadScene("MainMenu");
            yield break;
        }

        LoadingManager.Instance.Hide();
        ShowLobbyPanel();
    }

    public void ShowLobbyPanel()
    {
        if (mainMenuPanel != null) mainMenuPanel.SetActive(false);
        if (multiplayerPanel != null) multiplayerPanel.SetActive(false);
        if (joinMenuPanel != null) joinMenuPanel.SetActive(false);
        if (settingsMenuPanel != null) settingsMenuPanel.SetActive(false);
        if (creditsMenuPanel != null) creditsMenuPanel.SetActive(false);

        Debug.Log("ShowLobbyPanel: Setting lobbyPanel active = true");
        if (lobbyPanel != null)
            lobbyPanel.SetActive(true);
        else
            Debug.LogWarning("ShowLobbyPanel: lobbyPanel is NULL!");

        LobbyUIManager lobbyUI = FindFirstObjectByType<LobbyUIManager>();
        if (lobbyUI != null)
            lobbyUI.RefreshPlayerList();

        // Only a client that is not the server submits its name; the host is the server, so it
        // never sends one. The fallback name is "Player" plus the local client id, giving Player3
        // for client 3.
        if (!NetworkManager.Singleton.IsServer && NetworkLobbyState.Instance != null)
        {
            string name = PlayerPrefs.GetString("PlayerName", $"Player{NetworkManager.Singleton.LocalClientId}");
            NetworkLobbyState.Instance.SubmitNameServerRpc(name);
        }
    }

    IEnumerator FadeAndLoadScene(string sceneName)
    {
        HideMainMenuScene();
        LoadingManager.Instance.Show("Loading...");

        // The fade is shown only through LoadingManager, and the coroutine finishes when the load
        // coroutine does.
        yield return StartCoroutine(LoadSceneAsync(sceneName));
    }

    /// <summary>
    /// Progress runs in three phases: a fixed fill to 0.1 at 2 per second, then the real load
    /// progress, then a final ease up to 1. Activation is allowed only at the end, after the menu
    /// panels are hidden.
    /// </summary>
    IEnumerator LoadSceneAsync(string sceneName)
    {
        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(sceneName);
        // While activation is held back, Unity's load progress stops at 0.9, which is why the next
        // loop ends there.
        asyncLoad.allowSceneActivation = false;

        float visualProgress = 0f;

        while (visualProgress < 0.1f)
        {
            visualProgress += Time.deltaTime * 2f;
            LoadingManager.Instance.SetProgress(visualProgress);
            LoadingManager.Instance.SetStatus($"Loading {((int)(visualProgress * 100))}%");
            yield return null;
        }

        // The first loop can overshoot slightly, so this snaps the bar back to exactly 0.1.
        visualProgress = 0.1f;

        while (asyncLoad.progress < 0.9f)
        {
            // Dividing by 0.9 maps the held-back ceiling to a full bar; for example, progress 0.45
            // gives a target of 0.5, and the bar moves toward it by at most 2 per second.
            float target = Mathf.Clamp01(asyncLoad.progress / 0.9f);
            visualProgress = Mathf.MoveTowards(visualProgress, target, Time.deltaTime * 2f);
            LoadingManager.Instance.SetProgress(visualProgress);
            LoadingManager.Instance.SetStatus($"Loading {((int)(visualProgress * 100))}%");
            yield return null;
        }

        // Fills the remainder up to 1 at 2 per second, so a load that finishes instantly still
        // shows the bar completing.
        while (visualProgress < 1f)
        {
            visualProgress = Mathf.MoveTowards(visualProgress, 1f, Time.deltaTime * 2f);
            LoadingManager.Instance.SetProgress(visualProgress);
            LoadingManager.Instance.SetStatus($"Loading {((int)(visualProgress * 100))}%");
            yield return null;
        }

        HideMainMenuScene();
        asyncLoad.allowSceneActivation = true;
    }

    void HideMainMenuScene()
    {
        if (mainMenuPanel != null) mainMenuPanel.SetActive(false);
        if (multiplayerPanel != null) multiplayerPanel.SetActive(false);
        if (joinMenuPanel != null) joinMenuPanel.SetActive(false);
        if (settingsMenuPanel != null) settingsMenuPanel.SetActive(false);
        if (creditsMenuPanel != null) creditsMenuPanel.SetActive(false);
        if (lobbyPanel != null) lobbyPanel.SetActive(false);

        // Hides the loading screen and clears its status along with the panels; both the
        // single-player path and the end of LoadSceneAsync call this.
        LoadingManager.Instance.Hide();
        LoadingManager.Instance.SetStatus("");
    }

    private void DestroyMenuObjects()
    {
        GameObject[] menuObjs = GameObject.FindGameObjectsWithTag("MenuSpawn");
        foreach (GameObject obj in menuObjs)
            Destroy(obj);
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void ReturnToMainMenuFromLobby()
    {
        // Shuts down a listening session and then returns to the main menu in the same scene,
        // without reloading it.
        if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsListening)
            NetworkManager.Singleton.Shutdown();

        ShowMainMenu();
    }

    private void Update()
    {
        // Escape leaves the credits while the panel that ShowCreditsMenu activates is shown.
        if (creditsMenuPanel != null && creditsMenuPanel.activeSelf && Input.GetKeyDown(KeyCode.Escape))
        {
            creditsTextObject.SetActive(false);
            // The fade back runs first, and ShowMainMenu, which also switches the credits panel
            // off, is called from its callback.
            UIFader.Instance.FadeFromBlack(fadeDuration, () =>
            {
                ShowMainMenu();
            });
        }
    }
}
