/*
 * Unlocks one achievement by loading the saved list, setting the flag and a round-trip local
 * timestamp, and saving it back; an unknown or already unlocked id changes nothing and writes no
 * file.
 */
using System;
public static class AchievementManager
{
    public static void Unlock(string id)
    {
        AchievementData data = AchievementSaveSystem.LoadAchievements();
        var achievement = data.achievements.Find(a => a.id == id);
        if (achievement != null && !achievement.unlocked)
        {
            achievement.unlocked = true;
            achievement.unlockTime = DateTime.Now.ToString("o");
            AchievementSaveSystem.SaveAchievements(data);
        }
    }
}
