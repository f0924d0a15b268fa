/*
 * Builds the starting achievement list of thirteen entries, each with an id and display name,
 * locked and with no unlock time. AchievementSaveSystem returns this list when no save file exists
 * or the stored hash does not match, so these ids are the ones AchievementManager.Unlock can find
 * in a fresh list.
 */
using System.Collections.Generic;

public static class AchievementFactory
{
    public static AchievementData CreateDefaultAchievements()
    {
        // A new object is built on each call, so a caller can change and save the result without
        // affecting later defaults.
        return new AchievementData
        {
            achievements = new List<Achievement>
            {
                new Achievement { id = "complete_tutorial",   name = "Complete tutorial" },
                new Achievement { id = "clear_table_3min",    name = "Clear the table in 3 minutes" },
                new Achievement { id = "clear_table_60s",     name = "Clear the table in 60 seconds" },
                new Achievement { id = "clear_3tables_3min",  name = "Clear 3 tables in 3 minutes" },
                new Achievement { id = "clear_3tables_60s",   name = "Clear 3 tables in 60 seconds" },
                new Achievement { id = "find_sledgehammer",   name = "Find a sledge hammer" },
                new Achievement { id = "find_flipflops",      name = "Find flip flops" },
                new Achievement { id = "catch_amiga_ball",    name = "Catch the Amiga Ball" },
                new Achievement { id = "find_10_floppies",    name = "Find 10 missing floppy disks" },
                new Achievement { id = "find_all_floppies",   name = "Find all missing floppy disks" },
                new Achievement { id = "insert_special_floppy", name = "Insert floppy disk into a special Amiga" },

                new Achievement { id = "be_with_void",        name = "Be with the void" },
                new Achievement { id = "speed_of_sound",      name = "Faster than speed of sound" }
            }
        };
    }
}
