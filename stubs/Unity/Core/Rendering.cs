// Stand-in for Unity's quality settings, lights, the render pipeline hooks (UnityEngine.Rendering, URP's asset) and the SceneManagement namespace.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Kept as set; the stand-in paces frames by Application.targetFrameRate. The project's quality
    /// levels (its QualitySettings asset) are Low, Medium and High; High is the default.
    /// </summary>
    public static class QualitySettings
    {
        static readonly float[] LevelLodBias = { 0.7f, 1f, 1.5f };
        static readonly float[] LevelShadowDistance = { 40f, 80f, 150f };
        static int level = 2;

        public static string[] names { get; } = { "Low", "Medium", "High" };
        public static int vSyncCount { get; set; } = 1;
        public static float lodBias { get; set; } = 1.5f;
        public static float shadowDistance { get; set; } = 150f;

        public static int GetQualityLevel() { return level; }

        /// <summary>Switches to a level (clamped) and applies that level's settings; PlayerPrefs keep it for the next start.</summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            level = Mathf.Clamp(index, 0, names.Length - 1);
            lodBias = LevelLodBias[level];
            shadowDistance = LevelShadowDistance[level];
            PlayerPrefs.SetInt("UnityGraphicsQuality", level);
        }

        /// <summary>At the player's start: the level the last run kept, if any.</summary>
        internal static void Restore()
        {
            if (PlayerPrefs.HasKey("UnityGraphicsQuality")) SetQualityLevel(PlayerPrefs.GetInt("UnityGraphicsQuality"), true);
        }
    }

    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }

    public sealed class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public LightShadows shadows = LightShadows.None;
    }
}

namespace UnityEngine.Rendering
{
    public abstract class RenderPipelineAsset : Object { }

    /// <summary>The project renders with URP, so its asset is the current pipeline.</summary>
    public static class GraphicsSettings
    {
        public static RenderPipelineAsset currentRenderPipeline { get; } = new Universal.UniversalRenderPipelineAsset();
    }

    public struct ScriptableRenderContext { }

    public static class RenderPipelineManager
    {
        /// <summary>Raised for each enabled camera every frame, after LateUpdate and before end-of-frame coroutines.</summary>
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;

        internal static void Render()
        {
            if (beginCameraRendering == null) return;
            foreach (Camera c in Object.FindObjectsByType<Camera>(FindObjectsSortMode.None))
                if (c.enabled) beginCameraRendering(new ScriptableRenderContext(), c);
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        public float renderScale { get; set; } = 1f;
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>The one scene is built in code at start (StandIn.Player.Run); there are no scene files to load.</summary>
    public static class SceneManager { }
}
