/*
 * Drives the lobby screen of a Netcode session. A setup coroutine waits for
 * NetworkLobbyState.Instance, subscribes to its OnPlayerListChanged event and builds one row per
 * playerList entry; the rows are rebuilt on every change and whenever another client disconnects.
 * Button clicks are wired in Awake and forwarded to NetworkLobbyState to toggle ready, start the
 * game or return to the menu. The _isShuttingDown flag is set when leaving by button, by a local
 * disconnect or by the server stopping, and it stops further rebuilds during teardown.
 * Subscriptions taken in Start and in the coroutine are released in OnDestroy.
 */
using UnityEngine;
using TMPro;
using Unity.Netcode;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LobbyUIManager : MonoBehaviour
{
    [Header("UI References")]
    public Transform playerListParent;
    public GameObject playerRowPrefab;
    public GameObject startGameButton;
    public GameObject readyButton;
    public GameObject backToMenuButton;
    public GameObject lobbyPanel;

    /// <summary>
    /// Records whether RefreshPlayerList was attached to OnPlayerListChanged, so the setup
    /// coroutine never attaches it twice and OnDestroy detaches it only when it was attached.
    /// </summary>
    private bool _subscribedToEvents;
    /// <summary>
    /// Once set, RefreshPlayerList returns at once and further back-to-menu clicks are ignored.
    /// </summary>
    private bool _isShuttingDown;

    /// <summary>
    /// A listener is added only for each button that is assigned, and an empty slot is skipped.
    /// </summary>
    private void Awake()
    {
        if (startGameButton)
            startGameButton.GetComponent<Button>().onClick.AddListener(OnStartGameClicked);

        if (readyButton)
            readyButton.GetComponent<Button>().onClick.AddListener(OnReadyClicked);

        if (backToMenuButton)
            backToMenuButton.GetComponent<Button>().onClick.AddListener(OnBackToMenuClicked);
    }

    private void Start()
    {
        // StartCoroutine runs the setup synchronously up to its first yield, so if the lobby state
        // already exists the list is built before the network callbacks below are attached.
        StartCoroutine(WaitForLobbyStateAndSetup());

        if (NetworkManager.Singleton != null)
        {
            NetworkManager.Singleton.OnClientDisconnectCallback += OnClientDisconnected;
            NetworkManager.Singleton.OnServerStopped += OnServerStopped;
        }
    }

    private void OnDestroy()
    {
        if (NetworkManager.Singleton != null)
        {
            NetworkManager.Singleton.OnClientDisconnectCallback -= OnClientDisconnected;
            NetworkManager.Singleton.OnServerStopped -= OnServerStopped;
        }

        if (_subscribedToEvents && NetworkLobbyState.Instance != null)
            NetworkLobbyState.Instance.OnPlayerListChanged -= RefreshPlayerList;
    }

    private System.Collections.IEnumerator WaitForLobbyStateAndSetup()
    {
        // The back button stays hidden while the loop polls once per frame for the lobby state,
        // and it reappears after the first list build.
        if (backToMenuButton)
            backToMenuButton.SetActive(false);

        while (NetworkLobbyState.Instance == null)
            yield return null;

        if (!_subscribedToEvents)
        {
            NetworkLobbyState.Instance.OnPlayerListChanged += RefreshPlayerList;
            _subscribedToEvents = true;
        }

        RefreshPlayerList();

        if (backToMenuButton)
            backToMenuButton.SetActive(true);
    }

    public void RefreshPlayerList()
    {
        if (_isShuttingDown) return;

        if (playerListParent == null) { Debug.LogError("LobbyUIManager: playerListParent is NOT ASSIGNED!"); return; }
        if (playerRowPrefab == null) { Debug.LogError("LobbyUIManager: playerRowPrefab is NOT ASSIGNED!"); return; }
        if (NetworkLobbyState.Instance == null) { Debug.LogWarning("LobbyUIManager: NetworkLobbyState.Instance is null!"); return; }

        // Rows are rebuilt from scratch on every call, with children destroyed back to front;
        // Destroy is deferred to the end of the frame, so old and new rows coexist until then.
        for (int i = playerListParent.childCount - 1; i >= 0; i--)
            Destroy(playerListParent.GetChild(i).gameObject);

        foreach (var player in NetworkLobbyState.Instance.playerList)
        {
            var row = Instantiate(playerRowPrefab, playerListParent);
            var texts = row.GetComponentsInChildren<TMP_Text>();
            // A row needs at least two TMP_Text children, the first for the name and the second
            // for the ready state; a row with fewer stays in the list with its text unchanged.
            if (texts.Length < 2) { Debug.LogError("playerRowPrefab missing enough TMP_Text children!"); continue; }
            texts[0].text = player.playerName.ToString();
            texts[1].text = player.isReady ? "Ready" : "Not Ready";
        }

        // The host or server sees only the start button, and clients see only the ready button.
        bool isHost = NetworkManager.Singleton && (NetworkManager.Singleton.IsHost || NetworkManager.Singleton.IsServer);
        if (startGameButton) startGameButton.SetActive(isHost);
        if (readyButton) readyButton.SetActive(!isHost);
    }

    public void OnReadyClicked()
    {
        if (NetworkLobbyState.Instance == null) return;
        if (NetworkManager.Singleton == null) return;

        // The local player's current ready flag is read from playerList and its inverse is
        // submitted, so false leads to SubmitReady(true); a client not yet in the list (index -1)
        // does nothing.
        ulong myId = NetworkManager.Singleton.LocalClientId;
        int myIndex = NetworkLobbyState.Instance.IndexOfClient(myId);
        if (myIndex == -1) return;

        bool newState = !NetworkLobbyState.Instance.playerList[myIndex].isReady;
        NetworkLobbyState.Instance.SubmitReady(newState);
    }

    public void OnStartGameClicked()
    {
        if (NetworkLobbyState.Instance != null)
            NetworkLobbyState.Instance.TryStartGame();
    }

    public void OnBackToMenuClicked()
    {
        // The guard lets only one ReturnToMenu go out; if the lobby state does not exist yet,
        // WaitAndReturnToMenu polls each frame and calls it once the state appears.
        if (_isShuttingDown) return;
        _isShuttingDown = true;

        if (NetworkLobbyState.Instance != null)
            NetworkLobbyState.Instance.ReturnToMenu();
        else
        {
            Debug.LogWarning("ReturnToMenu called, but NetworkLobbyState.Instance is not ready yet!");
            StartCoroutine(WaitAndReturnToMenu());
        }
    }

    public void HideLobby()
    {
        if (lobbyPanel)
            lobbyPanel.SetActive(false);
    }

    private System.Collections.IEnumerator WaitAndReturnToMenu()
    {
        while (NetworkLobbyState.Instance == null)
            yield return null;

        NetworkLobbyState.Instance.ReturnToMenu();
    }

    private void OnClientDisconnected(ulong clientId)
    {
        if (NetworkManager.Singleton == null) return;

        // Only the local client's own disconnect leaves the scene: the lobby state object is
        // destroyed and MainMenu loads. Another client's disconnect just rebuilds the list.
        if (clientId == NetworkManager.Singleton.LocalClientId)
        {
            Debug.LogWarning("Disconnected from server, returning to menu!");
            _isShuttingDown = true;
            if (NetworkLobbyState.Instance != null)
                Destroy(NetworkLobbyState.Instance.gameObject);
            SceneManager.LoadScene("MainMenu");
        }
        else
        {
            RefreshPlayerList();
        }
    }

    private void OnServerStopped(bool _)
    {
        // The bool argument is ignored, and every server stop takes the same path as a local
        // disconnect.
        Debug.LogWarning("Server stopped, returning to menu!");
        _isShuttingDown = true;
        if (NetworkLobbyState.Instance != null)
            Destroy(NetworkLobbyState.Instance.gameObject);
        SceneManager.LoadScene("MainMenu");
    }
}
