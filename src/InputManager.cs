/*
 * Polls Unity's legacy input each frame and republishes it as static events, so listeners
 * subscribe without a reference to this component. Movement and look are sent every frame, even
 * when zero, while jump, sprint and the cancel key fire only on key transitions. The cancel key is
 * routed by the current UI state. Two static methods let settings code broadcast sensitivity and
 * Y-inversion changes.
 */
using System;
using UnityEngine;

public class InputManager : MonoBehaviour
{
    public static event Action<Vector2> OnMovementInput;
    public static event Action OnJumpInput;
    public static event Action OnSprintStart;
    public static event Action OnSprintEnd;
    public static event Action<Vector2> OnLookInput;
    public static event Action<bool> OnToggleInvertYAxis;
    public static event Action<float> OnChangeMouseSensitivity;
    public static event Action OnCancelCurrentOperation;
    /// <summary>
    /// Holds the latest look input for code that reads it instead of subscribing.
    /// </summary>
    public static Vector2 CurrentLookInput { get; private set; }
    public static event Action OnTogglePauseMenu;

    [SerializeField] KeyCode jumpKey = KeyCode.Space;
    [SerializeField] KeyCode sprintKey = KeyCode.LeftShift;
    [SerializeField] KeyCode cancelCurrentOperationKey = KeyCode.Escape;

    void Update()
    {
        HandleMovementInput();
        HandleJumpInput();
        HandleSprintInput();
        HandleLookInput();
        HandleActionInput();
    }
    void HandleMovementInput()
    {
        // Raw axes skip smoothing, so keys give -1, 0 or 1 at once.
        float horizontal = Input.GetAxisRaw("Horizontal");
        float vertical = Input.GetAxisRaw("Vertical");

        Vector2 movement = new Vector2(horizontal, vertical);
        OnMovementInput?.Invoke(movement);
    }

    void HandleJumpInput()
    {
        if (Input.GetKeyDown(jumpKey))
        {
            OnJumpInput?.Invoke();
        }
    }

    void HandleSprintInput()
    {
        if (Input.GetKeyDown(sprintKey))
        {
            OnSprintStart?.Invoke();
        }
        // Both checks run each frame, so a press and release in one frame send start and then end.
        if (Input.GetKeyUp(sprintKey))
        {
            OnSprintEnd?.Invoke();
        }
    }

    void HandleActionInput()
    {
        if (Input.GetKeyDown(cancelCurrentOperationKey))
        {
            switch (UIState.CurrentState)
            {
                case GameUIState.Settings:
                    // From settings, cancel returns to the pause panel rather than closing the
                    // menu, and the state is set here too so it changes even when no menu manager
                    // is found.
                    var menu = FindFirstObjectByType<InGameMenuManager>();
                    menu?.ShowPauseMenu();
                    UIState.ChangeState(GameUIState.Paused);
                    break;
                case GameUIState.Paused:
                    OnTogglePauseMenu?.Invoke();
                    break;
                case GameUIState.InGame :
                    OnTogglePauseMenu?.Invoke();
                    break;
                default:
                    // In any other state, such as results or the main menu, the key goes to the
                    // cancel event instead.
                    OnCancelCurrentOperation?.Invoke();
                    break;
            }
        }
    }

    void HandleLookInput()
    {
        float mouseX = Input.GetAxis("Mouse X");
        float mouseY = Input.GetAxis("Mouse Y");
        Vector2 lookInput = new Vector2(mouseX, mouseY);
        
        CurrentLookInput = lookInput;
        OnLookInput?.Invoke(lookInput);
    }

    public static void InvokeToggleInvertYAxis(bool invertYAxis)
    {
        Debug.Log("invoke toggle invert y axis");
        OnToggleInvertYAxis?.Invoke(invertYAxis);
    }

    public static void InvokeChangeMouseSensitivity(float newSensitivity)
    {
        Debug.Log("invoke change mouse sensitivity" + newSensitivity);
        OnChangeMouseSensitivity?.Invoke(newSensitivity);
    }
}
