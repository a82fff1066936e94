using UnityEngine;

namespace GarvoRia
{
    /// <summary>Okno pobierania kafli mapy.</summary>
    public class MapTilesDownloadUi : MonoBehaviour
    {
    }
}
