using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Lista zawodników na HUD: gracz i najbliżsi inni (RemoteRiders) w kolejności na trasie, z odstępem
    /// od gracza. Klik w innego zawodnika otwiera jego kartę (popup).
    /// </summary>
    public class RidersList : MonoBehaviour
    {
        public RemoteRiders remotes;
        public RiderController rider;
        public RiderProfilePopup popup;
        /// <summary>Napisy wierszy (od czoła); wiersz bez zawodnika jest ukryty.</summary>
        public TMP_Text[] wiersze;

        private string myName;
        /// <summary>Zawodnik w wierszu; null = gracz.</summary>
        private readonly List<RemoteRiders.Zdalny> wWierszu = new List<RemoteRiders.Zdalny>();

        void Awake()
        {
            myName = PlayerPrefs.GetString("liga.playerName", "Zawodnik Ligi");
        }

        void Update()
        {
            float ja = rider.VisualDistance;
            var kolejka = new List<RemoteRiders.Zdalny>(remotes.Widoczni) { null };
            kolejka.Sort((a, b) => (b != null ? b.d : ja).CompareTo(a != null ? a.d : ja));
            // Okno wierszy wokół gracza: on możliwie w środku listy.
            int n = wiersze.Length, i0 = Mathf.Clamp(kolejka.IndexOf(null) - n / 2, 0, Mathf.Max(0, kolejka.Count - n));
            wWierszu.Clear();
            for (int i = 0; i < n; i++)
            {
                bool jest = i0 + i < kolejka.Count;
                wiersze[i].transform.parent.gameObject.SetActive(jest);
                if (!jest) continue;
                RemoteRiders.Zdalny z = kolejka[i0 + i];
                wWierszu.Add(z);
                wiersze[i].text = (i0 + i + 1) + ". " + (z == null ? myName : z.dane.name + "  " + (z.d >= ja ? "+" : "−") + Mathf.Abs(z.d - ja).ToString("0") + " M");
            }
        }

        /// <summary>Klik w wiersz: karta innego zawodnika (moc, W/kg, dystans, bieg, prędkość).</summary>
        public void Klik(int wiersz)
        {
            if (wiersz >= wWierszu.Count || wWierszu[wiersz] == null || popup == null) return;
            BridgeMsg.Zawodnik z = wWierszu[wiersz].dane;
            popup.Show(z.name, z.userId, z.power, z.wkg, wWierszu[wiersz].d, DyscyplinaGry.TrybBiegu(z.sport), z.v);
        }
    }
}
