using System.Collections.Generic;

[System.Serializable]
public class AchievementData
{
    public List<Achievement> achievements = new List<Achievement>();
}
