/*
 * Starts networking from command-line arguments when the game is in multiplayer mode, and binds F5
 * and F9 to saving and loading object state through ObjectStateManager. Start picks host or client
 * mode, the address and the port, configures the UnityTransport, then starts; as host it waits for
 * the server-started event and loads saved object state one second later. On quit, a running
 * server saves that state.
 */
using UnityEngine;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using System.Collections;

public class AutoConnectOnLaunch : MonoBehaviour
{
    [SerializeField] private bool startAsHost = true;
    [SerializeField] private string defaultIpAddress = "127.0.0.1";
    [SerializeField] private ushort defaultPort = 7777;
    // Update is called once per frame
    private void Update()
    {
        // Update is not gated by GameMode, so these keys also work in single-player.
        if (Input.GetKeyDown(KeyCode.F5))
        {
            ObjectStateManager.Instance.SaveAll();
        }
        if (Input.GetKeyDown(KeyCode.F9))
        {
            ObjectStateManager.Instance.LoadAll();
        }
    }
    private void Start()
    {
        if (!GameMode.IsMultiplayer)
        {
            Debug.Log("[AutoConnect] Skipping network startup: running in single-player mode.");
            return;
        }
        string[] args = System.Environment.GetCommandLineArgs();
        string ipAddress = defaultIpAddress;
        ushort port = defaultPort;

        // Flags are matched case-insensitively and a later flag overrides an earlier one; for
        // example "-host -client" starts a client. The -ip value is used as given.
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i].ToLower() == "-client")
                startAsHost = false;

            if (args[i].ToLower() == "-host")
                startAsHost = true;

            if (args[i].ToLower() == "-ip" && i + 1 < args.Length)
                ipAddress = args[i + 1];

            // A value that does not parse as 0 to 65535 keeps the default.
            if (args[i].ToLower() == "-port" && i + 1 < args.Length && ushort.TryParse(args[i + 1], out ushort parsedPort))
                port = parsedPort;
        }

        var utp = NetworkManager.Singleton.GetComponent<UnityTransport>();
        utp.SetConnectionData(ipAddress, port);

        Debug.Log($"Attempting to connect: Host={startAsHost}, IP={ipAddress}, Port={port}");

        if (startAsHost)
        {
            // Subscribed before StartHost so the handler is attached before the server can report
            // that it started.
            NetworkManager.Singleton.OnServerStarted += OnServerStarted;
            NetworkManager.Singleton.StartHost();
            Debug.Log("Started as Host");
            
        }
        else
        {
            NetworkManager.Singleton.StartClient();
            Debug.Log("Started as Client");
        }
    }
    private void OnServerStarted()
    {
        StartCoroutine(LoadObjectStatesAfterDelay());
        // Unsubscribing means a later server start on the same NetworkManager does not schedule a
        // second load from this object.
        NetworkManager.Singleton.OnServerStarted -= OnServerStarted;
    }
    private IEnumerator LoadObjectStatesAfterDelay()
    {
        yield return new WaitForSeconds(1f); // Wait for objects to spawn
        Debug.Log("[Server] Loading object state...");
        ObjectStateManager.Instance.LoadAll();
    }
    private void OnApplicationQuit()
    {
        // Clients skip this, so only the server writes object state on quit.
        if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer)
        {
            Debug.Log("[Server] Saving object state on quit...");
            ObjectStateManager.Instance.SaveAll();
        }
    }

}
