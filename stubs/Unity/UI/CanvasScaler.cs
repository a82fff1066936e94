// Stand-in for Unity's UnityEngine.UI.CanvasScaler and GraphicRaycaster: the canvas scale factor and the switch for canvas raycasts.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }

        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        /// <summary>0 matches the width, 1 the height, in between a blend in log space.</summary>
        public float matchWidthOrHeight { get; set; }

        /// <summary>Canvas units to screen pixels for the current screen size.</summary>
        internal float Factor()
        {
            if (uiScaleMode == ScaleMode.ConstantPixelSize) return 1f;
            float w = Screen.width / referenceResolution.x, h = Screen.height / referenceResolution.y;
            // Blending the logarithms keeps a given match the same for screens larger or smaller than the reference.
            return Mathf.Pow(2f, Mathf.Lerp(Mathf.Log(w, 2f), Mathf.Log(h, 2f), matchWidthOrHeight));
        }
    }

    /// <summary>While enabled, the graphics of its canvas take EventSystem raycasts.</summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
    }
}
