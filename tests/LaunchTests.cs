/*
 * Checks saving object places and how the game starts. F5 writes the places to object_states.json
 * and F9 restores them. A hosted game loads them a second after it starts and writes them on quit.
 * The built program is run as its own process to read its command-line flags.
 */
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Xunit;

public class LaunchTests : GameTest
{
    static string StateFile => Path.Combine(Application.persistentDataPath, "object_states.json");

    [Fact]
    public void F5SavesThePlacesAndF9PutsThemBack()
    {
        // With no file yet, F9 logs that nothing was saved and leaves the crate where it was
        // moved.
        Do("click PlayButton", "wait 1", "move Crate 9 9 9", "key F9");
        Assert.True(Logged("No saved object state to load."));
        Assert.Equal(new Vector3(9, 9, 9), Find("Crate").transform.position);

        Do("key F5", "move Crate 1 2 3", "move Monitor 4 5 6");
        // An object whose id is not in the file stays where it is.
        File.WriteAllText(StateFile, File.ReadAllText(StateFile).Replace("\"monitor\"", "\"gone\""));
        Do("key F9");
        // The crate returns to where F5 saved it.
        Assert.Equal(new Vector3(9, 9, 9), Find("Crate").transform.position);
        Assert.Equal(new Vector3(4, 5, 6), Find("Monitor").transform.position);
    }

    [Fact]
    public void AHostLaunchLoadsTheSavedPlacesAfterASecondAndSavesThemOnQuit()
    {
        Do("click PlayButton", "wait 1", "move Crate 7 0.5 7", "key F5");
        GameMode.IsMultiplayer = true;
        UnityEngine.SceneManagement.SceneManager.LoadScene("GameScene");
        Do("wait 0.5");
        Assert.True(Logged("Attempting to connect: Host=True, IP=127.0.0.1, Port=7777"));
        // Half a second in, the crate is still at (-2, 0.5, 5), not at its saved place.
        Assert.Equal(new Vector3(-2, 0.5f, 5), Find("Crate").transform.position);
        Do("wait 1");
        // By 1.5 s the saved place (7, 0.5, 7) has been applied.
        Assert.Equal(new Vector3(7, 0.5f, 7), Find("Crate").transform.position);

        Do("move Crate 1 0.5 1", "quit");
        Assert.True(Logged("[Server] Saving object state on quit..."));
        // The file now holds the crate's new x of 1, written as 1.0.
        Assert.Contains("\"x\":1.0", File.ReadAllText(StateFile));
    }

    [Fact]
    public void LaterFlagsWinATrailingFlagIsIgnoredAndABadPortKeepsTheDefault()
    {
        // Runs Example.dll as a separate process. The later -host overrides -client, the trailing
        // -ip with no value leaves localhost, and -port abc is not a number, so 7777 stays.
        var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Example.dll")}\" -client -ip localhost -host -port abc -ip")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        start.Environment["XDG_DATA_HOME"] = Application.persistentDataPath;
        using var game = Process.Start(start);
        // The same commands that Do takes go in one per line on standard input, and closing it
        // gives the child the end of input.
        game.StandardInput.Write("click MultiplayerButton\nclick HostButton\nwait 0.2\nclick StartButton\nwait 0.5\nquit\n");
        game.StandardInput.Close();
        // The output is read to the end before WaitForExit, so the child cannot block on a full
        // pipe while the test waits for it.
        string output = game.StandardOutput.ReadToEnd();
        game.WaitForExit();
        Assert.Contains("Attempting to connect: Host=True, IP=localhost, Port=7777", output);
    }
}
