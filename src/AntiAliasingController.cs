/*
 * Applies an anti-aliasing level to a URP camera at start and on request. The level is read from
 * the PlayerPrefs key "AntiAliasingLevel", defaulting to 1; 0 gives SMAA, 1 gives FXAA, 2 turns it
 * off, and any other value falls back to FXAA.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class AntiAliasingController : MonoBehaviour
{
    public Camera targetCamera;
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    private void Start()
    {
        int savedSetting = PlayerPrefs.GetInt("AntiAliasingLevel", 1);
        SetAntiAliasing(savedSetting);
    }
    /// <summary>
    /// Does not write PlayerPrefs, so the saved level only changes if a caller stores it.
    /// </summary>
    public void SetAntiAliasing(int setting)
    {
        var cameraData = targetCamera.GetComponent<UniversalAdditionalCameraData>();
        // A camera without URP additional camera data is left unchanged.
        if (cameraData == null) return;

        switch (setting)
        {
            case 2:
                cameraData.antialiasing = AntialiasingMode.None;
                break;
            case 1:
                cameraData.antialiasing = AntialiasingMode.FastApproximateAntialiasing;
                break;
            case 0:
                cameraData.antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing;
                break;
            default:
                cameraData.antialiasing = AntialiasingMode.FastApproximateAntialiasing;
                break;
        }
    }
}
