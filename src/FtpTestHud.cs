using GarvoRia.Ftp;
using TMPro;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Test FTP na HUD: protokół i próg, ostrzeżenie przy zbyt niskiej mocy albo kadencji, odmowa po
    /// 10 s pod progiem (koniec testu), ZAKOŃCZ TEST i wynik w FtpResultPanel po końcu jazdy. Koniec
    /// testu wysyła do mostka ftpmark z FTP.
    /// </summary>
    public class FtpTestHud : MonoBehaviour
    {
        /// <summary>Pod progiem: moc poniżej 85 % celu albo kadencja poniżej 50 rpm; pierwsze 20 s się nie liczy.</summary>
        const float ProgMocy = 0.85f, ProgKadencji = 50f, Rozgrzewka = 20f, OdmowaPo = 10f;

        public BridgeClient bridge;
        public FtpResultPanel result;
        public GameObject panel;
        public GameObject warnBox;
        public TMP_Text statusText, warnText;

        /// <summary>Test odrzucony po czasie pod progiem.</summary>
        public bool DebugRefused { get; private set; }

        float ostatnieT, podProgiemOd = -1f;

        public static FtpTestHud Zbuduj(GameObject hud, BridgeClient mostek)
        {
            FtpTestHud h = hud.AddComponent<FtpTestHud>();
            h.bridge = mostek;
            h.result = hud.GetComponent<FtpResultPanel>();
            RectTransform p = EventUi.Card((RectTransform)hud.transform, "FtpTestPanel", EventUi.CardBg).rectTransform;
            EventUi.Place(p, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(0f, 24f), new Vector2(700f, 150f));
            h.panel = p.gameObject;
            h.statusText = EventUi.Text(p, "Status", "", 24f, HudSkin.TextHi, UiRuntimeFonts.DisplaySemi);
            EventUi.TopLeft(h.statusText.rectTransform, 24f, 20f, 652f, 32f);
            EventUi.TopLeft((RectTransform)EventUi.Button(p, "FinishBtn", "ZAKOŃCZ TEST", EventUi.BtnStyle.Primary, h.UiFinishNow, out _, 22f, 8f).transform, 24f, 80f, 260f, 50f);
            RectTransform w = EventUi.Card(p, "WarnBox", new Color(0.85f, 0.2f, 0.15f, 0.95f)).rectTransform;
            EventUi.Place(w, new Vector2(0.5f, 1f), new Vector2(0.5f, 0f), new Vector2(0f, 12f), new Vector2(700f, 56f));
            h.warnText = EventUi.Text(w, "Label", "", 22f, HudSkin.TextHi, UiRuntimeFonts.Bold, TextAlignmentOptions.Center);
            h.warnBox = w.gameObject;
            h.warnBox.SetActive(false);
            h.panel.SetActive(false);
            return h;
        }

        void Awake()
        {
            bridge.OnTelemetry += Telemetria;
            bridge.OnResult += Wynik;
        }

        void OnDestroy()
        {
            bridge.OnTelemetry -= Telemetria;
            bridge.OnResult -= Wynik;
        }

        void Telemetria(BridgeMsg m)
        {
            if (!FtpTestRun.Active) return;
            ostatnieT = m.t;
            panel.SetActive(true);
            if (FtpTestRun.EndSec >= 0f) return;
            DebugRefused = false;
            FtpTestRun.Probka(m.t, m.power3s);
            float cel = WorkoutRun.TargetAt(m.t);
            bool pod = m.t > Rozgrzewka && (m.power3s < cel * ProgMocy || m.cadence < ProgKadencji);
            if (!pod) podProgiemOd = -1f;
            else if (podProgiemOd < 0f) podProgiemOd = m.t;
            if (pod && m.t - podProgiemOd >= OdmowaPo)
            {
                DebugRefused = true;
                Koniec(m.t);
            }
            else if (WorkoutRun.CzasTreningu(m.t) >= WorkoutRun.TotalSec) Koniec(m.t);
            else Pokaz(pod ? 0 : 2, Mathf.CeilToInt(OdmowaPo - (m.t - podProgiemOd)), cel);
        }

        /// <summary>Stan HUD: 0 ostrzeżenie (sekund do odmowy), 1 koniec testu, inny = test trwa.</summary>
        void Pokaz(int stan, int sekundy, float cel)
        {
            panel.SetActive(true);
            warnBox.SetActive(stan == 0);
            warnText.text = $"ZA NISKA MOC LUB KADENCJA — KONIEC TESTU ZA {sekundy} S";
            string nazwa = FtpTestRun.Protocol == FtpProtocol.Test20 ? "20 MIN" : FtpTestRun.Protocol.ToString().ToUpperInvariant();
            statusText.text = stan == 1
                ? (DebugRefused ? "ODMOWA — " : "") + "TEST ZAKOŃCZONY · SCHŁADZANIE " + FtpTestRun.SchladzanieW + " W"
                : $"TEST FTP · {nazwa} · PRÓG {WorkoutRun.KrokW(ostatnieT) + 1} · {Mathf.RoundToInt(cel)} W";
        }

        /// <summary>Koniec testu w sekundzie t: wynik, ftpmark do mostka, schładzanie.</summary>
        void Koniec(float t)
        {
            podProgiemOd = -1f;
            FtpOutcome o = FtpTestRun.Zakoncz(t);
            bridge.SendFtpMark(o.ftpW, o.valid);
            Pokaz(1, 0, 0f);
        }

        /// <summary>ZAKOŃCZ TEST: kończy test (jeśli trwa) i jazdę; wynik pokazuje panel po wyniku jazdy.</summary>
        public void UiFinishNow()
        {
            if (!FtpTestRun.Active) return;
            if (FtpTestRun.EndSec < 0f) Koniec(ostatnieT);
            bridge.SendAbort();
        }

        void Wynik(BridgeMsg m)
        {
            if (!FtpTestRun.Active) return;
            if (FtpTestRun.EndSec < 0f) Koniec(ostatnieT);
            FtpTestRun.Active = false;
            panel.SetActive(false);
            result.ShowOutcome(FtpTestRun.LastOutcome);
        }

        /// <summary>Podgląd stanu (0 ostrzeżenie, 1 koniec testu) do zrzutów.</summary>
        public void DebugPreview(int state)
        {
            Pokaz(state, Mathf.RoundToInt(OdmowaPo), WorkoutRun.TargetAt(ostatnieT));
        }
    }
}
