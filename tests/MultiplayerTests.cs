/*
 * Runs hosted sessions in one process. Guests are added with ConnectClient, and the server RPCs
 * are called directly with a chosen sender id. The tests check that the lobby lists names and
 * ready states, that players spawn on three points, and that the winner is taken per round. They
 * also check that leaving returns to the menu, and that joining checks, times out and remembers
 * the address.
 */
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using Xunit;

public class MultiplayerTests : GameTest
{
    /// <summary>
    /// Makes a server RPC look as if it came from clientId, so the test can act for a guest.
    /// </summary>
    static ServerRpcParams From(ulong clientId) => new ServerRpcParams { Receive = new ServerRpcReceiveParams { SenderClientId = clientId } };
    static NetworkLobbyState Lobby => NetworkLobbyState.Instance;
    /// <summary>
    /// Each lobby row gives two texts: the name, then the ready state.
    /// </summary>
    static string[] Rows() => Find("PlayerList").GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text).ToArray();

    void Host() => Do("click MultiplayerButton", "click HostButton", "wait 0.1");

    [Fact]
    public void HostedRoundStartsWhenAllAreReadyAndNamesTheWinner()
    {
        Host();
        Assert.Equal("Hosting on LAN...", LoadingManager.Instance.statusText.text);
        Assert.Equal(new[] { "Player0", "Not Ready" }, Rows());
        Assert.True(Shown("StartButton"));
        Assert.False(Shown("ReadyButton"));

        // The host is client 0 and this guest is 1. Until the guest is ready, Start is refused and
        // names it by its default name, Player1.
        ulong guest = NetworkManager.Singleton.ConnectClient();
        Do("click StartButton");
        Assert.True(Logged("Cannot start, not ready: Player1"));
        Lobby.SubmitNameServerRpc("Bea", From(guest));
        Lobby.SubmitReadyServerRpc(true, From(guest));
        Do("wait 0.1");
        Assert.Equal(new[] { "Player0", "Not Ready", "Bea", "Ready" }, Rows());

        // The host itself is still Not Ready, yet the round starts, so only the guests' readiness
        // is checked.
        Do("click StartButton");
        Assert.True(Shown("LoadingPanel"));
        Do("wait 1");
        Assert.False(Shown("LoadingPanel"));
        var players = Object.FindObjectsByType<PlayerScore>(FindObjectsSortMode.None);
        Assert.Equal(new ulong[] { 0, 1 }, players.Select(p => p.GetComponent<NetworkObject>().OwnerClientId));
        // Each spawn x is one of three points.
        Assert.All(players, p => Assert.Contains(p.transform.position.x, new[] { -3f, 0f, 3f }));
        Assert.Equal(players[0], PlayerScore.Local);

        // The host's pick-up and hit run through the RPCs and a spawned debris container.
        Do("aim Crate", "mouse down", "collide Crate Monitor 5", "collide Monitor Ground 8");
        Assert.Equal(4f, PlayerScore.Local.totalScore.Value);
        Assert.True(Find<NetworkObject>("DebrisContainer(Clone)").IsSpawned);

        Do("wait 30");
        Assert.Equal("Score: 4", Text("ResultScore"));
        // The guest's 12 beats the host's 4, so the guest wins under its submitted name.
        Object.FindFirstObjectByType<GameTimeManager>().SubmitPlayerScoreServerRpc(12, From(guest));
        Assert.Equal("Winner: Bea (12)", Text("ResultWinner"));

        // A second round on the same timer takes only its own scores.
        Object.FindFirstObjectByType<GameTimeManager>().RestartTimer(1f);
        Do("wait 1.1");
        // The guest's 2 now loses to the host's 4, so the 12 from the earlier round no longer
        // counts.
        Object.FindFirstObjectByType<GameTimeManager>().SubmitPlayerScoreServerRpc(2, From(guest));
        Assert.Equal("Winner: Player0 (4)", Text("ResultWinner"));

        Do("click ResultsLobbyButton", "wait 0.1");
        Assert.True(Shown("LobbyPanel"));
        Assert.Equal(new[] { "Player0", "Not Ready", "Bea", "Ready" }, Rows());
    }

    [Fact]
    public void PlayersBeyondTheSpawnPointsReuseThemAndALeavingClientIsRemoved()
    {
        Host();
        // Four guests are added and each is marked ready, then client 4 leaves, so four players
        // give 8 row texts.
        for (int i = 0; i < 4; i++) Lobby.SubmitReadyServerRpc(true, From(NetworkManager.Singleton.ConnectClient()));
        NetworkManager.Singleton.DisconnectClient(4);
        Do("wait 0.1");
        Assert.Equal(8, Rows().Length);

        Do("click StartButton", "wait 1");
        var xs = Object.FindObjectsByType<PlayerScore>(FindObjectsSortMode.None).Select(p => p.transform.position.x).ToList();
        // Four players share three points, so the fourth found shares the first one's x.
        Assert.Equal(4, xs.Count);
        Assert.Equal(new[] { -3f, 0f, 3f }, xs.Distinct().OrderBy(x => x));
        Assert.Equal(xs[0], xs[3]);
    }

    [Fact]
    public void BackToMenuLeavesTheSession()
    {
        Host();
        // Leaving stops the network, and hosting again shows a fresh lobby with only the host.
        Do("click BackToMenuButton", "wait 0.1");
        Assert.True(Logged("Server stopped, returning to menu!"));
        Assert.False(NetworkManager.Singleton.IsListening);
        Assert.True(Shown("MainMenuPanel"));
        Host();
        Assert.Equal(new[] { "Player0", "Not Ready" }, Rows());
    }

    [Fact]
    public void JoinRefusesAnEmptyAddressRemembersOneAndGivesUpAfterTenSeconds()
    {
        Do("click MultiplayerButton", "click JoinButton", "click ConnectButton");
        // An empty address only sets the status text; no loading panel opens.
        Assert.Equal("Please enter a valid IP.", LoadingManager.Instance.statusText.text);
        Assert.False(Shown("LoadingPanel"));

        Do("type IPInput 127.0.0.1", "click ConnectButton", "wait 1");
        // One second in, the countdown reads 10s. By 10.5 s the attempt has failed, a timeout is
        // logged and the network has stopped.
        Assert.Equal("Connecting... 10s", Text("LoadingStatus"));
        Do("wait 9.5");
        Assert.Equal("Connection failed.", Text("LoadingStatus"));
        Assert.True(Logged("[JoinGame] Connection timeout."));
        Assert.False(NetworkManager.Singleton.IsListening);
        // About two seconds after the failure, the loading panel is gone and the menu backdrop is
        // back.
        Do("wait 2.1");
        Assert.False(Shown("LoadingPanel"));
        Assert.True(Shown("MenuBackdrop"));

        // Resetting the engine and starting the program again acts as a relaunch, and the address
        // typed before is expected back in the input field.
        Engine.Reset();
        Program.Start();
        Do("click MultiplayerButton", "click JoinButton");
        Assert.Equal("127.0.0.1", Find<TMPro.TMP_InputField>("IPInput").text);
    }
}
