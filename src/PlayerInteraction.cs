/*
 * Lets a player grab tagged networked objects with the mouse, carry them at a scroll-adjustable
 * distance in front of the camera, turn them in snap steps and let go. Grabbing adds a
 * ConfigurableJoint that locks the object's position to a hidden kinematic anchor body and leaves
 * rotation free under a spring drive. Pickup, drop, anchor and rotation changes run locally in
 * single-player or go to the server as RPCs in multiplayer. Update reads input, FixedUpdate moves
 * the anchor, and heldObj, holdDistance and currentRotationEuler are the shared state that drop
 * resets.
 */
using UnityEngine;
using Unity.Netcode;
using TMPro;

public class PlayerInteraction : NetworkBehaviour
{
    [SerializeField]
    private Camera playerCamera;

    [SerializeField]
    private Transform holdPoint;
    
    /// <summary>
    /// Reach of the pickup raycast in world units.
    /// </summary>
    private const float rayDist = 20f;

    /// <summary>
    /// Non-null while something is held; this gates the scroll, rotation and anchor updates.
    /// </summary>
    private NetworkObject heldObj;
    private float nextLiftUpdateTime;
    private float liftUpdateInterval = 0.01f;
    /// <summary>
    /// Target last sent to the joint; a new one is sent only after the target moves more than
    /// positionThreshold from it.
    /// </summary>
    private Vector3 lastSentAnchorPos = Vector3.zero;
    private float positionThreshold = 0.01f;

    private float nextRotateTime;
    /// <summary>
    /// At most one snap step per 0.05 s, so a held key turns the object up to about 5 / 0.05 = 100
    /// degrees per second.
    /// </summary>
    private float rotateInterval = 0.05f;
    /// <summary>
    /// Accumulated target angles in degrees; the full sum is sent each step, and drop resets it to
    /// zero.
    /// </summary>
    private Vector3 currentRotationEuler = Vector3.zero;
    private float snapAngle = 5f;

    public bool predictive;
    /// <summary>
    /// Public so the server-side attach can reach another player's anchor through its
    /// PlayerInteraction.
    /// </summary>
    public Rigidbody holdAnchorRb;
    public GameObject holdAnchorObject;

    private float holdDistance = 3f;
    private readonly float minDistance = 3f;
    private readonly float maxDistance = 8f;
    private readonly float scrollSensitivity = 2f;

    [SerializeField]
    private TextMeshProUGUI distanceText;

    /// <summary>
    /// In single-player every instance takes input; in multiplayer only the owning client's
    /// instance does.
    /// </summary>
    private bool IsControllable => !GameMode.IsMultiplayer || IsOwner;

    void Start()
    {
        EnsureHoldAnchorInitialized();
    }

    /// <summary>
    /// holdAnchorObject가 존재하지 않으면 생성 및 초기화합니다.
    /// </summary>
    public void EnsureHoldAnchorInitialized()
    {
        // A new anchor is built unless both the object and its Rigidbody are present.
        if (holdAnchorObject != null && holdAnchorRb != null) return;

        holdAnchorObject = new GameObject("HoldAnchor");
        holdAnchorRb = holdAnchorObject.AddComponent<Rigidbody>();
        holdAnchorRb.useGravity = false;
        // Kinematic so MovePosition places it and the held object's joint forces cannot push it.
        holdAnchorRb.isKinematic = true;
        holdAnchorObject.hideFlags = HideFlags.HideInHierarchy;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        // The anchor is not parented to the player, so it has to be destroyed here.
        if (holdAnchorObject != null) Destroy(holdAnchorObject);
    }

    void FixedUpdate()
    {
        if (!IsControllable) return;
        // Anchor movement runs in the physics step so it stays in step with the joint.
        if (heldObj != null) UpdateHoldAnchor();
    }

    void Update()
    {
        if (!IsControllable) return;

        // Press grabs and release drops, so an object is carried only while the button is held
        // down.
        if (Input.GetMouseButtonDown(0)) TryPickUp();
        if (Input.GetMouseButtonUp(0)) TryDrop();
        if (heldObj != null)
        {
            UpdateScrollDistance();
            HandleRotationInput();
        }
    }

