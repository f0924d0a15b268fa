/// <summary>
/// The states the game's UI can be in.
/// </summary>
public enum GameUIState
{
    /// <summary>
    /// Values are explicit, so renumbering or inserting members changes stored or transmitted state
    /// ids.
    /// </summary>
    None = 0,
    InGame = 1,
    Paused = 2,
    Settings = 3,
    Results = 4,
    Lobby = 5,
    MainMenu = 6
}
