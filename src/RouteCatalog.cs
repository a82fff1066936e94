using System;
using System.Collections.Generic;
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
                    cykl = t.cykl,
                    km = m / 1000f,
                    elevM = podjazdy,
                    maxGradePct = maxPct,
                    tylkoBieg = t.tylkoBieg,
                    mapa = Resources.Load<Texture2D>("Trasy/" + ids[i] + "_mapa"),
                    xz = Array.ConvertAll(t.points ?? new TrasaDane.Punkt[0], p => new Vector2(p.x, p.z)),
                };
            }
        }

        /// <summary>Nazwy cykli w kolejności pierwszego wystąpienia w katalogu.</summary>
        public List<string> Cycles()
        {
            var cykle = new List<string>();
            foreach (RouteEntry e in entries)
                if (e != null && !string.IsNullOrEmpty(e.cykl) && !cykle.Contains(e.cykl)) cykle.Add(e.cykl);
            return cykle;
        }

        /// <summary>Wpisy cyklu w kolejności katalogu.</summary>
        public IEnumerable<RouteEntry> InCycle(string cycle)
        {
            foreach (RouteEntry e in entries)
                if (e != null && e.cykl == cycle) yield return e;
        }

        /// <summary>Liczba grywalnych tras cyklu (routeIndex &gt;= 0).</summary>
        public int PlayableCount(string cycle)
        {
            int n = 0;
            foreach (RouteEntry e in InCycle(cycle))
                if (e.routeIndex >= 0) n++;
            return n;
        }

        /// <summary>Cykl pasuje do filtra, gdy jego nazwa albo nazwa lub miasto jednej z tras zawiera
        /// filtr (bez rozróżniania wielkości liter); pusty filtr pasuje zawsze.</summary>
        public bool Matches(string cycle, string filter)
        {
            if (string.IsNullOrEmpty(filter)) return true;
            if (Zawiera(cycle, filter)) return true;
            foreach (RouteEntry e in InCycle(cycle))
                if (Zawiera(e.name, filter) || Zawiera(e.city, filter)) return true;
            return false;
        }

        static bool Zawiera(string tekst, string filtr)
        {
            return tekst != null && tekst.IndexOf(filtr, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }
    }
}
