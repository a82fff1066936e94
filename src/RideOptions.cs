using System;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>Opcje bieżącej jazdy, domyślne i zdalna konfiguracja opcji (ro_* z ride/config Ligi).</summary>
    public static class RideOptions
    {
        /// <summary>Konfiguracja opcji z Ligi: flagi kategorii (0 = ukryta) i zakresy.</summary>
        [Serializable]
        public class Konfig
        {
            public int ro_kilka_on = 1, ro_erg_on = 1, ro_seg_on = 1, ro_bots_on = 1, ro_solo_on = 1,
                ro_diff_on = 1, ro_gearfast_on = 1, ro_ghost_on = 1, ro_cda_on;
            public int ro_diff_min = 0, ro_diff_max = 150;
            public double ro_cda_min = 0.25, ro_cda_max = 0.40;

            /// <summary>Kopia z flagami 0/1 i zakresami w granicach (diff 0–150 %, CdA 0,15–0,60), min ≤ max.</summary>
            public Konfig Sanitized()
            {
                var k = (Konfig)MemberwiseClone();
                k.ro_kilka_on = B(ro_kilka_on); k.ro_erg_on = B(ro_erg_on); k.ro_seg_on = B(ro_seg_on);
                k.ro_bots_on = B(ro_bots_on); k.ro_solo_on = B(ro_solo_on); k.ro_diff_on = B(ro_diff_on);
                k.ro_gearfast_on = B(ro_gearfast_on); k.ro_ghost_on = B(ro_ghost_on); k.ro_cda_on = B(ro_cda_on);
                k.ro_diff_min = Mathf.Clamp(Math.Min(ro_diff_min, ro_diff_max), 0, 150);
                k.ro_diff_max = Mathf.Clamp(Math.Max(ro_diff_min, ro_diff_max), 0, 150);
                k.ro_cda_min = Math.Min(0.60, Math.Max(0.15, Math.Min(ro_cda_min, ro_cda_max)));
                k.ro_cda_max = Math.Min(0.60, Math.Max(0.15, Math.Max(ro_cda_min, ro_cda_max)));
                return k;
            }

            static int B(int v) => v != 0 ? 1 : 0;
        }

        static string cfgJson;
        static Konfig cfg;

        /// <summary>Konfiguracja z ostatniego pobrania RideConfig (uporządkowana); przed nim domyślna.</summary>
        public static Konfig Cfg
        {
            get
            {
                if (cfg == null || cfgJson != RideConfig.Json)
                {
                    cfgJson = RideConfig.Json;
                    cfg = (string.IsNullOrEmpty(cfgJson) ? new Konfig() : JsonUtility.FromJson<Konfig>(cfgJson)).Sanitized();
                }
                return cfg;
            }
        }

        static RideOptsState active;

        /// <summary>Opcje bieżącej (albo ostatniej) jazdy; przed pierwszą domyślne.</summary>
        public static RideOptsState Active
        {
            get => active ?? (active = Defaults());
            set => active = value;
        }

        /// <summary>Domyślne opcje: ERG, wszystkie odcinki, 100 %, własne CdA, bez botów, od nowa.</summary>
        public static RideOptsState Defaults() => new RideOptsState { Cda = RideOpts.OwnCda };
    }
}
