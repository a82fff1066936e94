namespace GarvoRia
{
    /// <summary>Uzbrojony przejazd zawodów i jego meta.</summary>
    public static class EventRun
    {
        public static bool Armed;
        /// <summary>Finish distance in metres, on the scale of BridgeMsg.d.</summary>
        public static float FinishM;
    }
}
