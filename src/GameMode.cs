// This class helps the game run in multiple modes
public static class GameMode
{
    // IsMultiplayer = true means network gameplay is active
    public static bool IsMultiplayer = false;
}
