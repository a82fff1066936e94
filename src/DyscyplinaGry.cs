using System;

namespace GarvoRia
{
    /// <summary>Bieżąca dyscyplina: jazda na rowerze, dopóki UstawTymczasowo nie zmieni jej na tę sesję.</summary>
    public static class DyscyplinaGry
    {
        /// <summary>Raised when the current discipline changes.</summary>
        public static event Action Changed;

        public static Dyscyplina Aktualna { get; private set; }

        public static bool Bieganie => Aktualna == Dyscyplina.Bieg;

        /// <summary>Ta jazda jest biegiem: dyscyplina zapisana przy jej starcie (StartJazdy).</summary>
        public static bool BiegTejJazdy { get; private set; }

        /// <summary>Start jazdy albo biegu: ustala dyscyplinę tej jazdy.</summary>
        public static void StartJazdy() { BiegTejJazdy = Bieganie; }

        /// <summary>Sets the discipline for this session only; Changed is raised when it differs.</summary>
        public static void UstawTymczasowo(Dyscyplina d)
        {
            if (d == Aktualna) return;
            Aktualna = d;
            Changed?.Invoke();
        }

        /// <summary>The telemetry sport means running.</summary>
        public static bool TrybBiegu(string sport) => sport == "run";
    }
}
