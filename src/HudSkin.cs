/*
 * Shared palette of read-only Color values that the HUD, menus, modal windows and login gate read
 * directly. The values are fixed when the type initialises, and the class holds no other state.
 */
using UnityEngine;

namespace GarvoRia
{
    /// <summary>Paleta interfejsu: granaty tła, limonkowy akcent, kolory tekstu.</summary>
    public static class HudSkin
    {
        public static readonly Color TextHi = new Color(0.96f, 0.97f, 1f, 1f);
        public static readonly Color Text2 = new Color(0.72f, 0.76f, 0.86f, 1f);
        public static readonly Color Muted = new Color(0.50f, 0.55f, 0.66f, 1f);
        public static readonly Color Label = new Color(0.62f, 0.67f, 0.78f, 1f);
        public static readonly Color Lime = new Color(0.79f, 0.96f, 0.01f, 1f);
        public static readonly Color Ink = new Color(0.04f, 0.06f, 0.12f, 1f);
        public static readonly Color Blue = new Color(0.18f, 0.45f, 0.96f, 1f);
        /// <summary>
        /// Navy and Navy2 are the two ends of the login backdrop's slow colour swing.
        /// </summary>
        public static readonly Color Navy = new Color(0.05f, 0.08f, 0.17f, 1f);
        public static readonly Color Navy2 = new Color(0.08f, 0.12f, 0.24f, 1f);
        public static readonly Color Navy3 = new Color(0.11f, 0.16f, 0.30f, 1f);
        public static readonly Color NavyLight = new Color(0.20f, 0.27f, 0.44f, 1f);
        /// <summary>
        /// Line is white at 10% alpha, so it tints whatever lies beneath it rather than covering
        /// it.
        /// </summary>
        public static readonly Color Line = new Color(1f, 1f, 1f, 0.10f);
    }
}
