using UnityEngine;

namespace GarvoRia
{
    /// <summary>Tablica wydarzeń; AnyOpen mówi, czy któraś jest otwarta (ENTER nie uzbraja wtedy odcinka).</summary>
    public class EventBoardPanel : MonoBehaviour
    {
        static int otwarte;

        public static bool AnyOpen { get { return otwarte > 0; } }

        void OnEnable() { otwarte++; }
        void OnDisable() { otwarte--; }
    }
}
