// Stand-in for Unity's UnityEngine.UI.CanvasScaler and GraphicRaycaster: the canvas scale factor and the switch for canvas raycasts.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }

        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;
        /// <summary>The factor in ConstantPixelSize mode.</summary>
        public float scaleFactor { get; set; } = 1f;
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public ScreenMatchMode screenMatchMode { get; set; } = ScreenMatchMode.MatchWidthOrHeight;
        /// <summary>0 matches the width, 1 the height, in between a blend in log space.</summary>
        public float matchWidthOrHeight { get; set; }

        /// <summary>Canvas units to screen pixels for the current screen size.</summary>
        internal float Factor()
        {
            if (uiScaleMode == ScaleMode.ConstantPixelSize) return scaleFactor;
            float w = Screen.width / referenceResolution.x, h = Screen.height / referenceResolution.y;
            switch (screenMatchMode)
            {
                case ScreenMatchMode.Expand: return Mathf.Min(w, h);
                case ScreenMatchMode.Shrink: return Mathf.Max(w, h);
                default:
                    // Blending the logarithms keeps a given match the same for screens larger or smaller than the reference.
                    float log = Mathf.Lerp(Mathf.Log(w, 2f), Mathf.Log(h, 2f), matchWidthOrHeight);
                    return Mathf.Pow(2f, log);
            }
        }
    }

    /// <summary>While enabled, the graphics of its canvas take EventSystem raycasts.</summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
    }
}
