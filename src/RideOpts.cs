using System;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>Reguły opcji jazdy: granice z konfiguracji Ligi i własne CdA.</summary>
    public static class RideOpts
    {
        /// <summary>Najwięcej botów w grupie.</summary>
        public const int MaxGrupa = 12;

        /// <summary>Wzrost [cm] i waga [kg] gracza; bez obu CdA jest standardowe.</summary>
        public static float WzrostCm => PlayerPrefs.GetFloat("liga.heightCm", 0f);
        public static float WagaKg => PlayerPrefs.GetFloat("liga.weightKg", 0f);

        /// <summary>Znana sylwetka (wzrost i waga).</summary>
        public static bool Sylwetka => WzrostCm > 0f && WagaKg > 0f;

        /// <summary>
        /// CdA ze wzrostu i wagi: powierzchnia czołowa na klamkach 0,0293·H^0,725·m^0,425 + 0,0604 [m²]
        /// przy Cd = 1, zaokrąglone do 0,01; bez sylwetki 0,35.
        /// </summary>
        public static double OwnCda => !Sylwetka ? 0.35
            : Math.Round(0.0293 * Math.Pow(WzrostCm / 100.0, 0.725) * Math.Pow(WagaKg, 0.425) + 0.0604, 2);

        /// <summary>Kopia st ograniczona konfiguracją: wyłączona opcja wraca do domyślnej, liczby do zakresów.</summary>
        public static RideOptsState Clamp(RideOptsState st, RideOptions.Konfig cfg)
        {
            var o = st.Copy();
            var d = RideOptions.Defaults();
            if (cfg.ro_erg_on == 0) o.Erg = d.Erg;
            if (cfg.ro_seg_on == 0) o.SegsOff = false;
            if (cfg.ro_solo_on == 0) o.Solo = false;
            if (cfg.ro_gearfast_on == 0) o.GearFast = 0;
            o.GearFast = Mathf.Clamp(o.GearFast, 0, 2);
            o.DiffPct = cfg.ro_diff_on == 0 ? d.DiffPct : Mathf.Clamp(o.DiffPct, cfg.ro_diff_min, cfg.ro_diff_max);
            o.Cda = cfg.ro_cda_on == 0 ? OwnCda : Math.Round(Math.Min(cfg.ro_cda_max, Math.Max(cfg.ro_cda_min, o.Cda)), 3);
            if (cfg.ro_bots_on == 0 || (cfg.ro_ghost_on == 0 && o.Bots == RideBots.Ghost)) o.Bots = RideBots.None;
            o.GroupN = Mathf.Clamp(o.GroupN, 1, MaxGrupa);
            if (o.GhostRide == null) o.GhostRide = "";
            if (cfg.ro_kilka_on == 0 || o.Trasy == null) o.Trasy = new string[0];
            else if (o.Trasy.Length > 5) Array.Resize(ref o.Trasy, 5);
            o.StartM = Mathf.Max(0f, o.StartM);
            return o;
        }
    }
}
