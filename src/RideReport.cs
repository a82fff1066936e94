using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GarvoRia
{
    /// <summary>
    /// Raport po jeździe na HudCanvas: co sekundę zapisuje telemetrię mostka (moc, kadencja, dystans,
    /// prędkość, tętno), a gdy mostek przyśle wynik, pokazuje liczby przejazdu, wykres mocy z kursorem
    /// (ReportChartHover), stan zapisu w Lidze i eksport do pliku .FIT.
    /// </summary>
    public class RideReport : MonoBehaviour
    {
        const int Slupki = 60;
        static readonly DateTime FitEpoka = new DateTime(1989, 12, 31, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>Podpisy liczb raportu (kafle Fig0..Fig8), w kolejności <see cref="Figury"/>.</summary>
        static readonly string[] Podpisy = { "CZAS", "DYSTANS", "ŚR. PRĘDKOŚĆ", "ŚR. MOC", "MAKS. MOC", "W/KG", "ŚR. TĘTNO", "MAKS. TĘTNO", "KADENCJA" };

        public BridgeClient bridge;
        public TMP_Text title, statusChip, exportBtnText;
        /// <summary>Stan zapisu przejazdu w Lidze (TMP_Text).</summary>
        public Graphic uploadText;
        /// <summary>Wykres: słupki Bar0..Bar59 i ReportChartHover.</summary>
        public Graphic timelineImg;

        GameObject panel;
        RectTransform chip;
        TMP_Text[] wartosci;

        /// <summary>The report on screen, or null.</summary>
        public static RideReport Current { get; private set; }

        public bool IsShown => panel != null && panel.activeInHierarchy;

        /// <summary>The report is of a run.</summary>
        public bool Bieg { get; private set; }

        /// <summary>Rekordy FIT zapisywanej jazdy, jeden na sekundę.</summary>
        readonly List<float[]> zapis = new List<float[]>();
        DateTime zapStart, start;
        float ostatniT, odT, odD;
        /// <summary>Trasa jazdy na kilku trasach właśnie się skończyła; jazda trwa na następnej.</summary>
        bool nastepnaTrasa;
        bool zapBieg;
        int wynikow;
        BridgeMsg wynik;
        float[] moc, kad, czas;
        IReadOnlyList<float[]> fit;

        void OnDestroy()
        {
            if (Current == this) Current = null;
            if (bridge == null) return;
            bridge.OnTelemetry -= Telemetria;
            bridge.OnResult -= Wynik;
            bridge.OnWpResult -= Zapisano;
        }

        /// <summary>
        /// Jedna próbka na sekundę zegara jazdy; zegar cofnięty o więcej niż sekundę to nowa jazda, chyba że
        /// to następna trasa jazdy na kilku trasach (KilkaTrasJazda): wtedy jej zegar i dystans liczą się dalej.
        /// </summary>
        void Telemetria(BridgeMsg m)
        {
            if (nastepnaTrasa && m.t + odT + 1f < ostatniT) { odT = ostatniT; odD = zapis[zapis.Count - 1][1]; }
            nastepnaTrasa = m.finished && KilkaTrasJazda.Trasy.Length > 1;
            float t = m.t + odT;
            if (zapis.Count == 0 || t + 1f < ostatniT)
            {
                zapis.Clear();
                zapStart = DateTime.UtcNow.AddSeconds(-m.t);
                wynikow = 0;
                t = m.t;
                odT = odD = 0f;
            }
            ostatniT = t;
            zapBieg = DyscyplinaGry.TrybBiegu(m.sport);
            float s = Mathf.Floor(t);
            if (zapis.Count == 0 || s > zapis[zapis.Count - 1][0]) zapis.Add(new[] { s, m.rd + odD, m.v, m.hr, m.cadence, Mathf.Max(0f, m.power) });
        }

        /// <summary>Wynik mostka: raport z zapisanej telemetrii i liczb wyniku; koniec trasy jazdy na kilku trasach tylko się liczy.</summary>
        void Wynik(BridgeMsg m)
        {
            wynikow++;
            if (nastepnaTrasa && m.completed) return;
            nastepnaTrasa = false;
            wynik = m;
            fit = zapis.ToArray();
            start = zapStart;
            Bieg = zapBieg || DyscyplinaGry.TrybBiegu(m.sport);
            Show(Kolumna(5), Kolumna(4), Kolumna(0));
            SetUpload("ZAPISYWANIE W LIDZE…");
        }

        float[] Kolumna(int k)
        {
            var a = new float[zapis.Count];
            for (int i = 0; i < a.Length; i++) a[i] = zapis[i][k];
            return a;
        }

        void Zapisano(BridgeMsg m)
        {
            if (IsShown && wynik != null) SetUpload(m.ok ? "ZAPISANO W LIDZE" : "NIE ZAPISANO W LIDZE");
        }

        void SetUpload(string s) { ((TMP_Text)uploadText).text = s; }

        /// <summary>
        /// Series without a ride: power [W] and cadence each second, startEpoch = each sample's second
        /// from the start, fit = FIT records {s, distance m, speed m/s, hr, cadence, power} (null: built
        /// from power and cadence). The ride is taken to end now, in the current discipline.
        /// </summary>
        public void SetSeriesForTest(float[] power, float[] cadence, float[] startEpoch, IReadOnlyList<float[]> fit)
        {
            wynik = null;
            wynikow = 0;
            this.fit = fit;
            Bieg = DyscyplinaGry.Bieganie;
            moc = power; kad = cadence; czas = startEpoch;
            start = DateTime.UtcNow.AddSeconds(-(czas.Length > 0 ? czas[czas.Length - 1] : 0f));
        }

        /// <summary>Shows the report of these series (and of the bridge's result, when it came with them).</summary>
        public void Show(float[] power, float[] cadence, float[] startEpoch)
        {
            moc = power; kad = cadence; czas = startEpoch;
            gameObject.SetActive(true);
            panel.SetActive(true);
            panel.transform.SetAsLastSibling();
            Current = this;
            title.text = Bieg ? "RAPORT BIEGU" : "RAPORT JAZDY";
            string stan = wynikow > 1 ? wynikow + (wynikow < 5 ? " TRASY" : " TRAS")
                : wynik == null ? "PODGLĄD" : wynik.completed ? "UKOŃCZONA" : "PRZERWANA";
            EventUi.SetChip(chip, stan, wynik != null && !wynik.completed ? HudSkin.Muted : HudSkin.Lime, HudSkin.Ink);
            if (wynik == null) SetUpload("BEZ ZAPISU W LIDZE");
            exportBtnText.text = "EKSPORT .FIT";
            wartosci[2].transform.parent.Find("Label").GetComponent<TMP_Text>().text = Bieg ? "ŚR. TEMPO" : Podpisy[2];
            string[] w = Figury();
            for (int i = 0; i < wartosci.Length; i++) wartosci[i].text = w[i];
            Wykres();
            timelineImg.GetComponent<ReportChartHover>().Ukryj();
        }

        /// <summary>
        /// Liczby przejazdu {czas s, dystans m, śr. i maks. moc, śr. i maks. tętno, śr. kadencja, W/kg}:
        /// z wyniku mostka, gdy jest jeden, inaczej z serii i rekordów (tętno z odczytów &gt; 0).
        /// </summary>
        float[] Liczby()
        {
            if (wynik != null && wynikow < 2) return new[] { wynik.timeSec, wynik.distanceM, wynik.avgW, wynik.maxW, wynik.avgHr, wynik.maxHr, wynik.avgCadence, wynik.wkg };
            IReadOnlyList<float[]> r = Rekordy();
            float[] hr = r.Select(x => x[3]).Where(h => h > 0f).DefaultIfEmpty().ToArray();
            return new[] { r.Count > 0 ? r[r.Count - 1][0] : 0f, r.Count > 0 ? r[r.Count - 1][1] : 0f, moc.DefaultIfEmpty().Average(), moc.DefaultIfEmpty().Max(),
                hr.Average(), hr.Max(), kad.DefaultIfEmpty().Average(), 0f };
        }

        /// <summary>Teksty liczb raportu; bieg podaje tempo i nie ma mocy, brak danych to „—”.</summary>
        string[] Figury()
        {
            float[] l = Liczby();
            float v = l[0] > 0f ? l[1] / l[0] : 0f;
            int s = Mathf.RoundToInt(l[0]);
            string Albo(float x, string tekst) => x > 0f ? tekst : "—";
            return new[]
            {
                $"{s / 3600:00}:{s / 60 % 60:00}:{s % 60:00}",
                Liczba(l[1] / 1000f, "0.00") + " KM",
                Bieg ? HudV3Controller.Tempo(v) + " /KM" : Liczba(v * 3.6f, "0.0") + " KM/H",
                Albo(Bieg ? 0f : l[2], Mathf.RoundToInt(l[2]) + " W"),
                Albo(Bieg ? 0f : l[3], Mathf.RoundToInt(l[3]) + " W"),
                Albo(Bieg ? 0f : l[7], Liczba(l[7], "0.00")),
                Albo(l[4], Mathf.RoundToInt(l[4]) + " BPM"),
                Albo(l[5], Mathf.RoundToInt(l[5]) + " BPM"),
                Albo(l[6], Mathf.RoundToInt(l[6]) + (Bieg ? " SPM" : " RPM")),
            };
        }

        static string Liczba(float x, string format) => x.ToString(format, CultureInfo.InvariantCulture).Replace('.', ',');

        /// <summary>Słupek i = średnia moc (bieg: kadencja) jego części próbek; wysokość względem najwyższego.</summary>
        void Wykres()
        {
            float[] seria = Bieg ? kad : moc;
            var h = new float[Slupki];
            float najw = 0f;
            for (int i = 0; i < Slupki; i++)
            {
                int a = i * seria.Length / Slupki, b = Mathf.Min(seria.Length, Mathf.Max(a + 1, (i + 1) * seria.Length / Slupki));
                for (int k = a; k < b; k++) h[i] += seria[k] / (b - a);
                najw = Mathf.Max(najw, h[i]);
            }
            for (int i = 0; i < Slupki; i++)
            {
                RectTransform bar = (RectTransform)timelineImg.transform.Find("Bar" + i);
                bar.anchorMin = new Vector2((float)i / Slupki, 0f);
                bar.anchorMax = new Vector2((float)(i + 1) / Slupki, najw > 0f ? h[i] / najw : 0f);
            }
        }

        /// <summary>Próbka pod ułamkiem szerokości wykresu: sekunda, moc, kadencja; false bez danych.</summary>
        internal bool Probka(float x01, out float s, out float w, out float c)
        {
            s = w = c = 0f;
            if (czas == null || czas.Length == 0) return false;
            int i = Mathf.Clamp(Mathf.RoundToInt(Mathf.Clamp01(x01) * (czas.Length - 1)), 0, czas.Length - 1);
            s = czas[i]; w = i < moc.Length ? moc[i] : 0f; c = i < kad.Length ? kad[i] : 0f;
            return true;
        }

        /// <summary>FIT records {s, distance m, speed m/s, hr, cadence, power}: the given ones, else from the series.</summary>
        IReadOnlyList<float[]> Rekordy()
        {
            if (fit != null) return fit;
            var r = new List<float[]>();
            for (int i = 0; i < czas.Length; i++)
                r.Add(new[] { czas[i], 0f, 0f, 0f, i < kad.Length ? kad[i] : 0f, i < moc.Length ? moc[i] : 0f });
            return r;
        }

        /// <summary>
        /// Writes a FIT activity file: 14-byte header, then definition and data messages file_id,
        /// record (one a sample), session and activity, little-endian, closed by the FIT CRC-16 of the
        /// whole file. Throws when there is nothing to write or the file cannot be written.
        /// </summary>
        public void ExportFitTo(string path)
        {
            IReadOnlyList<float[]> rek = czas == null ? Array.Empty<float[]>() : Rekordy();
            if (rek.Count == 0) throw new InvalidOperationException("brak danych przejazdu");
            uint t0 = (uint)(start - FitEpoka).TotalSeconds, koniec = t0 + (uint)rek[rek.Count - 1][0];
            var dane = new MemoryStream();
            var w = new BinaryWriter(dane);
            Definicja(w, 0, 0, 0, 0x00, 1, 0x84, 2, 0x84, 4, 0x86);
            w.Write((byte)0); w.Write((byte)4); w.Write((ushort)255); w.Write((ushort)1); w.Write(t0);
            Definicja(w, 1, 20, 253, 0x86, 5, 0x86, 6, 0x84, 3, 0x02, 4, 0x02, 7, 0x84);
            foreach (float[] r in rek)
            {
                w.Write((byte)1); w.Write(t0 + (uint)r[0]); w.Write((uint)Mathf.RoundToInt(r[1] * 100f));
                w.Write((ushort)Mathf.RoundToInt(r[2] * 1000f)); w.Write(Bajt(r[3]));
                w.Write((byte)Mathf.RoundToInt(r[4])); w.Write((ushort)Mathf.RoundToInt(r[5]));
            }
            float[] l = Liczby();
            uint ms = (uint)Mathf.RoundToInt(l[0] * 1000f);
            Definicja(w, 2, 18, 253, 0x86, 2, 0x86, 7, 0x86, 8, 0x86, 9, 0x86, 5, 0x00, 20, 0x84, 21, 0x84, 16, 0x02, 17, 0x02, 18, 0x02);
            w.Write((byte)2); w.Write(koniec); w.Write(t0); w.Write(ms); w.Write(ms); w.Write((uint)Mathf.RoundToInt(l[1] * 100f));
            w.Write(Bieg ? (byte)1 : (byte)2); w.Write((ushort)Mathf.RoundToInt(l[2])); w.Write((ushort)Mathf.RoundToInt(l[3]));
            w.Write(Bajt(l[4])); w.Write(Bajt(l[5])); w.Write((byte)Mathf.RoundToInt(l[6]));
            Definicja(w, 3, 34, 253, 0x86, 0, 0x86, 1, 0x84, 2, 0x00, 3, 0x00, 4, 0x00);
            w.Write((byte)3); w.Write(koniec); w.Write(ms); w.Write((ushort)1); w.Write((byte)0); w.Write((byte)26); w.Write((byte)1);
            w.Flush();

            var plik = new MemoryStream();
            var p = new BinaryWriter(plik);
            p.Write((byte)14); p.Write((byte)0x20); p.Write((ushort)2132); p.Write((uint)dane.Length); p.Write(".FIT".ToCharArray());
            p.Write(Crc(plik.ToArray(), 0));
            dane.WriteTo(plik);
            p.Write(Crc(plik.ToArray(), 0));
            p.Flush();
            File.WriteAllBytes(path, plik.ToArray());
        }

        /// <summary>Pole uint8 FIT; brak odczytu (0) to wartość nieważna 0xFF.</summary>
        static byte Bajt(float x) => x > 0f ? (byte)Mathf.RoundToInt(x) : (byte)0xFF;

        /// <summary>Komunikat definicji: lokalny typ, numer globalny, pary (numer pola, typ bazowy); rozmiar z typu.</summary>
        static void Definicja(BinaryWriter w, byte lokalny, ushort globalny, params int[] pola)
        {
            w.Write((byte)(0x40 | lokalny)); w.Write((byte)0); w.Write((byte)0); w.Write(globalny); w.Write((byte)(pola.Length / 2));
            for (int i = 0; i < pola.Length; i += 2)
            {
                w.Write((byte)pola[i]);
                w.Write((byte)(pola[i + 1] == 0x84 ? 2 : pola[i + 1] == 0x86 ? 4 : 1));
                w.Write((byte)pola[i + 1]);
            }
        }

        /// <summary>FIT CRC-16 (wielomian 0xA001, odbity) bajtów od początku, zaczynając od crc.</summary>
        static ushort Crc(byte[] b, ushort crc)
        {
            foreach (byte x in b)
            {
                crc ^= x;
                for (int i = 0; i < 8; i++) crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
            }
            return crc;
        }

        /// <summary>EKSPORT .FIT: zapis do folderu danych gry (platforma nie ma systemowego okna zapisu).</summary>
        public void UiExportFit()
        {
            string plik = "GarvoRia-" + start.ToLocalTime().ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture) + ".fit";
            try
            {
                ExportFitTo(Path.Combine(Application.persistentDataPath, plik));
                exportBtnText.text = "ZAPISANO " + plik;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is InvalidOperationException)
            {
                Debug.LogWarning("[raport] eksport FIT: " + e.Message);
                exportBtnText.text = "BŁĄD ZAPISU .FIT";
            }
        }

        /// <summary>ZAMKNIJ: chowa raport.</summary>
        public void UiClose()
        {
            panel.SetActive(false);
            if (Current == this) Current = null;
        }

        /// <summary>
        /// Raport (schowany) na HudCanvas: komponent na płótnie, nakładka z kartą: nadtytuł, plakietka
        /// stanu, liczby 3×3, wykres z kursorem, stan zapisu, EKSPORT .FIT i ZAMKNIJ. Słucha mostka od razu.
        /// </summary>
        public static RideReport Zbuduj(GameObject hud, BridgeClient mostek)
        {
            RideReport r = hud.AddComponent<RideReport>();
            r.bridge = mostek;
            mostek.OnTelemetry += r.Telemetria;
            mostek.OnResult += r.Wynik;
            mostek.OnWpResult += r.Zapisano;
            RectTransform nakladka = EventUi.Fill(hud.transform, "RideReport", new Color(0f, 0f, 0f, 0.6f)).rectTransform;
            r.panel = nakladka.gameObject;
            RectTransform karta = EventUi.Card(nakladka, "Card", EventUi.CardBg).rectTransform;
            EventUi.Place(karta, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(1400f, 860f));
            r.title = EventUi.Text(karta, "Title", "", 24f, HudSkin.Lime, UiRuntimeFonts.Bold);
            EventUi.TopLeft(r.title.rectTransform, 48f, 32f, 600f, 32f);
            r.chip = EventUi.Chip(karta, "Status", "", HudSkin.Lime, HudSkin.Ink, 40f, 22f);
            r.chip.anchorMin = r.chip.anchorMax = r.chip.pivot = Vector2.one;
            r.chip.anchoredPosition = new Vector2(-48f, -28f);
            r.statusChip = r.chip.GetComponentInChildren<TMP_Text>(true);
            r.wartosci = new TMP_Text[Podpisy.Length];
            for (int i = 0; i < Podpisy.Length; i++)
            {
                RectTransform kafel = EventUi.Fill(karta, "Fig" + i, HudSkin.Navy3, false).rectTransform;
                EventUi.TopLeft(kafel, 48f + i % 3 * 440f, 90f + i / 3 * 120f, 420f, 104f);
                EventUi.TopLeft(EventUi.Text(kafel, "Label", Podpisy[i], 20f, HudSkin.Label, UiRuntimeFonts.Body).rectTransform, 20f, 12f, 380f, 26f);
                r.wartosci[i] = EventUi.Text(kafel, "Val", "", 44f, HudSkin.TextHi, UiRuntimeFonts.Display);
                EventUi.TopLeft(r.wartosci[i].rectTransform, 20f, 42f, 380f, 56f);
            }
            r.timelineImg = EventUi.Fill(karta, "Timeline", HudSkin.Navy);
            RectTransform wykres = r.timelineImg.rectTransform;
            EventUi.TopLeft(wykres, 48f, 460f, 1304f, 220f);
            for (int i = 0; i < Slupki; i++) EventUi.Stretch(EventUi.Fill(wykres, "Bar" + i, HudSkin.Lime, false).rectTransform, 1f, 0f, 1f, 0f);
            ReportChartHover h = wykres.gameObject.AddComponent<ReportChartHover>();
            h.report = r;
            h.marker = EventUi.Fill(wykres, "Marker", HudSkin.TextHi, false).rectTransform;
            EventUi.Stretch(h.marker, -1f, 0f, -1f, 0f);
            h.label = EventUi.Text(h.marker, "Label", "", 20f, HudSkin.TextHi, UiRuntimeFonts.Body);
            EventUi.Place(h.label.rectTransform, new Vector2(0f, 1f), Vector2.zero, new Vector2(8f, 4f), new Vector2(360f, 28f));
            TMP_Text zapis = EventUi.Text(karta, "Upload", "", 22f, HudSkin.Text2, UiRuntimeFonts.Body);
            EventUi.TopLeft(zapis.rectTransform, 48f, 712f, 800f, 30f);
            r.uploadText = zapis;
            Button eksport = EventUi.Button(karta, "ExportBtn", "EKSPORT .FIT", EventUi.BtnStyle.Blue, r.UiExportFit, out r.exportBtnText, 24f, 10f);
            // Left of ZAMKNIJ: the segment card hangs under uploadText on the left, on a higher canvas.
            EventUi.Place((RectTransform)eksport.transform, new Vector2(1f, 0f), new Vector2(1f, 0f), new Vector2(-372f, 40f), new Vector2(420f, 64f));
            Button zamknij = EventUi.Button(karta, "CloseBtn", "ZAMKNIJ", EventUi.BtnStyle.Primary, r.UiClose, out _, 24f, 10f);
            EventUi.Place((RectTransform)zamknij.transform, new Vector2(1f, 0f), new Vector2(1f, 0f), new Vector2(-48f, 40f), new Vector2(300f, 64f));
            r.panel.SetActive(false);
            return r;
        }
    }
}
