using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Kontrolowany smoke uruchamiany argumentami, np.:
    /// -debugSkan -debugProfil trasy -debugScen krecenie -debugYaw -235
    /// </summary>
    public partial class SmokeRunner : MonoBehaviour
    {
        /// <summary>
        /// One camera shot for the smoke run: a name plus its km, yaw, pitch, h and fov values.
        /// </summary>
        private struct SvShot
        {
            public string name;
            public float km;
            public float yaw;
            public float pitch;
            public float h;
            public float fov;
        }
    }
}
