/*
 * Tests single game components inside the MainMenu scene that GameTest starts. Covered are the
 * input events, the camera's anti-aliasing, the debug overlay and the wheel meshes, the loading
 * screen, the components that a draggable object pulls in, and the desk label assigners. Three
 * tests start a round with Play and drive frames through Do. The label tests instead build small
 * object trees with Child and read every label back with Labels.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;

public class ComponentTests : GameTest
{
    /// <summary>
    /// Clicks Play, then lets a second of game time pass so that the round's objects exist before
    /// the test looks for them.
    /// </summary>
    void Play() => Do("click PlayButton", "wait 1");

    [Fact]
    public void InputRaisesMovementJumpSprintLookAndSettingsEvents()
    {
        Play();
        // Each handler records its event as a string, so the order and the values of every raised
        // event can be checked in one assertion.
        var seen = new List<string>();
        void Moved(Vector2 v) => seen.Add($"move {v}");
        void Jumped() => seen.Add("jump");
        void Sprint() => seen.Add("sprint");
        void Walk() => seen.Add("walk");
        void Looked(Vector2 v) => seen.Add($"look {v}");
        void Inverted(bool b) => seen.Add($"invert {b}");
        void Sensitivity(float f) => seen.Add($"sensitivity {f}");
        void Cancelled() => seen.Add("cancel");
        InputManager.OnMovementInput += Moved; InputManager.OnJumpInput += Jumped;
        InputManager.OnSprintStart += Sprint; InputManager.OnSprintEnd += Walk;
        InputManager.OnLookInput += Looked; InputManager.OnToggleInvertYAxis += Inverted;
        InputManager.OnChangeMouseSensitivity += Sensitivity; InputManager.OnCancelCurrentOperation += Cancelled;
        // The events are static, so the handlers are removed in finally; otherwise this test's
        // list would keep receiving events in later tests.
        try
        {
            Input.SetAxis("Horizontal", 1, true);
            Input.SetAxis("Vertical", -1, true);
            Input.SetAxis("Mouse X", 0.5f, true);
            Do("key Space");
            // Vector2 prints with two decimals, as in (1.00, -1.00); the frame after Space is
            // expected to raise move, then jump, then look.
            Assert.Equal(new[] { "move (1.00, -1.00)", "jump", "look (0.50, 0.00)" }, seen);
            Assert.Equal(0.5f, InputManager.CurrentLookInput.x);
            seen.Clear();
            Do("hold LeftShift", "release LeftShift");
            InputManager.InvokeToggleInvertYAxis(true);
            InputManager.InvokeChangeMouseSensitivity(2f);
            // The test expects Escape to raise the cancel event once the UI state is Lobby.
            UIState.ChangeState(GameUIState.Lobby);
            Do("key Escape");
            // Move and look may be raised again on these frames while the axes are still set, so
            // they are filtered out before the order of the other five is checked.
            Assert.Equal(new[] { "sprint", "walk", "invert True", "sensitivity 2", "cancel" }, seen.Where(s => !s.StartsWith("move") && !s.StartsWith("look")));
        }
        finally
        {
            InputManager.OnMovementInput -= Moved; InputManager.OnJumpInput -= Jumped;
            InputManager.OnSprintStart -= Sprint; InputManager.OnSprintEnd -= Walk;
            InputManager.OnLookInput -= Looked; InputManager.OnToggleInvertYAxis -= Inverted;
            InputManager.OnChangeMouseSensitivity -= Sensitivity; InputManager.OnCancelCurrentOperation -= Cancelled;
        }
    }

    [Fact]
    public void AntiAliasingFollowsTheSavedSettingAndEachLevel()
    {
        // A stored level of 0 is expected to give SMAA as soon as the scene starts.
        PlayerPrefs.SetInt("AntiAliasingLevel", 0);
        Play();
        var camera = Find<UniversalAdditionalCameraData>("PlayerCamera");
        Assert.Equal(AntialiasingMode.SubpixelMorphologicalAntiAliasing, camera.antialiasing);
        var controller = Find<AntiAliasingController>("PlayerCamera");
        // Level 0 gives SMAA, 1 gives FXAA and 2 turns anti-aliasing off.
        controller.SetAntiAliasing(2);
        Assert.Equal(AntialiasingMode.None, camera.antialiasing);
        controller.SetAntiAliasing(1);
        Assert.Equal(AntialiasingMode.FastApproximateAntialiasing, camera.antialiasing);
        controller.SetAntiAliasing(2);
        // Level 7 is outside 0 to 2, yet it gives FXAA straight after level 2 set None, so an
        // unknown level does not keep the previous mode.
        controller.SetAntiAliasing(7);
        Assert.Equal(AntialiasingMode.FastApproximateAntialiasing, camera.antialiasing);
    }

    [Fact]
    public void F10TogglesTheDebugOverlayAndCartWheelsFollowTheirColliders()
    {
        Play();
        // The overlay is shown from the start of a round, and each F10 flips it.
        Assert.True(Shown("DebugOverlay"));
        Do("key F10");
        Assert.False(Shown("DebugOverlay"));
        Do("key F10");
        Assert.True(Shown("DebugOverlay"));

        // The move command places the collider at a world point, and one frame later the wheel's
        // mesh is expected at that same point.
        Do("move WheelCollider2 -7 0.3 5");
        Assert.Equal(new Vector3(-7, 0.3f, 5), Find("WheelMesh2").transform.position);
    }

    [Fact]
    public void TheLoadingScreenFakesProgressUpTo98AndCompletesBeforeHiding()
    {
        var loading = LoadingManager.Instance;
        loading.Show("Loading...");
        loading.StartFakeProgressBar();
        Do("wait 6");
        // After six seconds the fake progress sits at 0.98, shown as 98%, and stays short of full
        // until CompleteAndHide.
        Assert.Equal(0.98f, loading.loadingSlider.value);
        Assert.Equal("Loading 98%", Text("LoadingStatus"));
        // The bar reaches 1 within 0.05 s while the panel stays up; by 0.25 s the panel is gone.
        loading.CompleteAndHide();
        Do("wait 0.05");
        Assert.Equal(1f, loading.loadingSlider.value);
        Assert.True(Shown("LoadingPanel"));
        Do("wait 0.2");
        Assert.False(Shown("LoadingPanel"));

        // A load that completes while the game is paused hides the screen too.
        loading.Show("Loading...");
        // With the time scale at zero, scaled time stands still, yet the panel is expected to be
        // gone after wait 1. GameTest's constructor sets the scale back to 1 for the next test.
        Time.timeScale = 0f;
        loading.CompleteAndHide();
        Do("wait 1");
        Assert.False(Shown("LoadingPanel"));
    }

    [Fact]
    public void ADraggableObjectBringsTheComponentsItRequires()
    {
        // Adding this one component is expected to bring seven others with it.
        var item = new GameObject("Item");
        item.AddComponent<DraggableRequiredComponents>();
        Assert.NotNull(item.GetComponent<NetworkObject>());
        Assert.NotNull(item.GetComponent<NetworkTransform>());
        Assert.NotNull(item.GetComponent<Rigidbody>());
        Assert.NotNull(item.GetComponent<NetworkRigidbody>());
        Assert.NotNull(item.GetComponent<NetworkedTrackableObject>());
        Assert.NotNull(item.GetComponent<HoldableIdentifier>());
        Assert.NotNull(item.GetComponent<HitNotifier>());
    }

    /// <summary>
    /// Creates a named child under parent and, unless withText is false, a grandchild named Text
    /// with a TextMeshProUGUI whose text Labels reads back.
    /// </summary>
    static GameObject Child(string name, Transform parent, bool withText = true)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        if (withText) new GameObject("Text").AddComponent<TextMeshProUGUI>().transform.SetParent(go.transform);
        return go;
    }

    /// <summary>
    /// Takes every TMP_Text under root, inactive ones included, in hierarchy order, so the array
    /// follows sibling order.
    /// </summary>
    static string[] Labels(GameObject root) => root.GetComponentsInChildren<TMP_Text>(true).Select(t => t.text).ToArray();

    [Fact]
    public void DeskLabelsAreNumberedByColumnInSiblingOrder()
    {
        var room = new GameObject("Room");
        var a = Child("Column A", room.transform, false);
        var b = Child("Column B", room.transform, false);
        // Column A holds Desk, Plant, Desk and Column B holds one Desk. The Plant takes no number,
        // so A's desks become A1 and A2 and B's becomes B1.
        Child("Desk", a.transform);
        Child("Plant", a.transform, false);
        Child("Desk", a.transform);
        Child("Desk", b.transform);
        room.AddComponent<DeskLabelAssignerForCols>().AssignLabels();
        Assert.Equal(new[] { "A1", "A2", "B1" }, Labels(room));
    }

    [Fact]
    public void DeskLabelsTakeTheRowNumberAndSkipARowWithoutOne()
    {
        var room = new GameObject("Room");
        foreach (var rowName in new[] { "Row 2", "Row X" })
        {
            // Each row gets an InfoText holding InfoTextA and InfoTextB.
            var info = Child("InfoText", Child(rowName, room.transform, false).transform, false);
            Child("InfoTextA", info.transform);
            Child("InfoTextB", info.transform);
        }
        room.AddComponent<DeskLabelAssignerForRows>().AssignLabels();
        // Row 2 gives A2 and B2. Row X has no number to parse, so both its labels stay empty and a
        // message naming it is logged.
        Assert.Equal(new[] { "A2", "B2", "", "" }, Labels(room));
        Assert.True(Logged("Couldn't parse row number from 'Row X'"));
    }
}
