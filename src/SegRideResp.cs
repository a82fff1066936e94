using System;

namespace GarvoRia
{
    /// <summary>Odcinki zapisanej jazdy policzone przez Ligę (JSON {items}).</summary>
    [Serializable]
    public class SegRideResp
    {
        public SegRideItem[] items;
    }
}
