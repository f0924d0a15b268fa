/*
 * Scores a physics object that gets knocked down by a held object, then breaks it into debris. The
 * server handles collisions in multiplayer, and the local game handles them in single player. The
 * first contact from an object that has a holder starts a per-frame coroutine that adds up
 * distance moved and degrees turned. That contact also records who gets the credit. The next
 * ground contact stops the tracking, adds the impact speed, shows a floating score, passes the
 * parts to the holder's PlayerScore and calls Explode to replace this object with debris.
 */
using UnityEngine;
using System.Collections;
using Unity.Netcode;

public partial class HitNotifier : NetworkBehaviour
{
    // The player who last hit or was holding this object
    public NetworkObjectReference holder; // Multiplayer: stores last hitter's NetworkObject
    public GameObject localHolderFallback; // Singleplayer: stores last hitter's GameObject
    public GameObject floatingScorePrefab; // Prefab for floating score display
    private float cubeSize = 0.4f;
    private float explosionForce = 3f;
    private float explosionRadius = 3f;
    private float cubeLifetime = 3f;
    private bool matchColor = true;
    [SerializeField] private GameObject debrisContainerPrefab;

    private Coroutine trackingCoroutine;
    private Rigidbody rb;
    private bool isTracking = false;
    private float accumulatedDistance = 0f;
    private float accumulatedRotation = 0f;
    private Vector3 lastPosition;
    private Quaternion lastRotation;

    /// <summary>
    /// This is set by the first hit from a held object, and a ground hit only scores after it.
    /// </summary>
    private bool hasHitByHeldObject = false;

    /// <summary>
    /// Once this is set, every later collision is ignored, so the object scores and explodes only
    /// once.
    /// </summary>
    bool hasScored = false;

    private void Start()
    {
        GetComponent<NetworkObject>();
    }

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Only the server should handle scoring logic in multiplayer
        if (GameMode.IsMultiplayer && !IsServer)
        {
            return; // Clients should not handle scoring or destruction
        }

        if (hasScored)
        {
            return;
        }

        // Check if the other object is a held object with HitNotifier
        Rigidbody otherRb = collision.rigidbody;
        if (otherRb != null)
        {
            HitNotifier otherHit = otherRb.GetComponent<HitNotifier>();
            if (otherHit != null)
            {
                bool otherHasHolder = false;
                GameObject otherHolderObject = null;

                if (GameMode.IsMultiplayer)
                {
                    // The id check skips unset references before TryGet tries to resolve them to a
                    // spawned object.
                    if (otherHit.holder.NetworkObjectId != 0 && otherHit.holder.TryGet(out NetworkObject netObj))
                    {
                        otherHasHolder = true;
                        otherHolderObject = netObj.gameObject;
                    }
                }
                else
                {
                    if (otherHit.localHolderFallback != null)
                    {
                        otherHasHolder = true;
                        otherHolderObject = otherHit.localHolderFallback;
                    }
                }

                if (otherHasHolder)
                {
                    PlaySound(SFXType.Hit, rb.position, collision.relativeVelocity.magnitude);
                    // First hit by a held object
                    if (!hasHitByHeldObject)
                    {
                        hasHitByHeldObject = true;
                        // Tracking begins here and not at the throw, so only movement after the
                        // hit counts toward the score.
                        StartTracking();

                        // Adopt the holder
                        if (GameMode.IsMultiplayer && holder.NetworkObjectId == 0)
                        {
                            holder = otherHit.holder;
                        }
                        else if (!GameMode.IsMultiplayer && localHolderFallback == null)
                        {
                            localHolderFallback = otherHolderObject;
                        }
                    }
                }
            }
        }

