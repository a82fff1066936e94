using System;
using System.Collections;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Trasy gry: wybór trasy, jej wczytanie (RoadPath z danych w Resources/Trasy), postawienie
    /// zawodnika na starcie i podpięcie kamery. RouteCatalog siedzi na tym samym obiekcie.
    /// </summary>
    public class RouteManager : MonoBehaviour
    {
        /// <summary>PlayerPrefs: indeks ostatnio wybranej trasy.</summary>
        public const string KluczTrasy = "liga.route";

        public string[] routeIds = { "wulkan", "malbork", "bydgoszcz", "sierakow" };
        /// <summary>Nazwy tras po indeksie (z danych tras).</summary>
        public string[] routeNames;
        public RiderController rider;
        public CameraRig cameraRig;
        /// <summary>HUD jazdy; jego aktywny obiekt = ekran jazdy na wierzchu.</summary>
        public HudV3Controller hud;
        /// <summary>Profil pasa jazdy wczytanej trasy.</summary>
        public LaneProfile lanePass;
        /// <summary>Boty na trasie.</summary>
        public NpcRiders npcs;
        /// <summary>Inni gracze na trasie.</summary>
        public RemoteRiders remotes;

        private TrasaDane[] dane;
        private RoadPath[] paths;
        private Coroutine ladowanie;

        public int Selected { get; private set; } = -1;
        public string SelectedId => Selected >= 0 && Selected < routeIds.Length ? routeIds[Selected] : null;
        /// <summary>Trasa wczytana; null w trakcie wczytywania.</summary>
        public RoadPath CurrentPath { get; private set; }
        /// <summary>Wybrana trasa jest w pełni wczytana, a zawodnik i kamera na niej.</summary>
        public bool Ready { get; private set; }

        void Awake()
        {
            dane = new TrasaDane[routeIds.Length];
            paths = new RoadPath[routeIds.Length];
            routeNames = new string[routeIds.Length];
            for (int i = 0; i < routeIds.Length; i++)
            {
                dane[i] = TrasaDane.Wczytaj(routeIds[i]);
                routeNames[i] = dane[i] != null && !string.IsNullOrEmpty(dane[i].name) ? dane[i].name : routeIds[i];
            }
        }

        /// <summary>Świat wybranej trasy jest wczytany i to na nim stoi zawodnik.</summary>
        public bool SelectedLoaded => Ready && CurrentPath != null && CurrentPath == paths[Selected];

        /// <summary>
        /// Odrzuca czekającą aktualizację wybranej trasy. Trasy jadą z danych w Resources, więc żadna
        /// aktualizacja nie czeka: zostaje zapis, że jazda rusza na obecnych danych.
        /// </summary>
        public void DismissPendingUpdate()
        {
            Debug.Log("[trasy] " + SelectedId + ": bez aktualizacji, jazda na obecnych danych");
        }

        /// <summary>Metoda SSAO: 0 szum niebieski, 1 gradient przeplatany.</summary>
        public static int Ssao { get; private set; }

        /// <summary>Przełącza metodę SSAO dla rendererów sceny; zwraca, ilu dotyczy (włączonych).</summary>
        public static int SsaoMetoda(int metoda)
        {
            Ssao = Mathf.Clamp(metoda, 0, 1);
            int n = 0;
            foreach (Renderer r in FindObjectsByType<Renderer>(FindObjectsSortMode.None))
                if (r.enabled) n++;
            return n;
        }

        public int IndexOf(string routeId)
        {
            return Array.IndexOf(routeIds, routeId);
        }

        /// <summary>Zaczyna wczytywać trasę idx (bez startu wyścigu) i zapamiętuje wybór.</summary>
        public void Select(int idx)
        {
            if (idx < 0 || idx >= routeIds.Length)
            {
                Debug.LogWarning("[trasy] nie ma trasy #" + idx);
                return;
            }
            if (ladowanie != null) StopCoroutine(ladowanie);
            Selected = idx;
            Ready = false;
            CurrentPath = null;
            PlayerPrefs.SetInt(KluczTrasy, idx);
            ladowanie = StartCoroutine(Laduj(idx));
        }

        /// <summary>Wybór trasy bez pobierania mapy; ta wersja niczego nie pobiera, więc to zwykły wybór.</summary>
        public void SelectNoDownload(int idx)
        {
            Select(idx);
        }

        private IEnumerator Laduj(int idx)
        {
            // Świat trasy wchodzi klatkę po wyborze, jak po wczytaniu sceny.
            yield return null;
            TrasaDane t = dane[idx];
            if (t == null) yield break;
            RoadPath path = paths[idx];
            if (path == null)
            {
                var go = new GameObject(routeIds[idx]);
                path = go.AddComponent<RoadPath>();
                path.points = t.Punkty();
                path.loop = t.loop;
                path.Build();
                go.AddComponent<LaneProfile>();
                paths[idx] = path;
            }
            foreach (RoadPath p in paths)
                if (p != null) p.gameObject.SetActive(p == path);
            CurrentPath = path;
            lanePass = path.GetComponent<LaneProfile>();
            if (rider != null)
            {
                rider.path = path;
                rider.ResetToStart();
            }
            if (cameraRig != null)
            {
                cameraRig.path = path;
                cameraRig.target = rider != null ? rider.transform : null;
                cameraRig.slopeGain = t.slopeGain;
            }
            Ready = true;
            ladowanie = null;
            Debug.Log("[trasy] " + routeNames[idx] + " — " + (path.TotalLength / 1000f).ToString("F1") + " km");
        }
    }
}
