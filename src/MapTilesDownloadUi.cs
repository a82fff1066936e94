using UnityEngine;

namespace GarvoRia
{
    /// <summary>Okno pobierania kafli mapy; I = null, gdy pobieranie jest niedostępne.</summary>
    public class MapTilesDownloadUi : MonoBehaviour
    {
        public static MapTilesDownloadUi I { get; private set; }

        void Awake()
        {
            I = this;
        }
    }
}
