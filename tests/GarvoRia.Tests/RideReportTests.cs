/*
 * Tests the ride report from two sides: on screen, with its figures, a 60-bar timeline and a hover
 * cursor, and as an exported FIT file. Data arrives through a live bridge in simulation mode,
 * through JSON injected as if it came from the bridge, or through series set directly. The class
 * fixture shares one Serwery, while each test rebuilds the base scene and finds the report (even
 * inactive) and the bridge client. CzytajFit parses the exported bytes back into messages so the
 * tests can check FIT fields by number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using GarvoRia;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using Object = UnityEngine.Object;

namespace GarvoRia.Tests
{
    public class RideReportTests : IClassFixture<Serwery>
    {
        readonly Serwery serwery;
        readonly RideReport raport;
        readonly BridgeClient mostek;

        public RideReportTests(Serwery serwery)
        {
            this.serwery = serwery;
            Player.Reset();
            ScenaBazowa.Zbuduj();
            raport = Object.FindFirstObjectByType<RideReport>(FindObjectsInactive.Include);
            mostek = Object.FindAnyObjectByType<BridgeClient>();
        }

        /// <summary>
        /// The card's figures are children Fig0 to Fig8, each holding a Val text. A bar's height is
        /// the top y anchor of its RectTransform, normalized so that the tallest bar is 1.
        /// </summary>
        string Liczba(int i) => raport.transform.Find("RideReport/Card/Fig" + i + "/Val").GetComponent<TMP_Text>().text;
        float Slupek(int i) => ((RectTransform)raport.timelineImg.transform.Find("Bar" + i)).anchorMax.y;
        string Kursor() => raport.timelineImg.GetComponent<ReportChartHover>().label.text;

        [Fact]
        public void A_ride_aborted_on_the_bridge_shows_the_report_saved_to_the_League_and_exports_it_as_FIT()
        {
            mostek.url = serwery.BridgeUrl;
            BridgeMsg wynik = null, ostatnia = null;
            mostek.OnResult += m => wynik = m;
            mostek.OnTelemetry += m => ostatnia = m;
            Assert.True(Serwery.Czekaj(() => mostek.Connected));
            mostek.SendSimMode(true);
            // Waiting past 4 s of telemetry makes sure the aborted ride already holds several
            // seconds of samples.
            Assert.True(Serwery.Czekaj(() => ostatnia != null && ostatnia.t > 4f));
            mostek.SendAbort();
            Assert.True(Serwery.Czekaj(() => wynik != null));

            Assert.True(raport.IsShown);
            Assert.Same(raport, RideReport.Current);
            Assert.Equal(new[] { "RAPORT JAZDY", "PRZERWANA" }, new[] { raport.title.text, raport.statusChip.text });
            Assert.Equal(Mathf.RoundToInt(wynik.avgW) + " W", Liczba(3));
            Assert.Equal(Mathf.RoundToInt(wynik.maxHr) + " BPM", Liczba(7));
            // The tallest of the 60 timeline bars is always scaled to exactly 1.
            Assert.Equal(1f, System.Linq.Enumerable.Max(System.Linq.Enumerable.Range(0, 60), Slupek));
            Assert.True(Serwery.Czekaj(() => ((TMP_Text)raport.uploadText).text == "ZAPISANO W LIDZE"));

            Assert.True(Serwery.Czekaj(() => GameObject.Find("OdcinkiRaportCanvas") != null));   // Wulkan's segment card under the report
            Klikanie.Klik("ExportBtn");
            // The button text reads "ZAPISANO " followed by the file name relative to
            // persistentDataPath.
            string plik = Path.Combine(Application.persistentDataPath, raport.exportBtnText.text.Substring("ZAPISANO ".Length));
            var fit = CzytajFit(File.ReadAllBytes(plik));
            // Global message 20 is the FIT record. There is one per second, so the timestamps
            // (field 253) of the first and last records differ by the record count minus one.
            List<Dictionary<int, long>> rekordy = fit.FindAll(m => m.glob == 20).ConvertAll(m => m.pola);
            Assert.True(rekordy.Count >= 4);
            Assert.Equal(rekordy.Count - 1, rekordy[^1][253] - rekordy[0][253]);
            Assert.InRange(rekordy[^1][7], 100, 260);
            Assert.Equal(2, fit.Find(m => m.glob == 18).pola[5]);
            Assert.Empty(Player.Exceptions);
        }

        [Fact]
        public void Figures_and_chart_come_from_the_series_and_a_run_shows_pace_without_power()
        {
            float[] moc = new float[120], kad = new float[120], czas = new float[120];
            // Two minutes at one sample per second: the first 60 s at 100 W, the rest at 300 W,
            // and a steady cadence of 90.
            for (int i = 0; i < 120; i++) { moc[i] = i < 60 ? 100f : 300f; kad[i] = 90f; czas[i] = i; }
            raport.SetSeriesForTest(moc, kad, czas, null);
            raport.Show(moc, kad, czas);
            // Elapsed time is the last timestamp, 119 s. Average power is (60·100 + 60·300)/120 =
            // 200 W and the maximum is 300 W. Figure 6 shows a dash because no heart-rate series
            // was given.
            Assert.Equal(new[] { "00:01:59", "200 W", "300 W", "—", "90 RPM" }, new[] { Liczba(0), Liczba(3), Liczba(4), Liczba(6), Liczba(8) });
            Assert.Equal("PODGLĄD", raport.statusChip.text);
            // Sixty bars over 120 samples put two samples in each bar. Bar 0 is 100 W against the
            // 300 W peak, which gives 1/3.
            Assert.Equal(1f / 3f, Slupek(0), 3);
            Assert.Equal(1f, Slupek(59));
            // A quarter of the way along 119 s is about 29.75 s, shown as 0:30, which falls in the
            // 100 W half.
            raport.timelineImg.GetComponent<ReportChartHover>().ShowAt(0.25f);
            Assert.Equal("0:30 · 100 W · 90 RPM", Kursor());

            DyscyplinaGry.UstawTymczasowo(Dyscyplina.Bieg);
            try
            {
                var fit = new List<float[]>();
                // Each sample row holds time, distance in m, speed in m/s, heart rate, cadence and
                // power. Because i/10 is integer division, heart rate steps from 140 up to 151.
                for (int i = 0; i < 120; i++) fit.Add(new[] { i, 3f * i, 3f, 140f + i / 10, 85f, 0f });
                float[] zero = new float[120];
                raport.SetSeriesForTest(zero, kad, czas, fit);
                raport.Show(zero, kad, czas);
                Assert.Equal("RAPORT BIEGU", raport.title.text);
                // 119 · 3 = 357 m shows as 0,36 km. At 3 m/s a kilometre takes 333 s, which is
                // 5:33. Power shows a dash for a run, and the maximum heart rate is 151.
                Assert.Equal(new[] { "0,36 KM", "5:33 /KM", "—", "151 BPM" }, new[] { Liczba(1), Liczba(2), Liczba(3), Liczba(7) });
                raport.timelineImg.GetComponent<ReportChartHover>().ShowAt(1f);
                // For a run the cursor leaves out power and shows the cadence as SPM.
                Assert.Equal("1:59 · 90 SPM", Kursor());
            }
            finally { DyscyplinaGry.UstawTymczasowo(Dyscyplina.Rower); }
        }

        [Fact]
        public void Results_of_one_ride_count_its_routes_and_a_restarted_clock_starts_a_new_ride()
        {
            void Sekundy(int od, int ile)
            {
                for (int t = od; t < od + ile; t++) mostek.InjectLocal("{\"type\":\"telemetry\",\"t\":" + t + ",\"power\":200,\"cadence\":80}");
            }
            // Telemetry t = 0..4 and then a completed result make up the first route.
            Sekundy(0, 5);
            mostek.InjectLocal("{\"type\":\"result\",\"completed\":true,\"timeSec\":4}");
            Assert.Equal("UKOŃCZONA", raport.statusChip.text);
            // Continuing the clock at t = 5..9 keeps the same ride, so a second result counts two
            // routes.
            Sekundy(5, 5);
            mostek.InjectLocal("{\"type\":\"result\",\"completed\":false,\"timeSec\":9}");
            Assert.Equal("2 TRASY", raport.statusChip.text);
            mostek.InjectLocal("{\"type\":\"wpResult\",\"ok\":false}");
            Assert.Equal("NIE ZAPISANO W LIDZE", ((TMP_Text)raport.uploadText).text);
            // A clock that starts again from 0 opens a new ride, whose report shows only its own 2
            // s and its own status.
            Sekundy(0, 3);
            mostek.InjectLocal("{\"type\":\"result\",\"completed\":false,\"timeSec\":2}");
            Assert.Equal(new[] { "PRZERWANA", "00:00:02" }, new[] { raport.statusChip.text, Liczba(0) });
        }

        [Fact]
        public void Fit_file_holds_one_record_a_sample_with_session_totals_and_nothing_to_export_throws()
        {
            string plik = Path.Combine(Directory.CreateTempSubdirectory("garvoria-fit").FullName, "a.fit");
            // Before any series is set there is nothing to export.
            Assert.Throws<InvalidOperationException>(() => raport.ExportFitTo(plik));
            // The first sample has zero heart rate, and the second covers 8.5 m at 8.25 m/s, 120
            // bpm, 90 rpm and 250 W.
            var fit = new List<float[]> { new[] { 0f, 0f, 0f, 0f, 80f, 150f }, new[] { 1f, 8.5f, 8.25f, 120f, 90f, 250f } };
            raport.SetSeriesForTest(new[] { 150f, 250f }, new[] { 80f, 90f }, new[] { 0f, 1f }, fit);
            raport.ExportFitTo(plik);

            var m = CzytajFit(File.ReadAllBytes(plik));
            Assert.Equal(new[] { 0, 20, 20, 18, 34 }, m.ConvertAll(x => x.glob));
            Assert.Equal(4, m[0].pola[0]);
            // FIT scales distance by 100 and speed by 1000, hence 850 and 8250.
            Assert.Equal(new long[] { 1, 850, 8250, 120, 90, 250 }, new[] { m[2].pola[253] - m[1].pola[253], m[2].pola[5], m[2].pola[6], m[2].pola[3], m[2].pola[4], m[2].pola[7] });
            // A zero heart rate is written as 0xFF, the FIT invalid value for a one-byte field.
            Assert.Equal(0xFF, m[1].pola[3]);
            // Session totals: 1 s elapsed as 1000 ms, 850 for 8.5 m, average power (150 + 250)/2 =
            // 200, maximum 250. The heart-rate average and maximum are both 120, so the invalid
            // first sample is left out of them.
            Assert.Equal(new long[] { 1000, 850, 200, 250, 120, 120 }, new[] { m[3].pola[7], m[3].pola[9], m[3].pola[20], m[3].pola[21], m[3].pola[16], m[3].pola[17] });
            Assert.Equal(1, m[4].pola[1]);
        }

        [Fact]
        public void Account_stats_from_the_bridge_follow_the_discipline()
        {
            // Recent rides without a sport count as cycling, so the cycling list has B and C. XP
            // and weekly distance come from separate cycling and running fields.
            mostek.InjectLocal("{\"type\":\"wpstats\",\"stXp\":558,\"stRunXp\":112,\"stWeekDist\":20000,\"stRunWeekDist\":11200,"
                + "\"stRecent\":[{\"name\":\"A\",\"km\":5.0,\"sport\":\"run\"},{\"name\":\"B\",\"km\":12.0},{\"name\":\"C\",\"km\":20.0}]}");
            Assert.Equal((2, 20000f, 558), (RideLog.Recent().Count, RideLog.WeekDistM, RideLog.Xp));
            DyscyplinaGry.UstawTymczasowo(Dyscyplina.Bieg);
            try { Assert.Equal(("A", 11200f, 112), (RideLog.Recent()[0].name, RideLog.WeekDistM, RideLog.Xp)); }
            finally { DyscyplinaGry.UstawTymczasowo(Dyscyplina.Rower); }
        }

        /// <summary>FIT read back: header and file CRC checked; each data message as (global number, field → value).</summary>
        static List<(int glob, Dictionary<int, long> pola)> CzytajFit(byte[] b)
        {
            // The header length is byte 0, the data size is stored at offset 4 and ".FIT" sits at
            // offset 8. The header CRC at offset 12 covers the first 12 bytes, and the file CRC
            // follows the data.
            Assert.Equal(".FIT", Encoding.ASCII.GetString(b, 8, 4));
            int n = BitConverter.ToInt32(b, 4), koniec = b[0] + n;
            Assert.Equal(koniec + 2, b.Length);
            Assert.Equal(Crc(b, 12), BitConverter.ToUInt16(b, 12));
            Assert.Equal(Crc(b, koniec), BitConverter.ToUInt16(b, koniec));
            var defs = new Dictionary<int, (int glob, (int num, int size)[] pola)>();
            var wynik = new List<(int, Dictionary<int, long>)>();
            for (int i = b[0]; i < koniec;)
            {
                int h = b[i++];
                // Bit 0x40 marks a definition message. Its global number sits 2 bytes in, the
                // field count 4 bytes in, and each field takes 3 bytes. The definition is stored
                // under the local type in the low 4 bits.
                if ((h & 0x40) != 0)
                {
                    var pola = new (int, int)[b[i + 4]];
                    int glob = BitConverter.ToUInt16(b, i + 2);
                    i += 5;
                    for (int k = 0; k < pola.Length; k++, i += 3) pola[k] = (b[i], b[i + 1]);
                    defs[h & 0x0F] = (glob, pola);
                    continue;
                }
                // A data message reads its fields in the order its local type's definition lists
                // them. It assumes little-endian values as BitConverter reads them on this host.
                var d = defs[h & 0x0F];
                var v = new Dictionary<int, long>();
                foreach (var (num, size) in d.pola)
                {
                    v[num] = size == 1 ? b[i] : size == 2 ? BitConverter.ToUInt16(b, i) : BitConverter.ToUInt32(b, i);
                    i += size;
                }
                wynik.Add((d.glob, v));
            }
            return wynik;
        }

        /// <summary>The FIT SDK's CRC-16, four bits at a time from its table.</summary>
        static ushort Crc(byte[] b, int ile)
        {
            ushort[] t = { 0x0000, 0xCC01, 0xD801, 0x1400, 0xF001, 0x3C00, 0x2800, 0xE401, 0xA001, 0x6C00, 0x7800, 0xB401, 0x5000, 0x9C01, 0x8801, 0x4400 };
            ushort crc = 0;
            for (int i = 0; i < ile; i++)
            {
                // Each byte goes into the CRC one nibble at a time, low nibble first, then high
                // nibble.
                crc = (ushort)((crc >> 4) & 0x0FFF ^ t[crc & 0xF] ^ t[b[i] & 0xF]);
                crc = (ushort)((crc >> 4) & 0x0FFF ^ t[crc & 0xF] ^ t[(b[i] >> 4) & 0xF]);
            }
            return crc;
        }
    }
}
