/// <summary>
/// Defines the categories of sound effects available in the game
/// </summary>
public enum SFXType
{
    Hit,
    Destruction
}

/// <summary>
/// Defines the magnitude levels for sound and visual effects intensity
/// </summary>
public enum MagnitudeLevel
{
    /// <summary>
    /// Members are ordered from weakest to strongest intensity; None is the default zero value.
    /// </summary>
    None,
    Low,
    Medium,
    High,
    Mega
}
