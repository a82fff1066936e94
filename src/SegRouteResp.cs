using System;

namespace GarvoRia
{
    /// <summary>Odcinki trasy z konta Ligi (JSON {segments, logged}).</summary>
    [Serializable]
    public class SegRouteResp
    {
        public SegDto[] segments;
        /// <summary>Pytanie szło z zalogowanego konta (są nazwiska i moje czasy).</summary>
        public bool logged;
    }
}
