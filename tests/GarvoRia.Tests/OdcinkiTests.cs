/*
 * Segment timing is checked by feeding BridgeClient telemetry through InjectLocal instead of
 * riding. The fields t and d hold the ride clock in seconds and the distance in metres. Start
 * resets the clock at a given distance, Jedz advances in one-second samples without frames, and
 * JedzKlatki advances in 0.1 s samples with a frame after each. Because t and d are fields, each
 * helper continues from where the last one stopped. The constructor rebuilds the scene, points the
 * bridge at the class's Serwery fixture and starts a free ride, and Trasa selects a route and
 * waits for its segments. Tests that need other League data start their own Serwery with using and
 * repoint the bridge.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GarvoRia;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

using static GarvoRia.Tests.Klikanie;

namespace GarvoRia.Tests
{
    /// <summary>
    /// One Serwery serves every test in the class.
    /// </summary>
    public class OdcinkiTests : IClassFixture<Serwery>
    {
        readonly BridgeClient mostek;
        readonly SegmentLive live;
        readonly RouteManager rm;
        float t, d;

        public OdcinkiTests(Serwery serwery)
        {
            Player.Reset();
            ScenaBazowa.Zbuduj();
            mostek = UnityEngine.Object.FindAnyObjectByType<BridgeClient>();
            live = UnityEngine.Object.FindAnyObjectByType<SegmentLive>();
            rm = UnityEngine.Object.FindAnyObjectByType<RouteManager>();
            mostek.url = serwery.BridgeUrl;
            UnityEngine.Object.FindAnyObjectByType<MainMenuController>().UiFreeRide();
        }

        /// <summary>
        /// Waits until the route is ready and SegmentLive has loaded at least one segment for it.
        /// </summary>
        void Trasa(string id)
        {
            rm.Select(rm.IndexOf(id));
            Assert.True(Serwery.Czekaj(() => rm.Ready && live.Defs != null && live.Defs.segments.Length > 0));
        }

        /// <summary>
        /// GetParsedText returns the text without rich-text tags, so markup in labels does not
        /// affect the comparisons.
        /// </summary>
        string Widac(string sciezka) => live.transform.Find(sciezka).GetComponent<TMP_Text>().GetParsedText();

        void Tele(bool pauza = false, float v = 10f)
        {
            // InvariantCulture writes decimals with a point, as JSON needs, whatever the machine's
            // culture. Doubled braces are literal braces in string.Format.
            mostek.InjectLocal(string.Format(CultureInfo.InvariantCulture,
                "{{\"type\":\"telemetry\",\"t\":{0},\"d\":{1},\"v\":{2},\"paused\":{3},\"sport\":\"ride\"}}", t, d, v, pauza ? "true" : "false"));
        }

        /// <summary>Nowa jazda od d0 (zegar od zera).</summary>
        void Start(float d0) { t = 0f; d = d0; Tele(); }

        /// <summary>Jazda do d1 z prędkością v, próbka co sekundę; bez klatek.</summary>
        void Jedz(float d1, float v = 10f)
        {
            // The last step is clamped to d1: from 0, Jedz(45f, 5f) sends 9 samples and ends at t
            // = 9, d = 45.
            while (d < d1) { t += 1f; d = Mathf.Min(d + v, d1); Tele(v: v); }
        }

        /// <summary>Jazda z klatkami po 0,1 s (telemetria co klatkę) przez sek sekund.</summary>
        void JedzKlatki(float sek, float v)
        {
            // The sample count is RoundToInt(sek × 10), so JedzKlatki(1.8f, 6f) sends 18 samples
            // and adds 10,8 m.
            for (int i = 0; i < Mathf.RoundToInt(sek * 10f); i++) { t += 0.1f; d += v * 0.1f; Tele(v: v); Player.Frame(0.1f); }
        }

        [Fact]
        public void Prompt_counts_down_Enter_arms_race_hud_folds_neon_shows_and_toasts_queue()
        {
            Trasa("wulkan");
            Start(0f);
            // After 1 s at 2 m/s the ride is at 2 m, before the sprint line, and the card
            // announces the sprint.
            JedzKlatki(1f, 2f);
            Assert.Equal("SPRINT · 0,15 KM", Widac("OdcinkiStartCanvas/Karta/Eyebrow"));
            Assert.Equal("Rozgrzewka pod Wulkanem", Widac("OdcinkiStartCanvas/Karta/Tytul"));
            Assert.Equal("ZA 30 M", Widac("OdcinkiStartCanvas/Karta/Duzy"));
            Assert.Equal("ENTER · SPACJA", Widac("OdcinkiStartCanvas/Karta/Klawisz"));
            JedzKlatki(1.8f, 6f);
            // 1,8 s at 6 m/s brings d to 12,8 m, and the card counts down with 3.
            Assert.Equal("3", Widac("OdcinkiStartCanvas/Karta/Duzy"));

            StandInInput.PressKey("enter");
            JedzKlatki(0.2f, 6f);
            // Enter arms the segment within the next frames; the key hint is replaced and the
            // START button hidden.
            Assert.True(live.Next.armed);
            Assert.Equal("CZAS OD LINII STARTU", Widac("OdcinkiStartCanvas/Karta/Klawisz"));
            Assert.False(live.transform.Find("OdcinkiStartCanvas/Karta/Start").gameObject.activeSelf);

            JedzKlatki(2f, 10f);
            // Two seconds at 10 m/s take d from 14 m to 34 m, over the line at 30 m. The forecast
            // is 150 m at 10 m/s = 15,0 s, which is 0,2 s under the 15,2 s record.
            Assert.Equal("START!", Widac("OdcinkiStartCanvas/Karta/Duzy"));
            Assert.Equal("REKORD 0:15,2", Widac("OdcinkiWyscigCanvas/Panel/Rekord"));
            Assert.Equal("0:15,0", Widac("OdcinkiWyscigCanvas/Panel/Prognoza"));
            Assert.Equal("-0:00,2", Widac("OdcinkiWyscigCanvas/Panel/Roznica"));
            GameObject neon = GameObject.Find("OdcinekNeon");
            Assert.True(neon.activeSelf);
            // The neon mesh along the segment is built with vertices, not just enabled.
            Assert.True(neon.GetComponent<MeshFilter>().sharedMesh.vertexCount > 0);
            var panel = (RectTransform)live.transform.Find("OdcinkiWyscigCanvas/Panel");
            Assert.Equal(80f, panel.sizeDelta.y);
            JedzKlatki(6.5f, 10f);
            // After 6,5 s more, the race panel folds from 80 to 52 units high and its header fades
            // to alpha 0.
            Assert.Equal(52f, panel.sizeDelta.y);
            Assert.Equal(0f, live.transform.Find("OdcinkiWyscigCanvas/Panel/Naglowek").GetComponent<TMP_Text>().alpha);

            // Meta po 15 s: toast z czasem; drugi komunikat (pauza na podjeździe) czeka na swoją kolej.
            JedzKlatki(9f, 10f);
            // d reaches 189 m, past the end at 180 m. Time counts from the line: 150 m / 10 m/s =
            // 0:15,0, beating the record.
            Assert.Equal("0:15,0", Widac("OdcinkiToastCanvas/Toast/Big"));
            Assert.Equal("REKORD TRASY!", Widac("OdcinkiToastCanvas/Toast/Sub"));
            // One sample jumps to 7990 m without frames, putting the next segment on the route
            // ahead so it can be armed.
            d = 7990f;
            Tele();
            Assert.True(live.ArmNext());
            JedzKlatki(1.5f, 10f);
            Assert.True(live.Current.on);
            Tele(pauza: true);
            // 1,5 s later d is 8005 m and the segment runs; one paused sample stops it.
            Assert.False(live.Current.on);
            Player.RunFor(1f);
            Assert.Equal("0:15,0", Widac("OdcinkiToastCanvas/Toast/Big"));
            Player.RunFor(5f);
            // The pause message waits behind the finish toast: the time still shows after 1 s, and
            // the message's own text after 5 s more, with the neon hidden.
            Assert.Equal("Podjazd na Wulkan", Widac("OdcinkiToastCanvas/Toast/Big"));
            Assert.False(neon.activeSelf);
        }

        [Fact]
        public void Only_an_armed_segment_is_timed_live_from_its_line_and_a_line_behind_the_ride_start_never_counts()
        {
            Trasa("wulkan");
            var starty = new List<string>();
            Action<SegDto> naStart = s => starty.Add(s.id);
            // RaceStarted is static and outlives the scene, so the handler is removed in finally.
            SegmentLive.RaceStarted += naStart;
            try
            {
                Start(0f);
                Jedz(200f);
                // Passing the segment unarmed gives no result.
                Assert.Empty(live.Results);

                // Uzbrojony przed linią: od 30 do 180 m przy 10 m/s = 15 s, szybciej niż rekord 15,2 s.
                Start(0f);
                Assert.True(live.ArmNext());
                // A second ArmNext while one is already armed returns false.
                Assert.False(live.ArmNext());
                Jedz(100f);
                Assert.True(live.Current.on);
                Assert.Equal(15.2f, live.Current.recordS, 3);
                Jedz(200f);
                SegmentLive.Effort e = Assert.Single(live.Results);
                // 150 m at 10 m/s = 15000 ms, under the 15,2 s record, so kom is true while pb
                // stays false.
                Assert.Equal((15000, true, false), (e.ms, e.kom, e.pb));

                // Uzbrojony 15 m za linią (w łapce 25 m): czas i tak od linii; wolniej niż rekord i PB.
                Start(0f);
                Jedz(45f, 5f);
                // At 5 m/s, nine samples reach 45 m, 15 m past the line; the pass has started and
                // arming is still allowed.
                Assert.True(live.Next.started);
                Assert.True(live.ArmNext());
                Jedz(200f, 5f);
                e = Assert.Single(live.Results);
                // Time still counts from the line: 150 m / 5 m/s = 30000 ms, slower than the
                // record.
                Assert.Equal((30000, false, false), (e.ms, e.kom, e.pb));

                // 30 m za linią już za późno; start jazdy 10 m za linią: odcinka nie ma.
                Start(0f);
                Jedz(60f);
                // At 60 m, 30 m past the line, arming is refused.
                Assert.False(live.ArmNext());
                Start(40f);
                // A ride starting at 40 m is already past the line at 30 m, so the segment is off
                // and gives no result.
                Assert.False(live.Next.on);
                Jedz(200f);
                Assert.Empty(live.Results);
                Assert.Equal(40f, live.RideStartD);
                // Only the two armed passes raised RaceStarted.
                Assert.Equal(new[] { "w-rozgrzewka", "w-rozgrzewka" }, starty);
            }
            finally { SegmentLive.RaceStarted -= naStart; }
        }

        [Fact]
        public void Each_lap_of_a_loop_is_its_own_pass_with_record_and_pb_and_a_pause_voids_and_marks_the_segment()
        {
            Trasa("malbork");
            // Malbork is a loop: arming at 1900 m and riding on times the first lap's pass.
            Start(1900f);
            Assert.True(live.ArmNext());
            Jedz(2500f);
            Jedz(11700f, 500f);
            // The next segment is m-brama again with pass 1, the second lap's pass.
            Assert.Equal(("m-brama", 1), (live.Next.seg.id, live.Next.pass));
            Assert.True(live.ArmNext());
            // At 20 m/s this pass takes half the first one's time: 40000 ms at 10 m/s becomes
            // 20000 ms, so it sets both the record and the pb.
            Jedz(12200f, 20f);
            Jedz(21400f, 500f);
            Assert.True(live.ArmNext());
            Jedz(21600f);
            // A paused sample after arming voids the running segment and marks it in PausedSegs.
            Tele(pauza: true);
            Jedz(22000f);

            Assert.Equal(new[] { (40000, 0, false, false), (20000, 1, true, true) },
                live.Results.ConvertAll(x => (x.ms, x.pass, x.kom, x.pb)));
            Assert.True(live.PausedSegs.Contains("m-brama"));
            Assert.True(live.PausedSegs.Contains("m-okrazenie"));
            Assert.False(live.PausedSegs.Contains("m-nogat"));
        }
    
        /// <summary>Teksty pod obiektem (ścieżka od płótna odcinków), po kolei, złączone "|".</summary>
        string Teksty(string sciezka)
        {
            Transform r = live.transform.Find(sciezka);
            // Returns an empty string for a missing or inactive object. GetComponentsInChildren
            // skips inactive texts and keeps hierarchy order.
            return r == null || !r.gameObject.activeInHierarchy ? ""
                : string.Join("|", Array.ConvertAll(r.GetComponentsInChildren<TMP_Text>(), x => x.GetParsedText()));
        }

        [Fact]
        public void Sim_ride_START_click_then_the_card_under_the_report_has_the_League_rank_and_RANKINGI_opens_the_boards()
        {
            using Serwery jazda = Serwery.Z("--course-m", "185");
            // This test's own servers replace the fixture's bridge and are disposed when the
            // method ends.
            mostek.url = jazda.BridgeUrl;
            Assert.True(Serwery.Czekaj(() => mostek.Connected));
            int zalogowano = 0;
            // Signs in through the bridge's League API call; the callback receives the HTTP
            // status.
            mostek.SendWpApi("POST", "/auth/login", "{\"login\":\"rider@league.example\",\"password\":\"garvoria\"}", (c, _) => zalogowano = c);
            Assert.True(Serwery.Czekaj(() => zalogowano == 200));
            Trasa("wulkan");
            mostek.SendSimMode(true);
            Assert.True(Serwery.Czekaj(() => live.Next.on));
            Player.Frames(3);
            Klik("Start");
            // After the click, the coming segment is either armed or already started.
            Assert.True(live.Next.armed || live.Current.on);
            // Waits up to 60 s for the report card to show a rank as place / riders.
            Assert.True(Serwery.Czekaj(() => Teksty("OdcinkiRaportCanvas/Karta").Contains(" / "), 60f));
            string karta = Teksty("OdcinkiRaportCanvas/Karta");
            SegmentLive.Effort e = Assert.Single(live.Results);
            Assert.Contains("Rozgrzewka pod Wulkanem", karta);
            Assert.Contains("|" + Odcinki.Fmt(e.ms) + "|", karta);
            // The place is between 2 and 9, out of between 4 and 9 riders.
            Assert.Matches(@"\|[2-9]\. / [4-9]\|", karta);
            Assert.Contains("Miejsca i rekordy z konta Ligi", karta);

            Klik("Rankingi");
            Assert.True(SegmentsScreen.AnyOpen);
            // The boards load with the signed-in rider's own row.
            Assert.True(Serwery.Czekaj(() => Teksty("OdcinkiCanvas/Karta").Contains("TY · J. TESTOWY")));
            Assert.Contains("Podjazd na Wulkan", Teksty("OdcinkiCanvas/Karta"));
            Klik("Zamknij");
            Assert.False(SegmentsScreen.AnyOpen);
        }

        [Fact]
        public void Leaderboards_say_no_connection_with_the_League_stopped()
        {
            using Serwery bezLigi = Serwery.BezLigi();
            mostek.url = bezLigi.BridgeUrl;
            Assert.True(Serwery.Czekaj(() => mostek.Connected));
            SegmentsBootstrap.Screen.Open("wulkan", "Wulkan");
            // With no League behind the bridge, the board reports no connection.
            Assert.True(Serwery.Czekaj(() => Widac("OdcinkiCanvas/Karta/Status").StartsWith("Rankingi są niedostępne: brak połączenia")));
        }

        [Fact]
        public void Leaderboards_drop_a_late_answer_for_the_route_opened_before()
        {
            var pytania = new List<string>();
            mostek.OnSend += pytania.Add;
            Assert.True(Serwery.Czekaj(() => mostek.Connected));
            SegmentsBootstrap.Screen.Open("wulkan", "Wulkan");
            // Finds the id of the boards request for wulkan among the messages the bridge sent.
            int id = JsonUtility.FromJson<BridgeMsg>(pytania.Find(j => j.Contains("/ride/segments/wulkan?boards=1"))).id;
            SegmentsBootstrap.Screen.Open("malbork", "Castle Malbork");
            // A reply with that id, arriving after malbork was opened, carries wulkan's segments.
            mostek.InjectLocal("{\"type\":\"wpApi\",\"id\":" + id + ",\"code\":200,\"body\":\"{\\\"segments\\\":[{\\\"id\\\":\\\"w-podjazd\\\",\\\"name\\\":\\\"Podjazd na Wulkan\\\"}]}\"}");
            Assert.Equal("Castle Malbork", Widac("OdcinkiCanvas/Karta/Tytul"));
            // The screen stays on Castle Malbork and still loading, so the late answer was
            // dropped.
            Assert.Equal("Wczytuję odcinki…", Widac("OdcinkiCanvas/Karta/Status"));
        }

        [Fact]
        public void Card_shows_route_segments_else_League_items_else_game_times()
        {
            string dane = System.IO.Directory.CreateTempSubdirectory("liga-odcinki").FullName;
            // League data: a 150 m sprint starting at 30 m with one effort of 16000 ms, and a 2000
            // m climb at 5 % with no efforts.
            System.IO.File.WriteAllText(System.IO.Path.Combine(dane, "odcinki.json"),
                "{\"wulkan\":{\"loop_m\":0,\"segments\":[{\"id\":\"w-rozgrzewka\",\"name\":\"Rozgrzewka\",\"type\":\"sprint\",\"start_m\":30,\"len_m\":150,\"grade\":0,\"efforts\":[[\"Ala Ma\",16000,300]]},"
                + "{\"id\":\"w-podjazd\",\"name\":\"Podjazd\",\"type\":\"climb\",\"start_m\":8000,\"len_m\":2000,\"grade\":5,\"efforts\":[]}]}}");
            using Serwery liga = Serwery.ZDanymiLigi(dane);
            mostek.url = liga.BridgeUrl;
            Trasa("wulkan");
            Start(0f);
            live.ArmNext();
            // Riding the sprint armed takes 15 s, under the 16 s effort.
            Jedz(200f);
            rm.Select(rm.IndexOf("malbork"));
            Assert.True(Serwery.Czekaj(() => live.Defs != null && live.Defs.segments.Length == 0));
            // After moving to malbork, which has no segments, a finished result shows the card
            // built from the game's own times.
            mostek.InjectLocal("{\"type\":\"result\",\"completed\":true,\"sport\":\"ride\"}");
            Player.Frames(2);
            Assert.Contains("Rozgrzewka|0,15 KM|0:15,0|REKORD TRASY|Czasy z gry", Teksty("OdcinkiRaportCanvas/Karta"));

            // The League's answer replaces the card: 500000 ms = 8:20,0, rank 3 of 5.
            mostek.InjectLocal("{\"type\":\"wpResult\",\"ok\":true,\"segJson\":\"{\\\"items\\\":[{\\\"seg_id\\\":\\\"w-podjazd\\\",\\\"name\\\":\\\"Podjazd\\\",\\\"time_ms\\\":500000,\\\"rank\\\":3,\\\"riders\\\":5}]}\"}");
            Player.Frames(2);
            Assert.Contains("Podjazd|8:20,0|3. / 5|Miejsca i rekordy z konta Ligi", Teksty("OdcinkiRaportCanvas/Karta"));

            Trasa("wulkan");
            Player.Frames(2);
            string karta = Teksty("OdcinkiRaportCanvas/Karta");
            // Back on wulkan, the card lists the route's segments with the best time 0:16,0 and
            // the ride's 0:15,0. The unridden climb shows a dash, no time, and the League's
            // figures.
            Assert.Contains("Rozgrzewka|0,15 KM|0:16,0|0:15,0|REKORD TRASY", karta);
            Assert.Contains("Podjazd|2,00 KM · 5,0 %|-|brak czasu|8:20,0|3. / 5", karta);
            SegmentsBootstrap.Screen.Open("malbork", "Malbork");
            // Malbork's board reports that the route has no segments.
            Assert.True(Serwery.Czekaj(() => Widac("OdcinkiCanvas/Karta/Status") == "Ta trasa nie ma jeszcze odcinków."));
        }
    }
}
