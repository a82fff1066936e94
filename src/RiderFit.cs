using System;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>Model roweru gracza (zapisany w liga.garage.model) i pozycja na nim: pochylenie tułowia.</summary>
    public static class RiderFit
    {
        public enum Model { Szosa, Czasowka, Gravel }

        public const string Klucz = "liga.garage.model";

        /// <summary>Pochylenie tułowia [°] na modelu; biegacz stoi prawie prosto.</summary>
        static readonly float[] Pochylenie = { 35f, 55f, 25f };
        const float PochylenieBiegu = 5f;

        /// <summary>Model from its name, any case ("szosa", "Czasowka"); an unknown name gives Szosa.</summary>
        public static Model ParseModel(string name)
        {
            foreach (Model m in Enum.GetValues<Model>())
                if (string.Equals(m.ToString(), name?.Trim(), StringComparison.OrdinalIgnoreCase)) return m;
            return Model.Szosa;
        }

        public static Model ModelGracza => ParseModel(PlayerPrefs.GetString(Klucz, ""));

        /// <summary>Sets and saves the player's bike model; the garage puts it on the rider.</summary>
        public static void SetModelGracza(Model m)
        {
            PlayerPrefs.SetString(Klucz, m.ToString().ToLowerInvariant());
            PlayerPrefs.Save();
            if (GarageController.Current != null) GarageController.Current.OdswiezGracza();
        }

        /// <summary>Pochyla tułów postaci (kość Spine) do pozycji modelu albo biegu.</summary>
        internal static void Dopasuj(Transform spine, bool bieg)
        {
            spine.localRotation = Quaternion.Euler(bieg ? PochylenieBiegu : Pochylenie[(int)ModelGracza], 0f, 0f);
        }
    }
}
