/// <summary>
/// The one current UI state, read by the input and menu scripts.
/// </summary>
public static class UIState
{
    public static GameUIState CurrentState { get; private set; }

    public static void ChangeState(GameUIState newState)
    {
        CurrentState = newState;
    }
}
