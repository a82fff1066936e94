using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>Treningi rowerowe gracza, zapisane w pliku treningi.json w danych aplikacji.</summary>
    public static class WorkoutLog
    {
        [Serializable]
        class Plik
        {
            public List<WorkoutDef> treningi = new List<WorkoutDef>();
        }

        static List<WorkoutDef> tymczasowe;

        /// <summary>Treningi gracza (albo te pokazane na chwilę).</summary>
        public static List<WorkoutDef> All() => tymczasowe ?? Wczytaj("treningi.json");

        /// <summary>Pokazuje tę listę jako treningi gracza, bez zapisu.</summary>
        public static void PokazTymczasowo(List<WorkoutDef> list) { tymczasowe = list; }

        /// <summary>Zapisuje trening (ten sam id zastępuje poprzedni) do pliku jego sportu.</summary>
        public static void Zapisz(WorkoutDef def)
        {
            string plik = def.Bieg ? "treningi-bieg.json" : "treningi.json";
            List<WorkoutDef> lista = Wczytaj(plik);
            int i = lista.FindIndex(d => d.id == def.id);
            if (i >= 0) lista[i] = def; else lista.Add(def);
            File.WriteAllText(Sciezka(plik), JsonUtility.ToJson(new Plik { treningi = lista }));
        }

        /// <summary>Lista z pliku; brak pliku = pusta.</summary>
        public static List<WorkoutDef> Wczytaj(string plik)
        {
            string p = Sciezka(plik);
            return File.Exists(p) ? JsonUtility.FromJson<Plik>(File.ReadAllText(p)).treningi : new List<WorkoutDef>();
        }

        static string Sciezka(string plik) => Path.Combine(Application.persistentDataPath, plik);
    }
}
