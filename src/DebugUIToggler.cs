/*
 * Shows or hides a list of debug UI objects together, switched by a key (F10 by default) and
 * starting visible; the static Instance exposes the current state.
 */
using UnityEngine;
using System.Collections.Generic;

public class DebugUIToggler : MonoBehaviour
{
    public static DebugUIToggler Instance { get; private set; }
    public KeyCode toggleKey = KeyCode.F10;
    public List<GameObject> debugUIObjects;

    private bool debugVisible = true;
    public bool IsVisible => debugVisible;
    
    private void Awake()
    {
        // A second instance destroys its GameObject, but Awake still finishes and applies the
        // start state to its own list.
        if (Instance == null)
            Instance = this;
        else
            Destroy(gameObject);

        SetDebugVisible(debugVisible); // Start state
    }

    void Update()
    {
        if (Input.GetKeyDown(toggleKey))
        {
            debugVisible = !debugVisible;
            SetDebugVisible(debugVisible);
        }
    }

    void SetDebugVisible(bool visible)
    {
        // Null entries are skipped, so destroyed objects left in the list do not throw.
        foreach (GameObject obj in debugUIObjects)
        {
            if (obj != null)
                obj.SetActive(visible);
        }
    }
}
