using UnityEngine;

namespace GarvoRia
{
    /// <summary>HUD zawodów. Zegar liczy od strzału startera.</summary>
    public class EventRaceHud : MonoBehaviour
    {
        /// <summary>Milliseconds since the starting gun; below 0 when no race is on.</summary>
        public static long CzasOdStrzaluMs = -1;
    }
}
