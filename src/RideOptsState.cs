using System;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>Opcje jazdy wybrane na ekranie opcji (i zapamiętane jako JSON).</summary>
    [Serializable]
    public class RideOptsState
    {
        public bool Erg = true;
        public bool SegsOff;
        public bool Solo;
        /// <summary>Reakcja na zmianę biegu: 0 standard, 1 szybka, 2 bardzo szybka.</summary>
        public int GearFast;
        /// <summary>Odczuwanie nachylenia [%].</summary>
        public int DiffPct = 100;
        public double Cda = 0.35;
        public RideBots Bots;
        public int GroupN = 5;
        public string GhostRide = "";
        /// <summary>Trasy jazdy na kilku trasach po kolei (pierwsza = bieżąca); puste = jedna trasa.</summary>
        public string[] Trasy = new string[0];
        public float StartM;
        public RideStartMode StartMode;

        /// <summary>CdA jest standardowe: własne ze wzrostu i wagi (albo 0,35 bez nich).</summary>
        public bool StandardCda => Math.Abs(Cda - RideOpts.OwnCda) < 0.005;

        /// <summary>Boty, które naprawdę pojadą: duszek bez wybranej jazdy i grupa bez botów = bez botów.</summary>
        public RideBots EffectiveBots =>
            Bots == RideBots.Ghost && string.IsNullOrEmpty(GhostRide) ? RideBots.None
            : Bots == RideBots.Group && GroupN < 1 ? RideBots.None : Bots;

        /// <summary>Kopia przez JSON.</summary>
        public RideOptsState Copy() => JsonUtility.FromJson<RideOptsState>(JsonUtility.ToJson(this));

        public override string ToString() => JsonUtility.ToJson(this);
    }
}
