using System;

/// <summary>
/// One entry in the saved achievement list; unlockTime stays null until unlocked. It is kept as
/// round-trip text, since the engine's JSON does not save a DateTime.
/// </summary>
[System.Serializable]
public class Achievement
{
    public string id;
    public string name;
    public bool unlocked;
    public string unlockTime;
}
