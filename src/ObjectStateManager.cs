using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Saves and restores where the tracked objects are, by their HoldableIdentifier ID, in one JSON
/// file.
/// </summary>
public class ObjectStateManager : MonoBehaviour
{
    public static ObjectStateManager Instance;

    [System.Serializable]
    public class ObjectState
    {
        public string id;
        public Vector3 position;
        public Quaternion rotation;
    }

    [System.Serializable]
    public class ObjectStateList
    {
        public List<ObjectState> objects = new List<ObjectState>();
    }

    private string SavePath => Path.Combine(Application.persistentDataPath, "object_states.json");

    private void Awake()
    {
        Instance = this;
    }

    public void SaveAll()
    {
        ObjectStateList data = new ObjectStateList();
        foreach (NetworkedTrackableObject obj in FindObjectsByType<NetworkedTrackableObject>(FindObjectsSortMode.None))
        {
            data.objects.Add(new ObjectState
            {
                id = obj.GetComponent<HoldableIdentifier>().ID,
                position = obj.transform.position,
                rotation = obj.transform.rotation
            });
        }

        File.WriteAllText(SavePath, JsonUtility.ToJson(data));
        Debug.Log($"Saved the state of {data.objects.Count} objects.");
    }

    public void LoadAll()
    {
        if (!File.Exists(SavePath))
        {
            Debug.LogWarning("No saved object state to load.");
            return;
        }

        ObjectStateList data = JsonUtility.FromJson<ObjectStateList>(File.ReadAllText(SavePath));
        int restored = 0;
        foreach (NetworkedTrackableObject obj in FindObjectsByType<NetworkedTrackableObject>(FindObjectsSortMode.None))
        {
            string id = obj.GetComponent<HoldableIdentifier>().ID;
            ObjectState state = data.objects.Find(s => s.id == id);
            if (state == null)
                continue;

            obj.transform.SetPositionAndRotation(state.position, state.rotation);
            restored++;
        }
        Debug.Log($"Restored the state of {restored} objects.");
    }
}
