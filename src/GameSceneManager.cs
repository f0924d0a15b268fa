/*
 * On the server, spawns one player object per connected client at a randomly assigned spawn point.
 * Start shuffles the spawn point indices with a Fisher–Yates pass, hands them out in client order
 * and wraps around when clients outnumber points; SpawnPlayerForClient instantiates the prefab
 * there and spawns it as that client's player object.
 */
using Unity.Netcode;
using UnityEngine;
using System.Collections.Generic;

public class GameSceneManager : NetworkBehaviour
{
    public GameObject playerPrefab;

    public Transform[] spawnPoints;

    private void Start()
    {
        if (IsServer)
        {  
            List<int> shuffledIndices = new List<int>();
            int spawnPointCount = spawnPoints != null ? spawnPoints.Length : 0;
            for (int i = 0; i < spawnPointCount; i++)
            {
                shuffledIndices.Add(i);
            }

            for (int i = 0; i < shuffledIndices.Count; i++)
            {
                // The integer Range excludes its maximum, so each position swaps with one from i
                // to the end, giving an unbiased shuffle.
                int rand = UnityEngine.Random.Range(i, shuffledIndices.Count);
                int temp = shuffledIndices[i];
                shuffledIndices[i] = shuffledIndices[rand];
                shuffledIndices[rand] = temp;
            }

            int index = 0;
            foreach (var clientId in NetworkManager.Singleton.ConnectedClients.Keys)
            {
                // With points shuffled to [2, 0, 1] and four clients, the clients get indices 2,
                // 0, 1 and 2.
                int spawnIndex = shuffledIndices.Count > 0 ? shuffledIndices[index % shuffledIndices.Count] : 0;
                SpawnPlayerForClient(clientId, spawnIndex);
                index++;
            }
        }
    }

    private void SpawnPlayerForClient(ulong clientId, int spawnIndex)
    {
        Vector3 spawnPosition = Vector3.zero;
        Quaternion spawnRotation = Quaternion.identity;

        // Without spawn points, every player appears at the origin with no rotation.
        if (spawnPoints != null && spawnPoints.Length > 0)
        {
            spawnPosition = spawnPoints[spawnIndex].position;
            spawnRotation = spawnPoints[spawnIndex].rotation;
        }

        GameObject playerInstance = Instantiate(playerPrefab, spawnPosition, spawnRotation);
        var networkObject = playerInstance.GetComponent<NetworkObject>();
        // Passing true destroys the player object with the scene.
        networkObject.SpawnAsPlayerObject(clientId, true);
    }
}
