/*
 * Each physics step copies every WheelCollider's world pose onto the visual transform at the same
 * index, so wheelVisuals needs at least as many entries as wheelColliders.
 */
using UnityEngine;

public class CartController : MonoBehaviour
{
    public WheelCollider[] wheelColliders;
    public Transform[] wheelVisuals;

    void FixedUpdate()
    {
        UpdateWheelVisuals();
    }

    void UpdateWheelVisuals()
    {
        for (int i = 0; i < wheelColliders.Length; i++)
        {
            WheelCollider col = wheelColliders[i];
            Transform visual = wheelVisuals[i];

            col.GetWorldPose(out Vector3 pos, out Quaternion quat);
            visual.position = pos;
            visual.rotation = quat;
        }
    }
}
