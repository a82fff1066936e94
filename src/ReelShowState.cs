namespace GarvoRia
{
    /// <summary>Stan pokazu dla automatu, który go prowadzi.</summary>
    public static class ReelShowState
    {
        /// <summary>Pokaz trwa: replay włączony, a zawodnik na wczytanej trasie.</summary>
        public static bool ReelRideActive()
        {
            TelemetryReplay r = TelemetryReplay.Instance;
            RiderController z = r != null ? r.GetComponent<RiderController>() : null;
            return r != null && r.isActiveAndEnabled && z != null && z.path != null;
        }
    }
}
