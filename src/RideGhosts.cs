/*
 * Keeps, in static state, the list of the player's earlier rides on one route and the ghost tracks
 * of single rides, both fetched through the bridge client's SendWpApi. RequestList takes a new
 * number from a request counter, and every result goes through Ustaw, which drops any result whose
 * number is no longer the latest, so only the newest list request can change State, Rides and
 * Error. RequestTrack caches each good track by ride id and records failures for Failed. It also
 * tracks ids in flight, so a second request for an id already pending sends nothing and gets no
 * callback. Find, ShortDate and Label read the loaded list for display.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Wcześniejsze jazdy gracza na trasie (lista) i ich ślady do duszka, z Ligi przez przekaźnik mostka:
    /// GET ride/rides?route=… i GET ride/track?id=…. Ślady zostają w pamięci.
    /// </summary>
    public static class RideGhosts
    {
        public enum ListState { Loading, Error, Ready }

        /// <summary>Jedna jazda z listy.</summary>
        [Serializable]
        public class Item
        {
            /// <summary>
            /// Field names match the JSON keys of the rides reply, because JsonUtility fills public
            /// fields by name.
            /// </summary>
            public string id, date;
            public float start_m, km, kmh;
            public int time_s, w;
        }

        /// <summary>
        /// A reply with ok false is handled like a broken reply: the list goes to Error.
        /// </summary>
        [Serializable] class ListaMsg { public bool ok; public Item[] rides; }
        /// <summary>
        /// The parallel arrays t, d and w are handed to GhostTrack.From as they arrived.
        /// </summary>
        [Serializable] class SladMsg { public bool ok; public float[] t, d, w; }

        /// <summary>
        /// State starts as Loading and stays there until the first result passes Ustaw.
        /// </summary>
        public static ListState State { get; private set; } = ListState.Loading;
        public static Item[] Rides { get; private set; } = new Item[0];
        /// <summary>Trasa wczytanej listy (małe litery).</summary>
        public static string Route { get; private set; } = "";
        /// <summary>Rośnie przy każdej nowej liście.</summary>
        public static int ListVersion { get; private set; }
        public static string Error { get; private set; } = "";

        /// <summary>
        /// Good tracks keyed by the exact ride id; the shown code never removes an entry, so a
        /// track is fetched at most once per run.
        /// </summary>
        static readonly Dictionary<string, GhostTrack> slady = new Dictionary<string, GhostTrack>();
        /// <summary>
        /// Ids whose last fetch gave no usable track; Failed reads this set and a new attempt
        /// clears the id.
        /// </summary>
        static readonly HashSet<string> nieudane = new HashSet<string>();
        /// <summary>
        /// Ids with a fetch in flight; a duplicate request for one of them is dropped without a
        /// callback.
        /// </summary>
        static readonly HashSet<string> wToku = new HashSet<string>();
        /// <summary>
        /// Request counter; each list request and each DebugSetList call takes the next number, and
        /// Ustaw applies only the number that is still current.
        /// </summary>
        static int zapytanie;

        /// <summary>Wczytuje jazdy gracza na trasie; stan Loading do odpowiedzi.</summary>
        public static void RequestList(BridgeClient bridge, string routeId)
        {
            // The route is lowercased and null becomes empty, so callers comparing Route with
            // their own lowercase id get a plain string match.
            string trasa = (routeId ?? "").ToLowerInvariant();
            // The callback captures this number; if another request starts before the reply
            // arrives, the reply is thrown away.
            int moje = ++zapytanie;
            Route = trasa;
            State = ListState.Loading;
            // Without a bridge the error is applied at once, and because it uses the current
            // number it is never dropped.
            if (bridge == null) { Ustaw(moje, ListState.Error, null, "Brak połączenia z mostkiem."); return; }
            bridge.SendWpApi("GET", "/ride/rides?route=" + Uri.EscapeDataString(trasa), null, (code, body) =>
            {
                ListaMsg m = null;
                // Any code other than 200 leaves m null; malformed JSON makes JsonUtility throw
                // ArgumentException, which is caught so it also ends as an Error state.
                if (code == 200) try { m = JsonUtility.FromJson<ListaMsg>(body); } catch (ArgumentException) { }
                // Code 0 gets the no-connection text; any other failure shows its HTTP code, for
                // example "HTTP 500".
                if (m == null || !m.ok)
                    Ustaw(moje, ListState.Error, null, code == 0 ? "Brak połączenia z Ligą. Spróbuj za chwilę." : "Nie udało się wczytać jazd (HTTP " + code + ").");
                else Ustaw(moje, ListState.Ready, m.rides, "");
            });
        }

        static void Ustaw(int moje, ListState s, Item[] rides, string blad)
        {
            // Example: request A takes number 1 and request B number 2; when A's reply arrives
            // after B started, Ustaw(1, …) returns here and B's state stays.
            if (moje != zapytanie) return;
            State = s;
            // A null list becomes an empty array, so Find and callers can always iterate Rides.
            Rides = rides ?? new Item[0];
            Error = blad;
            // The version rises on every applied result, errors included, so watchers rebuild on a
            // failure too.
            ListVersion++;
        }

        /// <summary>Lista podana z zewnątrz (zrzuty): gotowa dla trasy.</summary>
        public static void DebugSetList(string routeId, Item[] rides)
        {
            Route = (routeId ?? "").ToLowerInvariant();
            // A fresh number means any list reply still in flight is ignored once it arrives.
            Ustaw(++zapytanie, ListState.Ready, rides, "");
        }

        public static Item Find(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            // Linear scan with an exact, case-sensitive id match; the first match wins.
            foreach (var r in Rides) if (r != null && r.id == id) return r;
            return null;
        }

        /// <summary>Pobiera ślad jazdy (raz); cb dostaje ślad albo null po błędzie.</summary>
        public static void RequestTrack(BridgeClient bridge, string rideId, Action<GhostTrack> cb)
        {
            // An empty id answers null at once without touching the failure set.
            if (string.IsNullOrEmpty(rideId)) { cb?.Invoke(null); return; }
            if (slady.TryGetValue(rideId, out var gotowy)) { cb?.Invoke(gotowy); return; }
            // No bridge answers null; an id already in flight returns silently, and only the first
            // caller gets the callback.
            if (bridge == null || !wToku.Add(rideId)) { if (bridge == null) cb?.Invoke(null); return; }
            // A new attempt clears an earlier failure, so Failed reads false while the retry runs.
            nieudane.Remove(rideId);
            bridge.SendWpApi("GET", "/ride/track?id=" + Uri.EscapeDataString(rideId), null, (code, body) =>
            {
                // The in-flight mark is cleared first, so a failed id can be requested again right
                // away.
                wToku.Remove(rideId);
                SladMsg m = null;
                if (code == 200) try { m = JsonUtility.FromJson<SladMsg>(body); } catch (ArgumentException) { }
                // A track is built only when ok is true, t and d exist and t holds at least two
                // samples; w may be missing.
                GhostTrack t = m != null && m.ok && m.t != null && m.d != null && m.t.Length > 1 ? GhostTrack.From(m.t, m.d, m.w, 0) : null;
                if (t != null) slady[rideId] = t; else nieudane.Add(rideId);
                cb?.Invoke(t);
            });
        }

        /// <summary>
        /// Reads only the cache; it never starts a fetch.
        /// </summary>
        public static GhostTrack Cached(string rideId) =>
            !string.IsNullOrEmpty(rideId) && slady.TryGetValue(rideId, out var t) ? t : null;

        public static bool Failed(string rideId) => !string.IsNullOrEmpty(rideId) && nieudane.Contains(rideId);

        /// <summary>"2026-09-30 21:12:24" → "30.09".</summary>
        public static string ShortDate(string date) =>
            DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d.ToString("dd.MM", CultureInfo.InvariantCulture) : date ?? "";

        /// <summary>Wiersz listy: data · km · czas · km/h · W.</summary>
        public static string Label(Item r)
        {
            // The pl-PL culture writes a decimal comma, so 12.34 km shows as "12,3".
            var pl = CultureInfo.GetCultureInfo("pl-PL");
            // Example: time_s 3725 gives "1:02:05"; time_s 125 gives "2:05", with no hour part.
            var czas = TimeSpan.FromSeconds(r.time_s);
            // The watts part is added only when w is positive.
            return ShortDate(r.date) + "  ·  " + r.km.ToString("0.0", pl) + " km  ·  "
                + (czas.Hours > 0 ? czas.Hours + ":" + czas.Minutes.ToString("00") : czas.Minutes.ToString()) + ":" + czas.Seconds.ToString("00")
                + "  ·  " + r.kmh.ToString("0.0", pl) + " km/h" + (r.w > 0 ? "  ·  " + r.w + " W" : "");
        }
    }
}
