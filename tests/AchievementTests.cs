/*
 * Checks the achievement file through AchievementManager and AchievementSaveSystem. An unlock is
 * stored once with its first time, and unknown ids add nothing. A reset deletes the file, an
 * edited file loads with everything locked, and a malformed one loads with no entries.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class AchievementTests
{
    // The save path is fixed when the save system is first used, so it is set before that and
    // each test starts by resetting.
    static AchievementTests() => Application.persistentDataPath = Directory.CreateTempSubdirectory("game").FullName;
    static string SaveFile => Path.Combine(Application.persistentDataPath, "achievements.json");

    public AchievementTests() => AchievementSaveSystem.ResetAchievements();

    [Fact]
    public void UnlockedAchievementsAreSavedWithTheirFirstTimeAndTheRestStayLocked()
    {
        AchievementManager.Unlock("complete_tutorial");
        AchievementManager.Unlock("find_sledgehammer");
        // The first unlock time is read back from the file so that the repeated unlock below can
        // be compared with it.
        var first = AchievementSaveSystem.LoadAchievements().achievements.Find(a => a.id == "complete_tutorial").unlockTime;
        AchievementManager.Unlock("complete_tutorial");
        AchievementManager.Unlock("no_such_achievement");

        var data = AchievementSaveSystem.LoadAchievements();
        // All 13 known entries are kept, locked ones included, and the unknown id added none.
        Assert.Equal(13, data.achievements.Count);
        Assert.Equal(new[] { "complete_tutorial", "find_sledgehammer" }, data.achievements.FindAll(a => a.unlocked).ConvertAll(a => a.id));
        Assert.Equal(first, data.achievements.Find(a => a.id == "complete_tutorial").unlockTime);
        // Checking against the default keeps the equality above from passing on two unset times.
        Assert.NotEqual(default, first);

        AchievementSaveSystem.ResetAchievements();
        Assert.False(File.Exists(SaveFile));
    }

    [Fact]
    public void AnEditedFileIsDiscardedAndAMalformedOneLoadsEmpty()
    {
        AchievementManager.Unlock("speed_of_sound");
        var path = SaveFile;
        // Changing one word of the stored text is enough for the loader to reject the file and
        // fall back to the full list, all locked.
        File.WriteAllText(path, File.ReadAllText(path).Replace("Faster", "Slower"));
        var data = AchievementSaveSystem.LoadAchievements();
        Assert.Equal(13, data.achievements.Count);
        Assert.DoesNotContain(data.achievements, a => a.unlocked);

        // An object with no achievements list loads as an empty list, not as the defaults.
        File.WriteAllText(path, "{}");
        Assert.Empty(AchievementSaveSystem.LoadAchievements().achievements);
    }
}