    void TryPickUp()
    {
        Ray ray = new Ray(playerCamera.transform.position, playerCamera.transform.forward);
        // 디버깅용 레이캐스트 선 그리기
        Debug.DrawRay(ray.origin, ray.direction * rayDist, Color.yellow, 1f);
        
        // Casts against every layer except NoPhysicsPlayer.
        int layerMask = ~LayerMask.GetMask("NoPhysicsPlayer");
        if (Physics.Raycast(ray, out RaycastHit hit, rayDist, layerMask))
        {
            // 태그 및 컴포넌트 체크
            bool hasTag = hit.collider.CompareTag("Holdable");
            // The NetworkObject may sit on the hit collider or on its direct parent, for example
            // when the collider belongs to a child mesh.
            bool hasNetworkObject = hit.collider.TryGetComponent(out NetworkObject obj);
            bool isNotHolding = heldObj == null;

            // NetworkObject를 못 찾았다면 부모 체크
            if (!hasNetworkObject && hit.collider.transform.parent != null)
            {
                hasNetworkObject = hit.collider.transform.parent.TryGetComponent(out obj);
            }

            if (hasTag && hasNetworkObject && isNotHolding)
            {
                heldObj = obj;
                // This player's own NetworkObject is passed so the server can find its
                // PlayerInteraction and anchor.
                if (GameMode.IsMultiplayer) RequestAttachJointServerRpc(obj, NetworkObject);
                else AttachJointLocal(obj);
            }
            else
            {
                if (!hasTag) Debug.Log($"[Pickup] Failed: {hit.collider.name} does not have 'Holdable' tag.");
                if (!hasNetworkObject) Debug.Log($"[Pickup] Failed: {hit.collider.name} does not have a NetworkObject component.");
                if (!isNotHolding) Debug.Log($"[Pickup] Failed: Already holding an object ({heldObj.name}).");
            }
        }
        else
        {
            Debug.Log("[Pickup] Raycast did not hit anything.");
        }
    }

    /// <summary>
    /// 현재 물건을 들고 있는지 확인합니다.
    /// </summary>
    /// <returns>물건을 들고 있으면 true, 아니면 false</returns>
    public bool IsHolding()
    {
        return heldObj != null;
    }

    void TryDrop()
    {
        if (heldObj == null) return;
        if (GameMode.IsMultiplayer) RequestDetachJointServerRpc(heldObj);
        else DetachJointLocal(heldObj);
        heldObj = null;
        // Zeroing the rotation means the next pickup starts with no angular offset.
        currentRotationEuler = Vector3.zero;
        // heldObj is already null here, so this blanks the distance text.
        UpdateDistanceUI();
    }

    void UpdateHoldAnchor()
    {
        if (heldObj == null || holdAnchorRb == null) return;

        // eulerAngles.x is in 0..360; values above 180 are mapped to negatives, clamped to ±60 and
        // turned into a vertical offset between -0.3 and 0.5. Example: 350 becomes -10, (−10 + 60)
        // / 120 ≈ 0.417, giving an offset of about 0.033.
        float pitch = playerCamera.transform.eulerAngles.x;
        if (pitch > 180f) pitch -= 360f;
        pitch = Mathf.Clamp(pitch, -60f, 60f);
        float forwardOffset = Mathf.Lerp(-0.3f, 0.5f, (pitch + 60f) / 120f);

        Vector3 forward = playerCamera.transform.forward;
        Vector3 targetPos = playerCamera.transform.position + forward * holdDistance + Vector3.up * forwardOffset;

        // Moves the anchor 30 × deltaTime of the remaining gap per step; with a 0.02 s fixed step
        // that is 60 percent of the gap.
        Vector3 smoothPos = Vector3.Lerp(holdAnchorObject.transform.position, targetPos, Time.deltaTime * 30);
        holdAnchorRb.MovePosition(smoothPos);

        // Sends only when the target moves more than 0.01 units since the last send, which limits
        // RPC traffic while the camera is still.
        if (Vector3.Distance(targetPos, lastSentAnchorPos) > positionThreshold)
        {
            if (GameMode.IsMultiplayer) RequestUpdateAnchorServerRpc(heldObj, targetPos);
            else UpdateAnchorLocal(heldObj, targetPos);
            lastSentAnchorPos = targetPos;
            nextLiftUpdateTime = Time.time + liftUpdateInterval;
        }
    }

