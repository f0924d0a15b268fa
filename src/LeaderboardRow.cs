/*
 * Stores a row's player ID so the display can find it.
 */
using UnityEngine;
using TMPro;

public class LeaderboardRow : MonoBehaviour
{
    public string playerId;
}
