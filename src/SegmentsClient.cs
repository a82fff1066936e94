using System;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Odcinki tras z konta Ligi przez przekaźnik mostka (GET /ride/segments/&lt;trasa&gt;).
    /// </summary>
    public class SegmentsClient : MonoBehaviour
    {
        public BridgeClient bridge;
        public RouteManager routes;

        /// <summary>Id wybranej trasy; "" gdy żadnej.</summary>
        public string CurrentRouteId()
        {
            return routes != null ? routes.SelectedId ?? "" : "";
        }

        /// <summary>
        /// Odcinki trasy z rekordami; boards = także tablice najszybszych. cb na wątku głównym dostaje
        /// null, gdy Liga nie odpowiedziała.
        /// </summary>
        public void Route(string routeId, bool boards, Action<SegRouteResp> cb)
        {
            if (bridge == null) { cb(null); return; }
            bridge.SendWpApi("GET", "/ride/segments/" + Uri.EscapeDataString(routeId) + (boards ? "?boards=1" : ""), null, (code, body) =>
            {
                SegRouteResp r = null;
                if (code == 200)
                    try { r = JsonUtility.FromJson<SegRouteResp>(body); }
                    catch (ArgumentException e) { Debug.LogWarning("[odcinki] " + e.Message); }
                else Debug.Log("[odcinki] trasa " + routeId + ": HTTP " + code);
                cb(r);
            });
        }
    }
}
