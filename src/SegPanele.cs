namespace GarvoRia
{
    /// <summary>Wspólna skala i wysokości paneli odcinków (toast, baner startu, panel wyścigu).</summary>
    public static class SegPanele
    {
        /// <summary>W pionie (telefon) panele są większe.</summary>
        public static float Skala => EventUi.Portrait ? 1.2f : 1f;
        public static float ToastH => SegToast.Height * Skala;
        public static float PromptH => SegPrompt.H * Skala;
    }
}
