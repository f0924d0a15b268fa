/*
 * Breaks a box-shaped volume into small physics cubes thrown outward by an explosion, then after a
 * delay merges the child meshes into one static mesh object and destroys the cubes. InitDebris
 * fills the grid as children of this object; CombineMeshes, scheduled by Invoke from both Start
 * and InitDebris, bakes the children's current poses into a single mesh placed at this object's
 * position and rotation. The merged object gets no collider or Rigidbody, so the debris stops
 * moving and colliding once combined.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebrisCombiner : MonoBehaviour
{
    public float combineDelay = 5f;
    /// <summary>
    /// Loaded in Start; used for cubes when matchColor is off or no base material is given, and as
    /// the merged mesh's fallback.
    /// </summary>
    private Material debrisMaterial; // default/fallback

    private void Start()
    {   
        debrisMaterial = Resources.Load<Material>("Materials/Debris");
        if (debrisMaterial == null)
        {
            Debug.LogWarning("DebrisCombiner: Could not find material at Resources/Materials/Debris");
        }

        // Start and InitDebris each schedule a merge, so with both it runs twice; the later one
        // finds no children and makes nothing.
        Invoke(nameof(CombineMeshes), combineDelay);
    }

    public void InitDebris(
        Vector3 start,
        Quaternion rotation,
        Vector3 size,
        Material baseMat,
        float cubeSize,
        float explosionForce,
        float explosionRadius,
        float cubeLifetime,
        bool matchColor)
    {
        // For example, size 1×1×1 with cubeSize 0.25 gives 4×4×4 = 64 cubes.
        int cubesX = Mathf.CeilToInt(size.x / cubeSize);
        int cubesY = Mathf.CeilToInt(size.y / cubeSize);
        int cubesZ = Mathf.CeilToInt(size.z / cubeSize);

        // Centres the grid on start: with size 1 and cubeSize 0.25, offset is -0.5 + 0.125 =
        // -0.375, so cube centres fall at -0.375, -0.125, 0.125 and 0.375 on each axis.
        Vector3 offset = -size * 0.5f + Vector3.one * (cubeSize / 2);

        for (int i = 0; i < cubesX; i++)
        {
            for (int j = 0; j < cubesY; j++)
            {
                for (int k = 0; k < cubesZ; k++)
                {
                    Vector3 localPos = offset + new Vector3(i * cubeSize, j * cubeSize, k * cubeSize);
                    // The local offset is turned by the volume's rotation before being added, so
                    // the grid follows the original object's orientation.
                    Vector3 worldPos = start + rotation * localPos;

                    GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    cube.transform.position = worldPos;
                    cube.transform.rotation = rotation;
                    cube.transform.localScale = Vector3.one * cubeSize;
                    cube.transform.SetParent(transform);
                    cube.layer = LayerMask.NameToLayer("Debris");

                    Rigidbody rb = cube.AddComponent<Rigidbody>();
                    rb.mass = 0.1f;
                    // Each cube is pushed away from the volume's centre, with less force the
                    // farther it is from that point and none outside explosionRadius.
                    rb.AddExplosionForce(explosionForce, start, explosionRadius);

                    Renderer rend = cube.GetComponent<Renderer>();
                    if (rend != null)
                    {
                        if (matchColor && baseMat != null)
                        {
                            rend.material = baseMat;
                        }
                        else
                        {
                            rend.material = debrisMaterial;
                        }
                    }
                }
            }
        }

        Invoke(nameof(CombineMeshes), combineDelay);
    }


    private void CombineMeshes()
    {
        MeshFilter[] meshFilters = GetComponentsInChildren<MeshFilter>();
        List<CombineInstance> combine = new List<CombineInstance>();

        foreach (MeshFilter mf in meshFilters)
        {
            // GetComponentsInChildren also returns this object's own MeshFilter, which is left out
            // of the merge.
            if (mf.transform == transform) continue;

            // The matrix maps each cube's world pose into this object's local space, matching the
            // merged object placed at this transform's position and rotation.
            CombineInstance ci = new CombineInstance
            {
                mesh = mf.sharedMesh,
                transform = transform.worldToLocalMatrix * mf.transform.localToWorldMatrix
            };
            combine.Add(ci);
        }
        if (combine.Count == 0) return;

        Mesh combinedMesh = new Mesh();
        // UInt32 indices let the merged mesh pass 65535 vertices; a cube primitive has 24, so a
        // 12×12×12 grid gives 41472 but a 16×16×16 grid gives 98304.
        combinedMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        combinedMesh.CombineMeshes(combine.ToArray());

        GameObject combinedDebris = new GameObject("CombinedDebris");
        combinedDebris.transform.position = transform.position;
        combinedDebris.transform.rotation = transform.rotation;

        MeshFilter filter = combinedDebris.AddComponent<MeshFilter>();
        filter.sharedMesh = combinedMesh;

        MeshRenderer renderer = combinedDebris.AddComponent<MeshRenderer>();

        // Use the first child's material if available
        Material foundMaterial = null;
        // A single material covers the whole merged mesh, so cubes with different materials all
        // render with the first one found here.
        foreach (MeshFilter mf in meshFilters)
        {
            if (mf.transform == transform) continue;
            Renderer r = mf.GetComponent<Renderer>();
            if (r != null && r.sharedMaterial != null)
            {
                foundMaterial = r.sharedMaterial;
                break;
            }
        }

        renderer.material = foundMaterial != null ? foundMaterial : debrisMaterial;
        combinedDebris.isStatic = true;

        // Destroy takes effect after the current frame, so this loop still visits every child.
        foreach (Transform child in transform)
            Destroy(child.gameObject);
    }
}
