using UnityEngine;

namespace GarvoRia
{
    /// <summary>Katalog tras (na obiekcie RouteManagera): wpis na trasę z danymi liczonymi z punktów.</summary>
    public class RouteCatalog : MonoBehaviour
    {
        public RouteEntry[] entries;

        void Awake()
        {
            RouteManager rm = GetComponent<RouteManager>();
            string[] ids = rm != null ? rm.routeIds : new string[0];
            entries = new RouteEntry[ids.Length];
            for (int i = 0; i < ids.Length; i++)
            {
                TrasaDane t = TrasaDane.Wczytaj(ids[i]);
                if (t == null) continue;
                t.Statystyki(out float m, out float podjazdy, out float maxPct);
                entries[i] = new RouteEntry
                {
                    routeId = ids[i],
                    routeIndex = i,
                    name = t.name,
                    city = t.city,
                    km = m / 1000f,
                    elevM = podjazdy,
                    maxGradePct = maxPct,
                    tylkoBieg = t.tylkoBieg,
                    mapa = Resources.Load<Texture2D>("Trasy/" + ids[i] + "_mapa"),
                };
            }
        }
    }
}
