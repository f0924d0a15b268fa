using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

public struct LobbyPlayer : IEquatable<LobbyPlayer>
{
    public ulong clientId;
    public FixedString64Bytes playerName;
    public bool isReady;

    public bool Equals(LobbyPlayer other)
    {
        return clientId == other.clientId && playerName.ToString() == other.playerName.ToString() && isReady == other.isReady;
    }
}

/// <summary>
/// The lobby's player list, kept by the server. A single instance is kept across scene loads, so
/// the game scene can read the names.
/// </summary>
public class NetworkLobbyState : NetworkBehaviour
{
    public static NetworkLobbyState Instance;

    public NetworkList<LobbyPlayer> playerList = new NetworkList<LobbyPlayer>();

    public event Action OnPlayerListChanged;

    private void Awake()
    {
        // A copy arriving with a reloaded MainMenu scene is discarded; the first one is kept.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public override void OnNetworkSpawn()
    {
        playerList.OnListChanged += HandleListChanged;

        if (IsServer)
        {
            NetworkManager.OnClientConnectedCallback += AddPlayer;
            NetworkManager.OnClientDisconnectCallback += RemovePlayer;
            foreach (ulong clientId in NetworkManager.ConnectedClientsIds)
                AddPlayer(clientId);
        }
    }

    public override void OnNetworkDespawn()
    {
        playerList.OnListChanged -= HandleListChanged;
        NetworkManager.OnClientConnectedCallback -= AddPlayer;
        NetworkManager.OnClientDisconnectCallback -= RemovePlayer;
    }

    private void HandleListChanged(NetworkListEvent<LobbyPlayer> changeEvent)
    {
        OnPlayerListChanged?.Invoke();
    }

    /// <summary>
    /// The host names its own entry from PlayerPrefs; the others keep "Player" and their id until
    /// they send their name.
    /// </summary>
    private void AddPlayer(ulong clientId)
    {
        // The host can be reported both as already connected and by the callback.
        if (IndexOfClient(clientId) >= 0) return;

        string playerName = "Player" + clientId;
        if (clientId == NetworkManager.LocalClientId)
            playerName = PlayerPrefs.GetString("PlayerName", playerName);

        playerList.Add(new LobbyPlayer { clientId = clientId, playerName = playerName });
    }

    private void RemovePlayer(ulong clientId)
    {
        int index = IndexOfClient(clientId);
        if (index >= 0)
            playerList.RemoveAt(index);
    }

    public int IndexOfClient(ulong clientId)
    {
        for (int i = 0; i < playerList.Count; i++)
        {
            if (playerList[i].clientId == clientId)
                return i;
        }
        return -1;
    }

    [ServerRpc(RequireOwnership = false)]
    public void SubmitNameServerRpc(string playerName, ServerRpcParams rpcParams = default)
    {
        int index = IndexOfClient(rpcParams.Receive.SenderClientId);
        if (index < 0) return;

        LobbyPlayer player = playerList[index];
        player.playerName = playerName;
        playerList[index] = player;
    }

    public void SubmitReady(bool ready)
    {
        SubmitReadyServerRpc(ready);
    }

    [ServerRpc(RequireOwnership = false)]
    public void SubmitReadyServerRpc(bool ready, ServerRpcParams rpcParams = default)
    {
        int index = IndexOfClient(rpcParams.Receive.SenderClientId);
        if (index < 0) return;

        LobbyPlayer player = playerList[index];
        player.isReady = ready;
        playerList[index] = player;
    }

    /// <summary>
    /// Server only. Starts when every player but the host is ready.
    /// </summary>
    public void TryStartGame()
    {
        if (!IsServer) return;

        List<string> notReady = new List<string>();
        foreach (LobbyPlayer player in playerList)
        {
            if (player.clientId != NetworkManager.LocalClientId && !player.isReady)
                notReady.Add(player.playerName.ToString());
        }

        if (notReady.Count > 0)
        {
            Debug.Log("Cannot start, not ready: " + string.Join(", ", notReady));
            return;
        }

        ShowLoadingClientRpc();
        NetworkManager.SceneManager.LoadScene("GameScene", LoadSceneMode.Single);
    }

    [ClientRpc]
    private void ShowLoadingClientRpc()
    {
        LoadingManager.Instance.Show("Loading...");
        LoadingManager.Instance.StartFakeProgressBar();
    }

    /// <summary>
    /// On the host, the shutdown stops the session for everyone, and LobbyUIManager.OnServerStopped
    /// then drops this object and reloads the menu.
    /// </summary>
    public void ReturnToMenu()
    {
        NetworkManager.Singleton.Shutdown();

        MainMenuManager menu = FindFirstObjectByType<MainMenuManager>();
        if (menu != null)
            menu.ShowMainMenu();
        else
            SceneManager.LoadScene("MainMenu");
    }
}
