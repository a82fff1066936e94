using UnityEngine;

namespace GarvoRia
{
    /// <summary>Kamera świata gry: ta z CameraRig, inaczej Camera.main.</summary>
    public static class KameraSwiata
    {
        public static Camera Glowna()
        {
            CameraRig rig = Object.FindFirstObjectByType<CameraRig>();
            Camera cam = rig != null ? rig.GetComponent<Camera>() : null;
            return cam != null ? cam : Camera.main;
        }
    }
}
