/*
 * Shows a profile card for the Strava account link, fed by a status endpoint reached through
 * BridgeClient.SendWpApi. Ensure attaches the component, clones a template card once and calls
 * Refresh; each status reply goes through Apply, which keeps, hides or shows the card and picks
 * texts in ApplyLabels. A click posts to the link endpoint, opens the returned page with
 * LigaSafari.Open and, when not yet connected, polls Refresh in real time until a connected status
 * arrives or five minutes pass. LateUpdate re-lays the card out when its size changes, switching
 * between side-by-side and stacked arrangements and to shorter texts when space is low.
 */
using System;
using System.Collections;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>Kafelek Strava w profilu: stan połączenia konta i przycisk łączenia / zarządzania.</summary>
    public class StravaTile : MonoBehaviour
    {
        public const string CardName = "CardStrava";
        public const float DeskW = 520f;
        public const float DeskH = 212f;
        public const float MinStackH = 144f;
        /// <summary>
        /// Cards at least this wide put the button to the right of the status text; narrower cards
        /// stack the button below it.
        /// </summary>
        public const float RowMinW = 560f;
        public const float RowH = 132f;
        private const string StatusPath = "/ride/strava/status";
        private const string LinkPath = "/ride/strava/link";
        private const string UrlPrefix = "https://ride.example/ride-strava/";
        private const float Pad = 24f;
        private const float Top = 56f;
        private const float Gap = 16f;
        /// <summary>
        /// Poll interval and poll window are both in real seconds, so a paused timescale does not
        /// slow the check; 300 / 3 gives at most about a hundred Refresh calls per connect attempt.
        /// </summary>
        private const float PollSec = 3f;
        private const float PollMaxSec = 300f;

        /// <summary>&gt;0 pomija WP i rysuje kartę „w pełni”;
        /// 2 ⇒ od razu stan połączony.</summary>
        public static int DebugShot;

        /// <summary>
        /// Filled by JsonUtility from the status reply; Refresh passes it on only when both ok and
        /// allowed are true, otherwise Apply receives null.
        /// </summary>
        [Serializable] private class StatusMsg
        {
            public bool ok;
            public bool allowed;
            public bool ready;
            public bool connected;
            public string athlete;
            public bool auto;            // sync automatyczny
        }
        /// <summary>
        /// Filled from the link reply; OnClick uses url only when ok is true and the url begins
        /// with UrlPrefix, and code and message are not read here.
        /// </summary>
        [Serializable] private class LinkMsg
        {
            public bool ok;
            public string url;          // strona połączenia ze Stravą
            public string code;         // krótki ręczny kod
            public string message;
        }

        /// <summary>
        /// Static, so a single card exists at a time no matter how many hosts call Ensure; Build
        /// does nothing while it is non-null.
        /// </summary>
        public static RectTransform Card { get; private set; }
        public static bool CardVisible
        {
            get { return Card != null && Card.gameObject.activeSelf; }
        }
        /// <summary>
        /// Uses the same height rule as IntervalsIcuTile so the two cards size alike in the profile
        /// stack.
        /// </summary>
        public static float HeightFor(float w) { return IntervalsIcuTile.HeightFor(w); }

        private static bool Phone { get { return UiCzytelnosc.Phone; } }
        private static float BtnH { get { return Phone ? 44f : 48f; } }

        private BridgeClient bridge;
        private RectTransform statusRt, btnRt;
        private TMPro.TMP_Text statusT, btnLbl;
        private UnityEngine.UI.Button btn;
        private StatusMsg st;                 // ostatnio zsynchronizowany stan
        private bool asking;
        private bool waiting;                 // czekamy na powrót ze strony Stravy
        private Coroutine pollCo;

        /// <summary>
        /// Returns null for a null host; otherwise reuses or adds the component, rebinds the bridge
        /// and starts a status request, so repeated calls just refresh.
        /// </summary>
        public static StravaTile Ensure(RectTransform host, RectTransform template, BridgeClient bridge)
        {
            if (host == null) return null;
            StravaTile t = host.GetComponent<StravaTile>();
            if (t == null) t = host.gameObject.AddComponent<StravaTile>();
            t.bridge = bridge;
            t.Build(template);
            t.Refresh();
            return t;
        }

        /// <summary>Karta powstaje z kopii wzorcowej karty: zostaje tło i nagłówek, reszta jest budowana od nowa.</summary>
        private void Build(RectTransform template)
        {
            // Unity's overloaded null check makes a destroyed card compare as null here, so it is
            // built again on the next call.
            if (Card != null || template == null) return;
            GameObject go = Instantiate(template.gameObject, template.parent, false);
            go.name = CardName;
            // Starts hidden; Apply shows it only after a usable status.
            go.SetActive(false);
            // Walks children backward while destroying them and keeps only Bg, Head and HeadMark
            // from the template.
            for (int i = go.transform.childCount - 1; i >= 0; i--)
            {
                Transform ch = go.transform.GetChild(i);
                if (ch.name == "Bg" || ch.name == "Head" || ch.name == "HeadMark") continue;
                Destroy(ch.gameObject);
            }
            Card = (RectTransform)go.transform;
            // Top-left anchor and pivot let the profile screen place the card by its top-left
            // corner.
            Card.anchorMin = Card.anchorMax = Card.pivot = new Vector2(0f, 1f);

            TMPro.TMP_Text head = Card.Find("Head") != null
                ? Card.Find("Head").GetComponent<TMPro.TMP_Text>() : null;
            if (head != null) head.text = "STRAVA";

            statusT = EventUi.Text(Card, "StravaStatus", "",
                Phone ? Gap : 15f, HudSkin.Text2, UiRuntimeFonts.Body,
                TMPro.TextAlignmentOptions.TopLeft, true);
            EventUi.Ellipsis(statusT);
            statusT.lineSpacing = 4f;
            statusRt = statusT.rectTransform;
            statusRt.anchorMin = statusRt.anchorMax = statusRt.pivot = new Vector2(0f, 1f);
            UiCzytelnosc.SkipBoost(statusT);

            btn = EventUi.Button(Card, "BtnStrava", "POŁĄCZ", EventUi.BtnStyle.Primary,
                new UnityEngine.Events.UnityAction(OnClick), out btnLbl,
                Phone ? 18f : 17f, 12f);
            btnRt = (RectTransform)btn.transform;
            UiCzytelnosc.SkipBoost(btnLbl);

            // force lays out even when the size already matches lastSize.
            LayoutInside(true);
        }

        /// <summary>Po włączeniu odświeża stan i nasłuchuje zamknięcia przeglądarki wbudowanej.</summary>
        private void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable keeps exactly one handler per
            // enabled component.
            LigaSafari.Dismissed += OnSafariDismissed;
            if (Card != null)
                Refresh();
        }

        private void OnDisable()
        {
            LigaSafari.Dismissed -= OnSafariDismissed;
            // Stopping the poll and clearing waiting means a re-enabled card starts in its plain
            // state and a later connected status will not close the page.
            StopPoll();
            waiting = false;
        }

        /// <summary>Po powrocie do gry (fokus) stan jest odświeżany.</summary>
        private void OnApplicationFocus(bool focus)
        {
            // Regaining focus, for example after leaving for the connect page, triggers a fresh
            // status check that may find the account connected.
            if (focus && isActiveAndEnabled && Card != null)
                Refresh();
        }

        private void OnSafariDismissed()
        {
            if (isActiveAndEnabled)
                Refresh();
        }

        // ---- stan ---------------------------------------------------------

        /// <summary>Bieżący stan z WP; karta schodzi, gdy WP jej nie udostępnia.
        /// Przy chwilowym błędzie serwera nie rusza już wyświetlonej karty.</summary>
        public void Refresh()
        {
            // With DebugShot set, a fixed status is applied with code 200 and no request is sent;
            // DebugShot 2 yields the connected view.
            if (DebugShot > 0)
            {
                Apply(new StatusMsg { ok = true, allowed = true, ready = true, connected = DebugShot == 2, auto = true }, 200);
                return;
            }
            // asking blocks overlapping requests, so poll ticks that land while a reply is pending
            // are dropped.
            if (bridge == null || asking) return;
            asking = true;
            bridge.SendWpApi("GET", StatusPath, null, delegate (int code, string body)
            {
                asking = false;
                StatusMsg m = null;
                // Any non-200 code or unparsable body leaves m null; a 200 reply with ok or
                // allowed false is also turned into null before Apply.
                if (code == 200) { try { m = JsonUtility.FromJson<StatusMsg>(body); } catch (Exception) { m = null; } }
                Apply(m != null && m.ok && m.allowed ? m : null, code);
            });
        }

        private void Apply(StatusMsg m, int code)
        {
            // With a card already shown, a null status with code 0 or 500 and above keeps the old
            // state, while a definite answer such as 403, or 200 with allowed=false, hides it;
            // with nothing shown, null just keeps it hidden.
            if (m == null && st != null)
            {
                // Chwilowa przerwa (brak sieci, błąd serwera) nie chowa karty.
                if (code == 0 || code >= 500) return;
            }

            bool wasShown = st != null;
            st = m;
            if (Card == null) return;
            if (Card.gameObject.activeSelf != (st != null))
            {
                Card.gameObject.SetActive(st != null);
                // Resetting lastSize makes the next LateUpdate relayout even if the rect size did
                // not change.
                lastSize = new Vector2(-1f, -1f);     // wymuś relayout
                OnVisibilityChanged();
            }
            if (st == null)
            {
                StopPoll();
                waiting = false;
                if (wasShown) Debug.Log("[strava] karta schowana (HTTP " + code + ")");
                return;
            }
            if (!wasShown) Debug.Log("[strava] karta: ready=" + st.ready + " connected=" + st.connected);

            // Połączenie potwierdzone po stronie WP ⇒ zamknij stronę połączenia.
            if (st.connected && waiting)
            {
                // Only reached when this client opened the connect page; a connected status from a
                // plain refresh leaves LigaSafari untouched.
                waiting = false;
                StopPoll();
                LigaSafari.Close();
                Debug.Log("[strava] połączono ze Stravą");
            }
            ApplyLabels();
        }

        /// <summary>Kafelek znika/wraca ⇒ stos kart profilu dostaje nowy układ
        /// (RelayoutCards).</summary>
        private static void OnVisibilityChanged()
        {
            // Looks up the first ProfileScreen in the scene on each visibility change; with none
            // present nothing is relaid.
            ProfileScreen ps = UnityEngine.Object.FindFirstObjectByType<ProfileScreen>();
            if (ps != null) ps.RelayoutCards();
        }

        private void ApplyLabels()
        {
            if (st == null || btnLbl == null) return;
            bool running = DyscyplinaGry.Bieganie;
            // Checks run in fixed order: connected, then not ready, then waiting, then the default
            // connect offer, so a connected account wins even while waiting.
            if (st.connected)
            {
                string mode = st.auto
                    ? (running ? "Biegi lecą same na Stravę zaraz po mecie." : "Jazdy lecą same na Stravę zaraz po mecie.")
                    : (running ? "Automatyczna wysyłka jest wyłączona, biegi wyślesz ze strony."
                               : "Automatyczna wysyłka jest wyłączona, jazdy wyślesz ze strony.");
                // compact is set by LayoutInside when the status box is under 42 units tall and
                // swaps in the short texts.
                SetStatus(compact ? (st.auto ? "Połączono ze Stravą." : "Połączono, wysyłka wyłączona.")
                                  : "Połączono. " + mode);
                SetBtn("ZARZĄDZAJ", EventUi.BtnStyle.Ghost, true);
                return;
            }
            if (!st.ready)
            {
                SetStatus(compact ? "Połączenie już wkrótce." : "Połączenie ze Stravą będzie dostępne wkrótce.");
                // The button is disabled while not ready, and OnClick ignores this state anyway.
                SetBtn("WKRÓTCE", EventUi.BtnStyle.Ghost, false);
                return;
            }
            if (waiting)
            {
                SetStatus(compact ? "Potwierdź na stronie i wróć do gry." : "Na stronie kliknij Connect with Strava, potwierdź i wróć do gry.");
                SetBtn("CZEKAM…", EventUi.BtnStyle.Ghost, true);
                return;
            }
            if (running)
                SetStatus(compact ? "Biegi same na Stravie." : "Połącz konto, a biegi same trafią na Stravę zaraz po mecie.");
            else
                SetStatus(compact ? "Jazdy same na Stravie." : "Połącz konto, a jazdy same trafią na Stravę zaraz po mecie.");
            SetBtn("POŁĄCZ", EventUi.BtnStyle.Primary, true);
        }

        private void SetStatus(string s) { if (statusT != null) statusT.text = s; }

        private void SetBtn(string label, EventUi.BtnStyle style, bool on)
        {
            if (btnLbl != null) btnLbl.text = label;
            EventUi.Restyle(btn, style, on);
        }

        // ---- połączenie ---------------------------------------------------

        /// <summary>Pobiera adres strony połączenia i otwiera ją w przeglądarce wbudowanej.
        /// Przy łączeniu status jest sprawdzany co 3 s do pięciu minut.</summary>
        private void OnClick()
        {
            // Ignores clicks in debug mode, without a bridge or before any status arrived; with
            // neither ready nor connected there is no page to open.
            if (DebugShot > 0 || bridge == null || st == null) return;
            if (!st.ready && !st.connected) return;
            // A connected account gets the same link endpoint as a management page, but without
            // waiting or polling.
            bool connect = !st.connected;
            // Disables the button until the reply arrives, so a second click cannot send another
            // request.
            SetBtn("OTWIERAM…", EventUi.BtnStyle.Ghost, false);
            bridge.SendWpApi("POST", LinkPath, "{}", delegate (int code, string body)
            {
                LinkMsg m = null;
                if (code == 200) { try { m = JsonUtility.FromJson<LinkMsg>(body); } catch (Exception) { m = null; } }
                // Only a url starting with UrlPrefix is opened; a failed parse, an empty url or
                // any other address ends in the retry state.
                if (m == null || !m.ok || string.IsNullOrEmpty(m.url) || !m.url.StartsWith(UrlPrefix, StringComparison.Ordinal))
                {
                    // The logged body is cut to its first 160 characters.
                    Debug.LogWarning("[strava] link: HTTP " + code + " " + (body != null && body.Length > 160 ? body.Substring(0, 160) : body));
                    SetStatus("Nie udało się otworzyć strony połączenia ze Stravą. Spróbuj jeszcze raz.");
                    SetBtn("SPRÓBUJ PONOWNIE", EventUi.BtnStyle.Primary, true);
                    return;
                }
                Debug.Log("[strava] otwieram stronę połączenia (" + (connect ? "połączenie" : "zarządzanie") + ")");
                LigaSafari.Open(m.url);
                if (connect) { waiting = true; StartPoll(); }
                // Relabels after opening: CZEKAM… while waiting, otherwise the connected labels
                // re-enable the button disabled above.
                ApplyLabels();
            });
        }

        private void StartPoll()
        {
            // Stopping first means a repeated connect restarts the five-minute window instead of
            // running two loops.
            StopPoll();
            pollCo = StartCoroutine(CoPoll());
        }

        private void StopPoll()
        {
            if (pollCo == null) return;
            StopCoroutine(pollCo);
            pollCo = null;
        }

        private IEnumerator CoPoll()
        {
            // The deadline is fixed at start; each pass waits 3 s and refreshes, and the loop ends
            // when Apply clears waiting on a connected status or the deadline passes.
            float until = Time.unscaledTime + PollMaxSec;
            while (waiting && Time.unscaledTime < until)
            {
                yield return new WaitForSecondsRealtime(PollSec);
                Refresh();
            }
            // Clearing the handle before the timeout branch keeps a later StopPoll from stopping a
            // finished coroutine.
            pollCo = null;
            if (waiting)
            {
                // The card stays usable and ApplyLabels returns it to the POŁĄCZ offer.
                waiting = false; // timeout — karta dalej działa, gracz wróci i sprawdzi
                ApplyLabels();
            }
        }

        // ---- układ --------------------------------------------------------

        private Vector2 lastSize = new Vector2(-1f, -1f);

        /// <summary>Szeroka karta: status w lewo, przycisk w prawo; wąska: przycisk pod statusem.</summary>
        private void LateUpdate() { LayoutInside(false); }

        /// <summary>
        /// Example on desktop: a 600×212 card gets a 240-wide button at the right and a status box
        /// 600−48−240−16 = 296 wide, 212−56−24+4 = 136 tall. A 400×144 card stacks: button min(352,
        /// 320) = 320 wide at bottom left, status height 144−56−4−16−48−10 = 10, raised to 22,
        /// under 42, so compact turns on.
        /// </summary>
        private void LayoutInside(bool force)
        {
            if (Card == null || statusRt == null || btnRt == null) return;
            Rect r = Card.rect;
            Vector2 sz = r.size;
            // Skips unless forced or the size changed, so the per-frame call from LateUpdate is
            // cheap.
            if (!force && sz == lastSize) return;
            lastSize = sz;
            float w = sz.x, h = sz.y;
            float bh = BtnH;
            if (w >= RowMinW)
            {
                float bw = 240f;
                btnRt.anchorMin = btnRt.anchorMax = btnRt.pivot = new Vector2(1f, 1f);
                btnRt.anchoredPosition = new Vector2(-Pad, -Top + 4f);
                btnRt.sizeDelta = new Vector2(bw, bh);
                statusRt.anchoredPosition = new Vector2(Pad, -Top);
                statusRt.sizeDelta = new Vector2(w - Pad * 2f - bw - Gap, Mathf.Max(Pad, h - Top - Pad + 4f));
            }
            else
            {
                float bw = Mathf.Min(w - Pad * 2f, 320f);
                btnRt.anchorMin = btnRt.anchorMax = btnRt.pivot = new Vector2(0f, 0f);
                btnRt.anchoredPosition = new Vector2(Pad, Gap);
                btnRt.sizeDelta = new Vector2(bw, bh);
                statusRt.anchoredPosition = new Vector2(Pad, -Top + 4f);
                statusRt.sizeDelta = new Vector2(w - Pad * 2f,
                    Mathf.Max(22f, h - Top - 4f - Gap - bh - 10f));
            }
            // Labels are rebuilt only when compact flips, not on every layout.
            bool c = statusRt.sizeDelta.y < 42f;
            if (c != compact)
            {
                compact = c;
                ApplyLabels();
            }
        }

        private bool compact;
    }
}
