// Stand-in for the engine's UI packages (UnityEngine.UI, TextMeshPro) and the render pipeline's
// camera settings: components that hold their values; a button calls its listeners when clicked.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }
}

namespace UnityEngine.UI
{
    public class Button : Behaviour { public readonly Events.UnityEvent onClick = new Events.UnityEvent(); }
    public class Slider : Behaviour { public float value; }
    public class ScrollRect : Behaviour { public float verticalNormalizedPosition = 1f; }
    public class Image : Behaviour { public Color color = Color.white; }

    public class Canvas : Behaviour
    {
        /// <summary>
        /// Does nothing here, unlike Unity, which rebuilds the layout of every canvas.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Behaviour { public string text = ""; }
    public class TextMeshProUGUI : TMP_Text { }
    public class TMP_InputField : UnityEngine.Behaviour { public string text = ""; }
}

namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingMode { None, FastApproximateAntialiasing, SubpixelMorphologicalAntiAliasing }
    public class UniversalAdditionalCameraData : MonoBehaviour { public AntialiasingMode antialiasing; }
}
