/*
 * Keeps achievements in a JSON file under the persistent data path, wrapped together with a hash
 * of the inner JSON text. Saving serializes the data, hashes that exact string and writes both in
 * a pretty-printed wrapper; loading reads the wrapper back and rehashes the stored string before
 * deserializing it. ResetAchievements deletes the file, so the next load returns the default list.
 */
using UnityEngine;
using System.IO;

public static class AchievementSaveSystem
{
    /// <summary>
    /// Computed once, when the class is first used.
    /// </summary>
    private static readonly string SavePath = Application.persistentDataPath + "/achievements.json";

    public static void SaveAchievements(AchievementData data)
    {
        string json = JsonUtility.ToJson(data);
        string hash = HashUtility.GenerateHash(json);

        AchievementWrapper wrapper = new AchievementWrapper
        {
            jsonData = json,
            hash = hash
        };

        string finalJson = JsonUtility.ToJson(wrapper, true);
        File.WriteAllText(SavePath, finalJson);
        Debug.Log("Achievements saved with hash: " + hash);
    }

    /// <summary>
    /// A missing or mismatched file yields the default list, a malformed one an empty
    /// AchievementData, rather than throwing.
    /// </summary>
    public static AchievementData LoadAchievements()
    {
        if (!File.Exists(SavePath))
        {
            Debug.LogWarning("No achievement file found. Creating new.");
            return AchievementFactory.CreateDefaultAchievements();
        }

        string rawJson = File.ReadAllText(SavePath);
        AchievementWrapper wrapper = JsonUtility.FromJson<AchievementWrapper>(rawJson);

        if (wrapper == null || string.IsNullOrEmpty(wrapper.jsonData) || string.IsNullOrEmpty(wrapper.hash))
        {
            Debug.LogError("Malformed achievement file.");
            return new AchievementData();
        }

        // The hash is taken over the stored jsonData string itself, not a fresh serialization, so
        // the wrapper's own formatting does not affect the comparison.
        string computedHash = HashUtility.GenerateHash(wrapper.jsonData);
        if (wrapper.hash != computedHash)
        {
            Debug.LogError("Achievement data has been tampered with! Loading fresh data.");
            return AchievementFactory.CreateDefaultAchievements();
        }

        // Only reached when the stored hash matches the hash of jsonData.
        return JsonUtility.FromJson<AchievementData>(wrapper.jsonData);
    }

    public static void ResetAchievements()
    {
        if (File.Exists(SavePath))
        {
            File.Delete(SavePath);
            Debug.Log("Achievements reset.");
        }
    }
}

[System.Serializable]
public class AchievementWrapper
{
    public string jsonData;
    public string hash;
}