    void UpdateScrollDistance()
    {
        // While either Control key is held, scrolling leaves the distance unchanged.
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) return;

        float scroll = Input.GetAxis("Mouse ScrollWheel");
        if (Mathf.Abs(scroll) > 0.01f && heldObj != null)
        {
            // Example: at 3 m a scroll of +0.1 gives 3.2 m, and a scroll of -0.5 would give 2 m,
            // which is clamped back to 3 m.
            holdDistance = Mathf.Clamp(holdDistance + scroll * scrollSensitivity, minDistance, maxDistance);
            UpdateDistanceUI();
        }
    }
    
    void UpdateDistanceUI()
    {
        // Distance is shown only while holding; otherwise the text is cleared.
        if (distanceText != null && heldObj != null)
        {
            distanceText.text = $"Hold Distance: {holdDistance:F2} m";
        }
        else if (distanceText != null)
        {
            distanceText.text = "";
        }
    }
    
    void AttachJointLocal(NetworkObject obj)
    {
        // Falls back to a Rigidbody on a parent when the object itself has none.
        Rigidbody rb = obj.GetComponent<Rigidbody>() ?? obj.GetComponentInParent<Rigidbody>();
        Rigidbody playerRb = GetComponent<Rigidbody>();

        if (!rb || !playerRb)
        {
            Debug.LogError($"[LocalAttach] Rigidbody missing. Obj: {rb != null}, Player: {playerRb != null}");
            return;
        }

        HitNotifier notifier = obj.GetComponent<HitNotifier>();
        // In single-player the holder is recorded on the notifier's local field rather than
        // through a network reference.
        if (notifier != null) notifier.localHolderFallback = this.gameObject;

        // Held state: no gravity, heavy damping to stop swinging, and the Weapon layer; drop
        // restores gravity and zero damping.
        rb.useGravity = false;
        rb.linearDamping = 10f;
        rb.interpolation = RigidbodyInterpolation.Extrapolate;
        rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
        obj.gameObject.layer = LayerMask.NameToLayer("Weapon");

        Vector3 forward = playerCamera.transform.forward;
        Vector3 anchorTargetPos = playerCamera.transform.position + forward * holdDistance;
        // The anchor is placed at the hold point first, so the connected anchor computed below is
        // its own origin, the zero vector in its local space.
        holdAnchorObject.transform.position = anchorTargetPos;

        ConfigurableJoint joint = obj.gameObject.AddComponent<ConfigurableJoint>();
        joint.connectedBody = holdAnchorRb;
        joint.autoConfigureConnectedAnchor = false;
        joint.anchor = Vector3.zero;
        joint.connectedAnchor = holdAnchorRb.transform.InverseTransformPoint(holdAnchorObject.transform.position);

        // Linear motion is locked, pinning the object's pivot to the anchor origin, while rotation
        // stays free for the spring drive to turn.
        joint.xMotion = joint.yMotion = joint.zMotion = ConfigurableJointMotion.Locked;
        joint.angularXMotion = joint.angularYMotion = joint.angularZMotion = ConfigurableJointMotion.Free;

        JointDrive rotationDrive = new JointDrive
        {
            positionSpring = 200f,
            positionDamper = 10f,
            maximumForce = 100f
        };
        joint.angularXDrive = joint.angularYZDrive = rotationDrive;
        joint.rotationDriveMode = RotationDriveMode.Slerp;
    }

    void DetachJointLocal(NetworkObject obj)
    {
        ConfigurableJoint joint = obj.GetComponent<ConfigurableJoint>();
        // Destroy takes effect at the end of the frame, so the joint still exists for the rest of
        // this frame.
        if (joint) Destroy(joint);

        // Always goes back to Default, whatever layer the object had before pickup.
        obj.gameObject.layer = LayerMask.NameToLayer("Default");

        if (obj.TryGetComponent(out Rigidbody rb))
        {
            rb.useGravity = true;
            rb.linearDamping = 0f;
            rb.interpolation = RigidbodyInterpolation.None;
            rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
        }
    }

    void UpdateAnchorLocal(NetworkObject obj, Vector3 targetAnchorWorld)
    {
        ConfigurableJoint joint = obj.GetComponent<ConfigurableJoint>();
        Rigidbody anchorRb = joint?.connectedBody;
        if (!joint || !anchorRb) return;

        Vector3 current = joint.connectedAnchor;
        // The target is converted into the anchor body's local space, and connectedAnchor moves 70
        // percent toward it on each call. Example: current (0, 0, 0) and target (0, 0, 1) give (0,
        // 0, 0.7).
        Vector3 target = anchorRb.transform.InverseTransformPoint(targetAnchorWorld);
        joint.connectedAnchor = Vector3.Lerp(current, target, 0.7f);
    }

    /// <summary>
    /// No ownership check applies, so a non-owner client can call this as well; the server repeats
    /// the local anchor update.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    void RequestUpdateAnchorServerRpc(NetworkObjectReference objRef, Vector3 targetAnchorWorld)
    {
        // Ignored when no network session is running.
        if (!NetworkManager.IsListening) return;
        if (!objRef.TryGet(out NetworkObject obj)) return;

        ConfigurableJoint joint = obj.GetComponent<ConfigurableJoint>();
        Rigidbody anchorRb = joint?.connectedBody;
        if (!joint || !anchorRb) return;

        Vector3 current = joint.connectedAnchor;
        Vector3 target = anchorRb.transform.InverseTransformPoint(targetAnchorWorld);
        joint.connectedAnchor = Vector3.Lerp(current, target, 0.7f);
    }

    void HandleRotationInput()
    {
        // Keys held between steps are ignored until the interval passes.
        if (Time.time < nextRotateTime) return;
        
        Vector3 delta = Vector3.zero;
        // Z/C turn around y, R/T around x and E/Q around z; opposite keys pressed together cancel
        // out.
        if (Input.GetKey(KeyCode.Z)) delta.y -= snapAngle;
        if (Input.GetKey(KeyCode.C)) delta.y += snapAngle;
        if (Input.GetKey(KeyCode.R)) delta.x -= snapAngle;
        if (Input.GetKey(KeyCode.T)) delta.x += snapAngle;
        if (Input.GetKey(KeyCode.E)) delta.z -= snapAngle;
        if (Input.GetKey(KeyCode.Q)) delta.z += snapAngle;

        if (delta == Vector3.zero) return;

        // The sum is sent instead of the step, so a repeated call sets the same target rather than
        // turning further.
        currentRotationEuler += delta;

        if (GameMode.IsMultiplayer) RequestRotateHeldObjectServerRpc(heldObj, currentRotationEuler);
        else RotateHeldObjectLocal(heldObj, currentRotationEuler);

        nextRotateTime = Time.time + rotateInterval;
    }

    void RotateHeldObjectLocal(NetworkObject obj, Vector3 targetEulerAngles)
    {
        ConfigurableJoint joint = obj.GetComponent<ConfigurableJoint>();
        if (!joint || !joint.connectedBody) return;

        Quaternion offsetRotation = Quaternion.Euler(targetEulerAngles);
        // The drive target is set to the inverse of the accumulated offset; for example, +5
        // degrees around y becomes a -5 degree target.
        joint.targetRotation = Quaternion.Inverse(offsetRotation);
    }
    
    [ServerRpc(RequireOwnership = false)]
    void RequestAttachJointServerRpc(NetworkObjectReference objRef, NetworkObjectReference playerRef)
    {
        if (!NetworkManager.IsListening) return;

        if (!objRef.TryGet(out NetworkObject obj) || !playerRef.TryGet(out NetworkObject player))
        {
            Debug.LogError("[Server] Failed to get NetworkObject from reference in RequestAttachJointServerRpc.");
            return;
        }

        // --- 1. 서버에서 Notifier와 레이어 정보 업데이트 (이것이 '권위' 역할) ---
        HitNotifier notifier = obj.GetComponent<HitNotifier>();
        // The holder and the Weapon layer are set before the Rigidbody and joint checks, so they
        // stay set even when this method returns early.
        if (notifier != null) notifier.holder = playerRef;
        
        obj.gameObject.layer = LayerMask.NameToLayer("Weapon");

        Rigidbody rb = obj.GetComponent<Rigidbody>() ?? obj.GetComponentInParent<Rigidbody>();
        Rigidbody playerRb = player.GetComponent<Rigidbody>();

        if (!rb || !playerRb) {
            Debug.LogError($"[Server] Rigidbody missing. Object: {rb != null}, Player: {playerRb != null}");
            return;
        }

        // 중복 방지: 이미 Joint가 있는지 확인
        if (obj.GetComponent<ConfigurableJoint>()) {
            Debug.LogWarning($"[Server] Object {obj.name} already has a ConfigurableJoint. Aborting attach.");
            return;
        }

        rb.useGravity = false;
        rb.linearDamping = 10f;
        rb.interpolation = RigidbodyInterpolation.Extrapolate;
        rb.collisionDetectionMode = CollisionDetectionMode.Discrete;

        ConfigurableJoint joint = obj.gameObject.AddComponent<ConfigurableJoint>();
        PlayerInteraction playerInteraction = player.GetComponent<PlayerInteraction>();
        
        // PlayerInteraction 및 holdAnchor 확인
        if (playerInteraction == null)
        {
            Debug.LogError($"[Server] PlayerInteraction missing on player.");
            return;
        }
        // Creates the anchor on the server's copy of the player if it does not have one yet.
        playerInteraction.EnsureHoldAnchorInitialized();
        var anchorRb = playerInteraction.holdAnchorRb;
        var anchorTransform = playerInteraction.holdAnchorObject != null ? playerInteraction.holdAnchorObject.transform : null;

        if (anchorRb == null || anchorTransform == null)
        {
            Debug.LogError($"[Server] Hold anchor is null or destroyed.");
            return;
        }

        // --- 고정된 위치 계산 ---
        Vector3 anchorTargetPos = playerInteraction.playerCamera.transform.position +
                                  playerInteraction.playerCamera.transform.forward *
                                  playerInteraction.holdDistance;
        anchorTransform.position = anchorTargetPos;

        joint.connectedBody = anchorRb;
        joint.autoConfigureConnectedAnchor = false;
        joint.anchor = Vector3.zero;
        joint.connectedAnchor = anchorTransform.InverseTransformPoint(anchorTargetPos);

        joint.xMotion = joint.yMotion = joint.zMotion = ConfigurableJointMotion.Locked;
        joint.angularXMotion = joint.angularYMotion = joint.angularZMotion = ConfigurableJointMotion.Free;

        JointDrive rotationDrive = new JointDrive
        {
            positionSpring = 200f,
            positionDamper = 10f,
            maximumForce = 1000f 
        };
        joint.angularXDrive = rotationDrive;
        joint.angularYZDrive = rotationDrive;
        joint.rotationDriveMode = RotationDriveMode.Slerp;
    }
    
    [ServerRpc(RequireOwnership = false)]
    void RequestRotateHeldObjectServerRpc(NetworkObjectReference objRef, Vector3 targetEulerAngles)
    {
        if (!NetworkManager.IsListening) return;
        if (!objRef.TryGet(out NetworkObject obj)) return;

        ConfigurableJoint joint = obj.GetComponent<ConfigurableJoint>();
        if (!joint || !joint.connectedBody) return;

        Quaternion offsetRotation = Quaternion.Euler(targetEulerAngles);
        // Mirrors RotateHeldObjectLocal on the server's copy of the joint.
        joint.targetRotation = Quaternion.Inverse(offsetRotation);
    }

    [ServerRpc(RequireOwnership = false)]
    void RequestDetachJointServerRpc(NetworkObjectReference objRef)
    {
        if (!NetworkManager.IsListening) return;
        if (!objRef.TryGet(out NetworkObject obj)) return;

        obj.gameObject.layer = LayerMask.NameToLayer("Default");
        
        // HitNotifier 초기화
        var notifier = obj.GetComponent<HitNotifier>();
        // Resetting the holder to the default reference marks the object as held by no one.
        if (notifier != null) notifier.holder = default;

        var joint = obj.GetComponent<ConfigurableJoint>();
        if (joint) Destroy(joint);

        // Only gravity and damping are restored here; interpolation and collision mode keep their
        // held values.
        if (obj.TryGetComponent(out Rigidbody rb))
        {
            rb.useGravity = true;
            rb.linearDamping = 0f;
        }
    }
}