        // Ground hit — only finalize if hit by a thrown object
        if (collision.collider.CompareTag("Ground") && hasHitByHeldObject)
        {
            hasScored = true;
            StopTrackingAndAward(collision.relativeVelocity.magnitude);
            Explode();
        }
    }

    private void StartTracking()
    {
        // The guard stops a second coroutine from starting and adding every frame twice.
        if (isTracking) return;

        isTracking = true;
        lastPosition = rb.position;
        lastRotation = rb.rotation;
        trackingCoroutine = StartCoroutine(TrackWhileMoving());
    }

    /// <summary>
    /// Each frame adds the straight-line step and the angle turned in degrees since the previous
    /// frame. This keeps going until isTracking is cleared, whether the object is moving or not.
    /// </summary>
    private IEnumerator TrackWhileMoving()
    {
        while (isTracking)
        {
            accumulatedDistance += Vector3.Distance(rb.position, lastPosition);
            accumulatedRotation += Quaternion.Angle(rb.rotation, lastRotation);

            lastPosition = rb.position;
            lastRotation = rb.rotation;

            yield return null;
        }
    }

    /// <summary>
    /// The holder receives the three parts separately, while the popup shows their sum. For
    /// example, 10 units travelled gives 2, 360 degrees gives 3.6 and an impact speed of 8 gives 4,
    /// for a total of 9.6.
    /// </summary>
    private void StopTrackingAndAward(float impact)
    {
        if (!isTracking) return;
        isTracking = false;
        if (trackingCoroutine != null) StopCoroutine(trackingCoroutine);

        float distanceScore = accumulatedDistance * 0.2f;
        float rotationScore = accumulatedRotation * 0.01f;
        float hitWeight = 0.5f;
        float hitScore = impact * hitWeight;
        float totalScore = distanceScore + rotationScore + hitScore;

        // Show floating score
        if (floatingScorePrefab != null)
        {
            // In multiplayer the popup is sent as an RPC so every client shows it. The object's id
            // is passed so each client can find it and follow it.
            if (GameMode.IsMultiplayer)
            {
                ShowFloatingScoreClientRpc(transform.position, totalScore, NetworkObjectId);
            }
            else
            {
                ShowFloatingScoreLocal(transform.position, totalScore);
            }
        }

        // Get holder object
        GameObject holderObject = null;
        if (GameMode.IsMultiplayer && holder.TryGet(out NetworkObject netObj))
        {
            holderObject = netObj.gameObject;
        }
        else if (!GameMode.IsMultiplayer && localHolderFallback != null)
        {
            holderObject = localHolderFallback;
        }

        if (holderObject != null)
        {
            PlayerScore scoreScript = holderObject.GetComponent<PlayerScore>();
            if (scoreScript != null)
            {
                scoreScript.AddScore(hitScore, distanceScore, rotationScore);
            }
        }
    }

    [ClientRpc]
    private void ShowFloatingScoreClientRpc(Vector3 position, float score, ulong objectToFollow)
    {
        // The lookup happens on each client. If the object is not spawned there, no popup is made.
        if (!NetworkManager.Singleton.SpawnManager.SpawnedObjects.TryGetValue(objectToFollow, out NetworkObject networkObject))
            return;

        Transform followTransform = networkObject.transform;

        GameObject floatingScoreObj = Instantiate(floatingScorePrefab, position, Quaternion.identity);
        FloatingScore floatingScore = floatingScoreObj.GetComponent<FloatingScore>();
        floatingScore.followTarget = followTransform;
        floatingScore.SetScore(score);
        floatingScore.HideAfterDelay();
    }

    private void ShowFloatingScoreLocal(Vector3 position, float score)
    {
        GameObject floatingScoreObj = Instantiate(floatingScorePrefab, position, Quaternion.identity);
        FloatingScore floatingScore = floatingScoreObj.GetComponent<FloatingScore>();
        // In single player there is no follow target, so the popup is placed at the hit position.
        floatingScore.Initialize(score, position, null);
        floatingScore.SetScore(score);
        floatingScore.HideAfterDelay();
    }

    public void Explode()
    {
        // Without the prefab, nothing is destroyed. The object stays in the scene.
        if (debrisContainerPrefab == null)
        {
            Debug.LogError("DebrisContainerPrefab is not assigned for " + gameObject.name + ".");
            return;
        }

        Renderer baseRenderer = GetComponent<Renderer>();
        if (baseRenderer == null)
            return;

        // The renderer's world bounds set the region the debris fills.
        Bounds bounds = baseRenderer.bounds;
        Vector3 origin = bounds.center;
        Vector3 size = bounds.size;

        PlaySound(SFXType.Destruction, origin);

        // On the server the debris container is a network object, so it exists on every client.
        // Debris is built on each client by the RPC. On a multiplayer client that is not the
        // server, neither branch runs, and only the sound plays.
        if(IsServer)
        {
            GameObject container = Instantiate(debrisContainerPrefab, transform.position, transform.rotation);
            NetworkObject netContainer = container.GetComponent<NetworkObject>();
            if (netContainer != null) netContainer.Spawn();
            ulong containerNetId = netContainer.NetworkObjectId;

            // Only the colour is sent. Each client builds its own material from a resource and
            // tints it.
            Color baseColor = baseRenderer.material.color;
            // The RPC is sent before the despawn, so it goes out while this object is still
            // spawned.
            InitDebrisClientRpc(origin, transform.rotation, size, cubeSize, explosionForce, explosionRadius, cubeLifetime, containerNetId, baseColor);

            NetworkObject netObj = GetComponent<NetworkObject>();
            if (netObj != null)
            {
                // Despawning with destroy set to true removes the object on the server.
                // OnNetworkDespawn then destroys it on clients.
                netObj.Despawn(true);
            }
            else
            {
                Destroy(gameObject);
            }
        }
        else if (!GameMode.IsMultiplayer)
        {
            GameObject container = Instantiate(debrisContainerPrefab, transform.position, transform.rotation);
            DebrisCombiner combiner = container.GetComponent<DebrisCombiner>();
            if (combiner != null)
                combiner.InitDebris(origin, transform.rotation, size, baseRenderer.material, cubeSize, explosionForce, explosionRadius, cubeLifetime, matchColor);
            
            Destroy(gameObject);
        }
    }

    public override void OnNetworkDespawn()
    {
        Destroy(gameObject);
    }

    [ClientRpc]
    private void InitDebrisClientRpc(Vector3 origin, Quaternion rotation, Vector3 size, float cubeSize, float explosionForce, float explosionRadius, float lifetime, ulong containerNetId, Color baseColor)
    {
        if (!NetworkManager.Singleton.SpawnManager.SpawnedObjects.TryGetValue(containerNetId, out NetworkObject netObj))
        {
            Debug.LogWarning("Could not find debris container by ID");
            return;
        }

        var combiner = netObj.GetComponent<DebrisCombiner>();

        if (combiner != null)
        {
            Material debrisMat = Resources.Load<Material>("Materials/Debris");
            if (debrisMat == null)
            {
                Debug.LogWarning("Failed to load 'Materials/Debris' from Resources.");
            }
            Material tempMat = new Material(debrisMat);
            tempMat.color = baseColor;
            combiner.InitDebris(origin, rotation, size, tempMat, cubeSize, explosionForce, explosionRadius, lifetime, true);
        }
    }

    /// <summary>
    /// On the server the sound goes to clients through an RPC. Otherwise it plays through the local
    /// SFXManager.
    /// </summary>
    private void PlaySound(SFXType type, Vector3 pos, float magnitude = 0f)
    {
        if (IsServer)
        {
            PlaySoundClientRpc(type, pos, magnitude);
        }
        else
        {
            SFXManager.Instance.PlaySFX(type, pos, magnitude);
        }
    }
}
