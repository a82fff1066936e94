using UnityEngine;

namespace GarvoRia
{
    /// <summary>Okno pobierania kafli mapy.</summary>
    public class MapTilesDownloadUi : MonoBehaviour
    {
        /// <summary>Okno bieżącej sceny; null = pobieranie niedostępne.</summary>
        public static MapTilesDownloadUi I { get; private set; }

        void Awake() { I = this; }

        void OnDestroy() { if (I == this) I = null; }
    }
}
