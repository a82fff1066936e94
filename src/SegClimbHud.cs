using UnityEngine;

namespace GarvoRia
{
    /// <summary>HUD podjazdu; Showing mówi, czy jest widoczny (panel wyścigu odcinka schodzi wtedy niżej).</summary>
    public class SegClimbHud : MonoBehaviour
    {
        static int widoczne;

        public static bool Showing { get { return widoczne > 0; } }

        void OnEnable() { widoczne++; }
        void OnDisable() { widoczne--; }
    }
}
