using System.Globalization;
using GarvoRia;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace GarvoRia.Tests
{
    public class FreeRidePanelTests : IClassFixture<Serwery>
    {
        readonly Serwery serwery;
        readonly FreeRidePanelHud panel;
        readonly BridgeClient mostek;

        public FreeRidePanelTests(Serwery serwery)
        {
            this.serwery = serwery;
            Player.Reset();
            ScenaBazowa.Zbuduj();
            panel = Object.FindAnyObjectByType<FreeRidePanelHud>();
            mostek = Object.FindAnyObjectByType<BridgeClient>();
        }

        static string Widac(TMP_Text t) => t.GetParsedText();
        string Widac(string sciezka) => panel.transform.Find(sciezka).GetComponent<TMP_Text>().GetParsedText();

        void Telemetria(float t, float rd, float w, string sport = "ride", float ascent = 0f)
        {
            mostek.InjectLocal(string.Format(CultureInfo.InvariantCulture,
                "{{\"type\":\"telemetry\",\"t\":{0},\"d\":{1},\"rd\":{1},\"power3s\":{2},\"sport\":\"{3}\",\"ascent\":{4},\"progress\":{5}}}",
                t, rd, w, sport, ascent, rd / 20000f));
        }

        [Fact]
        public void Sim_ride_from_the_bridge_stand_in_fills_the_panel()
        {
            mostek.url = serwery.BridgeUrl;
            BridgeMsg ostatnia = null;
            mostek.OnTelemetry += m => ostatnia = m;
            Assert.True(Serwery.Czekaj(() => mostek.Connected));
            mostek.SendSimMode(true);
            Assert.True(Serwery.Czekaj(() => ostatnia != null && ostatnia.t > 3f));

            Assert.Equal((ostatnia.RideD / 1000f).ToString("0.00").Replace('.', ',') + " KM", Widac(panel.distText));
            Assert.Matches(@"^\d+,\d KM/H$", Widac(panel.avgSpdText));
            Assert.Matches(@"^(1[5-9]\d|2[0-1]\d) W$", Widac(panel.avgPwrText));
            Assert.Matches(@"^00:00:0[3-9]$", Widac(panel.totalTimeText));
            Assert.Equal("+" + Mathf.RoundToInt(ostatnia.ascent) + " M", Widac("AscBg/Asc"));
            Assert.Equal(ostatnia.progress, panel.progressFill.fillAmount, 4);
            Assert.True(panel.progressFill.fillAmount > 0f);
        }

        [Fact]
        public void Kilometre_splits_come_newest_first_and_a_clock_restart_clears_them()
        {
            Assert.Equal("PRZEWYŻSZENIE", Widac("AscBg/AscL"));
            for (int s = 0; s <= 100; s++) Telemetria(s, 10f * s, 200f, ascent: 12.4f);
            for (int s = 101; s <= 150; s++) Telemetria(s, 1000f + 20f * (s - 100), 300f, ascent: 12.4f);

            Assert.Equal("2,00 KM", Widac(panel.distText));
            Assert.Equal("48,0 KM/H", Widac(panel.avgSpdText));
            Assert.Equal("233 W", Widac(panel.avgPwrText));
            Assert.Equal("00:02:30", Widac(panel.totalTimeText));
            Assert.Equal("+12 M", Widac("AscBg/Asc"));
            Assert.Equal("10%", Widac(panel.progressPct));
            Assert.Equal(new[] { "2 KM", "72,0 KM/H", "300 W" }, new[] { Widac("Split1/Km"), Widac("Split1/Spd"), Widac("Split1/Pwr") });
            Assert.Equal(new[] { "1 KM", "36,0 KM/H", "200 W" }, new[] { Widac("Split2/Km"), Widac("Split2/Spd"), Widac("Split2/Pwr") });
            Assert.False(panel.transform.Find("Split3").gameObject.activeSelf);

            Telemetria(2f, 20f, 250f);
            Assert.False(panel.transform.Find("Split1").gameObject.activeSelf);
            Assert.Equal("0,02 KM", Widac(panel.distText));
            Assert.Equal("0 W", Widac(panel.avgPwrText));
            Assert.Equal("00:00:02", Widac(panel.totalTimeText));
        }

        [Fact]
        public void A_run_shows_pace_instead_of_speed_and_power()
        {
            for (int s = 0; s <= 334; s++) Telemetria(s, 3f * s, -1f, "run");

            Assert.Equal("ŚR. TEMPO", Widac("AvgSpdBg/AvgSpdL"));
            Assert.Equal("5:33 /KM", Widac(panel.avgSpdText));
            Assert.Equal(new[] { "1 KM", "10,8 KM/H", "5:34 /KM" }, new[] { Widac("Split1/Km"), Widac("Split1/Spd"), Widac("Split1/Pwr") });
        }
    }
}
