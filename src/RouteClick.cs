using UnityEngine;
using UnityEngine.EventSystems;

namespace GarvoRia
{
    /// <summary>Klik w wiersz trasy (index = pozycja w katalogu) albo w kafel cyklu
    /// (isCycle, index = numer cyklu) przeglądarki tras.</summary>
    public class RouteClick : MonoBehaviour, IPointerClickHandler
    {
        public int index;
        public bool isCycle;

        public void OnPointerClick(PointerEventData eventData)
        {
            RouteBrowser br = GetComponentInParent<RouteBrowser>();
            if (isCycle) br.OpenCycle(index);
            else br.SelectRoute(index);
        }
    }
}
