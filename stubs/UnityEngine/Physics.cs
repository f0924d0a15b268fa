// Stand-in for the engine's physics, rendering and audio components. No simulation: bodies keep
// their settings and move their transform, raycasts test the colliders' boxes, collisions reach
// the scripts only when the host program reports one, and renderers, meshes and sounds hold values.
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
    public enum ConfigurableJointMotion { Locked, Limited, Free }
    public enum RotationDriveMode { XYAndZ, Slerp }

    public class Rigidbody : Component
    {
        public bool useGravity = true, isKinematic;
        public float mass = 1f, linearDamping;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void MovePosition(Vector3 p) => position = p;
        /// <summary>
        /// Empty body: the body gets no force and its transform does not move, whereas Unity pushes
        /// it away from the explosion position.
        /// </summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius) { }
    }

    public class Collider : Component
    {
        public virtual Bounds bounds => new Bounds(transform.position, transform.lossyScale);
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.Scale(transform.lossyScale, size));
    }

    public class WheelCollider : Collider
    {
        /// <summary>
        /// Gives the collider's own transform, while Unity's pose also reflects suspension travel
        /// and wheel spin.
        /// </summary>
        public void GetWorldPose(out Vector3 pos, out Quaternion quat) { pos = transform.position; quat = transform.rotation; }
    }

    public struct JointDrive { public float positionSpring, positionDamper, maximumForce; }

    public class ConfigurableJoint : Component
    {
        public Rigidbody connectedBody;
        public bool autoConfigureConnectedAnchor = true;
        public Vector3 anchor, connectedAnchor;
        public ConfigurableJointMotion xMotion, yMotion, zMotion, angularXMotion, angularYMotion, angularZMotion;
        public JointDrive angularXDrive, angularYZDrive;
        public RotationDriveMode rotationDriveMode;
        public Quaternion targetRotation = Quaternion.identity;
    }

    public class Collision
    {
        public Collider collider;
        public Vector3 relativeVelocity;
        public Rigidbody rigidbody => collider.attachedRigidbody;
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }

    public static class Physics
    {
        /// <summary>The nearest collider box on the ray, skipping one that holds the ray's origin.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            foreach (var c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
            {
                if ((layerMask & 1 << c.gameObject.layer) == 0 || c.bounds.Contains(ray.origin)) continue;
                if (c.bounds.IntersectRay(ray, out float d) && d <= maxDistance && (hitInfo.collider == null || d < hitInfo.distance))
                    hitInfo = new RaycastHit { collider = c, distance = d };
            }
            return hitInfo.collider != null;
        }

        /// <summary>The host program's report of a collision: each side's scripts get OnCollisionEnter.</summary>
        public static void ReportCollision(Collider a, Collider b, float relativeSpeed)
        {
            foreach (var (self, other) in new[] { (a, b), (b, a) })
                foreach (var script in self.gameObject.GetComponents<MonoBehaviour>())
                    Engine.Send(script, "OnCollisionEnter", new Collision { collider = other, relativeVelocity = Vector3.up * relativeSpeed });
        }
    }

    public class Camera : Behaviour { }

    public class Material : Object
    {
        public Color color = Color.white;
        public Material() { }
        public Material(Material source) { name = source.name; color = source.color; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Rendering.IndexFormat indexFormat;
        public int vertexCount => vertices.Length;

        /// <summary>Adds up the parts' vertices, each moved by its matrix.</summary>
        public void CombineMeshes(CombineInstance[] combine) =>
            vertices = combine.SelectMany(ci => ci.mesh.vertices.Select(ci.transform.MultiplyPoint3x4)).ToArray();

        internal static Mesh Cube() => new Mesh
        {
            name = "Cube",
            vertices = Enumerable.Range(0, 24).Select(i => new Vector3((i & 1) - 0.5f, (i >> 1 & 1) - 0.5f, (i >> 2 & 1) - 0.5f)).ToArray()
        };
    }

    public struct CombineInstance { public Mesh mesh; public Matrix4x4 transform; }

    public class MeshFilter : Component { public Mesh sharedMesh; }

    public class Renderer : Component
    {
        public Material material;
        /// <summary>
        /// material and sharedMaterial are the same object here, so a change through material
        /// reaches every renderer holding it, unlike Unity, where reading material gives this
        /// renderer its own copy.
        /// </summary>
        public Material sharedMaterial => material;
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }

    public class MeshRenderer : Renderer { }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => Debug.Log($"[Audio] {clip.name} at {position}");
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}
