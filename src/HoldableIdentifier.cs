/*
 * Exposes a serialized string as a read-only ID for other components.
 */
using UnityEngine;

[ExecuteAlways]
public class HoldableIdentifier : MonoBehaviour
{
    [SerializeField] private string id;
    public string ID => id;
    private void Awake() 
    {
    }
}
