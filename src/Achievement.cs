using System;

/// <summary>
/// One entry in the saved achievement list; unlockTime stays at its default until unlocked.
/// </summary>
[System.Serializable]
public class Achievement
{
    public string id;
    public string name;
    public bool unlocked;
    public DateTime unlockTime;
}
