using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace GarvoRia
{
    /// Radio w jezdzie: gra wbudowane utwory (Resources/RadioTracks) i pliki z folderu
    /// Muzyka › GarvoRia Radio. Przycisk ON/OFF ze znacznikiem 18+, suwak glosnosci.
    /// Argument -garvoria-radiotest wymusza ON.
    public class RideRadio : MonoBehaviour
    {
        /// <summary>
        /// PlayerPrefs key for the ON/OFF state, stored as 1 or 0; Awake reads it, and UiToggle and
        /// a run of failed loads write it.
        /// </summary>
        public const string KeyOn = "liga.radioOn";
        /// <summary>
        /// PlayerPrefs key for the slider volume; it is saved on every slider change and clamped to
        /// 0..1 when read back.
        /// </summary>
        public const string KeyVol = "liga.radioVol";
        public const float DefaultVol = 0.6f;
        /// <summary>
        /// Seconds that a ShowInfo message stays visible, counted in unscaled time.
        /// </summary>
        const float HintSec = 4f;

        public MainMenuController menu;
        public AudioSource source;
        [Tooltip("Czas przejscia glosnosci przy wejsciu/wyjsciu z jazdy [s]")]
        public float fadeSec = 0.8f;
        [Tooltip("Napis RADIO na przycisku - kolor pokazuje stan ON/OFF")]
        public TMP_Text btnText;
        /// Ciemne pole przycisku — dostaje znacznik 18+ w prawym górnym rogu.
        public Image btnBg;
        [Tooltip("Pasek nad przyciskami: tytul utworu / podpowiedz o folderze (4 s)")]
        public TMP_Text infoText;
        public Slider slider;
        public TMP_Text valueText;

        public const bool ButtonEnabled = true;

        /// Nazwa obiektu odznaki wieku — stała, by ponowne wywołanie nie budowało
        /// kilku kopii naraz; powtórka tylko doczepia istniejącą.
        public const string AgeBadgeName = "Age18";
        /// Wysokosc znacznika jako czesc wysokosci przycisku.
        const float AgeBadgeH = 0.30f;

        /// <summary>
        /// Full paths of the player's audio files, sorted case-insensitively; a file is left out
        /// when a built-in clip has the same name, so no track appears twice.
        /// </summary>
        readonly List<string> files = new List<string>();
        AudioClip[] builtIn = new AudioClip[0]; // wbudowane w build (Resources/RadioTracks), ida PIERWSZE
        readonly List<int> order = new List<int>(); // 0..N-1, indeksy >= builtIn.Length -> pliki z folderu
        /// <summary>
        /// Position in order of the current track; -1 means nothing has been taken yet, because
        /// LoadNext increments before reading.
        /// </summary>
        int orderPos = -1;
        System.Random rng = new System.Random(Environment.TickCount);

        int TrackCount { get => builtIn.Length + files.Count; }
        bool on;
        float vol;
        float current;       // 0..1 - przejscie miedzy radiem a menu
        bool clipStarted;    // clip gral i source.isPlaying spadlo -> koniec utworu
        bool clipOwned;      // true = clip zrobiony z pliku (destroy przy wymianie)
        /// <summary>
        /// Set while LoadNext runs, so Update does not start a second load while a file request is
        /// still pending.
        /// </summary>
        bool loading;
        /// <summary>
        /// Consecutive failed file loads; reset after any successful load and when the radio is
        /// switched on.
        /// </summary>
        int failStreak;
        /// <summary>
        /// Unscaled time after which Update hides infoText.
        /// </summary>
        float infoUntil;

        static readonly Color OnColor = new Color(0.792f, 0.965f, 0.012f);
        static readonly Color OffColor = HudSkin.Label;

        /// Argument wiersza polecen -garvoria-radiotest wymusza wlaczone radio.
        static readonly bool RadioTest = Array.IndexOf(Environment.GetCommandLineArgs(),
            "-garvoria-radiotest") >= 0;

        /// <summary>
        /// Computed again on every read, so each rescan uses the current Music folder path.
        /// </summary>
        public static string RadioDir
        {
            get
            {
                string music = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                // Falls back to a Music folder under the home folder when the platform reports
                // no Music folder.
                if (string.IsNullOrEmpty(music))
                    music = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Music");
                return Path.Combine(music, "GarvoRia Radio");
            }
        }

        /// <summary>
        /// The order matters: built-in clips must be loaded before Rescan, because Rescan drops
        /// folder files whose names match built-in clips.
        /// </summary>
        void Awake()
        {
            on = PlayerPrefs.GetInt(KeyOn, 0) == 1 || RadioTest;
            vol = Mathf.Clamp01(PlayerPrefs.GetFloat(KeyVol, DefaultVol));

            EnsureAgeBadge();
            if (source == null) source = GetComponent<AudioSource>();
            if (source != null)
            {
                source.loop = false;
                source.playOnAwake = false;
                source.spatialBlend = 0f;
                // Starts silent; Update raises the volume along the fade curve once the radio
                // should be heard.
                source.volume = 0f;
            }
            if (menu == null) menu = FindFirstObjectByType<MainMenuController>();
            if (slider != null)
            {
                // Sets the saved value before the listener is added, so OnSlider does not fire at
                // startup and save the value again.
                slider.SetValueWithoutNotify(vol);
                slider.onValueChanged.AddListener(OnSlider);
            }

            // A failure here is only logged; Rescan checks Directory.Exists, so the playlist then
            // holds only built-in clips.
            try { Directory.CreateDirectory(RadioDir); }
            catch (Exception e) { Debug.LogWarning("[radio] nie mogę utworzyć folderu: " + e.Message); }

            builtIn = Resources.LoadAll<AudioClip>("RadioTracks") ?? new AudioClip[0];
            // Sorting by name gives the built-in indices a fixed meaning; playback order still
            // comes from the shuffled order list.
            Array.Sort(builtIn, (a, b) => string.Compare(a.name, b.name, StringComparison.OrdinalIgnoreCase));
            Debug.Log($"[radio] wbudowane utwory: {builtIn.Length}");

            Rescan();

            RefreshButton();
            RefreshValueText();
            if (infoText != null) infoText.gameObject.SetActive(false);
            if (RadioTest) Debug.Log($"[radio] TEST: wbudowane {builtIn.Length} + gracza {files.Count}, ON wymuszone");
        }

        /// <summary>
        /// Only stores the volume; Update applies it to the source on the next frame, through the
        /// fade factor.
        /// </summary>
        void OnSlider(float v)
        {
            vol = Mathf.Clamp01(v);
            PlayerPrefs.SetFloat(KeyVol, vol);
            PlayerPrefs.Save();
            RefreshValueText();
        }

        // ------------------------------------------------------------------
        // ZNACZNIK 18+ NA PRZYCISKU RADIO
        // ------------------------------------------------------------------
        // Pill przyklejony do prawego GORNEGO rogu karty.
        RectTransform badge;
        TMP_Text badgeText;
        /// Wysokosc karty, dla ktorej liczony jest rozmiar.
        float badgeForH = -1f;

        /// Znacznik 18+: ten sam sprite i Image.Type co tlo przycisku, jasne tlo,
        /// ciemny napis; wymiar liczony z wysokosci przycisku i zaokraglony.
        void EnsureAgeBadge()
        {
            if (btnBg == null) return;
            RectTransform host = btnBg.transform as RectTransform;
            if (host == null) return;

            // Reuses a badge that is already a child of the button, so calling this again does not
            // add a second copy.
            RectTransform existing = host.Find(AgeBadgeName) as RectTransform;
            if (existing != null)
            {
                badge = existing;
                badgeText = existing.GetComponentInChildren<TMP_Text>(true);
                FitAgeBadge();
                return;
            }

            GameObject go = new GameObject(AgeBadgeName, typeof(RectTransform), typeof(Image));
            go.transform.SetParent(host, false);
            badge = (RectTransform)go.transform;
            // Both anchors sit at the top-right corner, and the pivot there makes the negative
            // anchoredPosition set in FitAgeBadge move the badge inward.
            badge.anchorMin = badge.anchorMax = new Vector2(1f, 1f); // prawy gorny rog
            badge.pivot = new Vector2(1f, 1f);                       // rosnie w srodek przycisku

            Image img = go.GetComponent<Image>();
            img.sprite = btnBg.sprite;
            img.type = btnBg.type;
            img.pixelsPerUnitMultiplier = 1.6f;
            img.color = new Color(0.95f, 0.96f, 0.97f, 0.96f);
            img.raycastTarget = false; // nie kradnij klikniec przyciskowi

            // The text child is stretched to fill the badge, so the label follows any size
            // FitAgeBadge sets.
            GameObject t = new GameObject("Txt", typeof(RectTransform));
            t.transform.SetParent(badge, false);
            RectTransform tr = (RectTransform)t.transform;
            tr.anchorMin = Vector2.zero;
            tr.anchorMax = Vector2.one;
            tr.offsetMin = Vector2.zero;
            tr.offsetMax = Vector2.zero;

            badgeText = t.AddComponent<TextMeshProUGUI>();
            if (btnText != null) badgeText.font = btnText.font; // ten sam font co "RADIO"
            badgeText.text = "18+";
            badgeText.fontStyle = FontStyles.Bold;
            badgeText.alignment = TextAlignmentOptions.Center;
            badgeText.color = new Color(0.07f, 0.08f, 0.09f, 1f);
            badgeText.characterSpacing = 0f;
            badgeText.raycastTarget = false;
            badgeText.textWrappingMode = TextWrappingModes.NoWrap;

            FitAgeBadge();
        }

        /// Przeliczenie rozmiaru, gdy zmieni sie wysokosc przycisku —
        /// w Awake przycisk moze miec jeszcze wysokosc 0.
        void FitAgeBadge()
        {
            if (badge == null || btnBg == null) return;
            // sizeDelta.y equals the button height only when the button's vertical anchors
            // coincide.
            float btnH = btnBg.transform.GetComponent<RectTransform>().sizeDelta.y;
            // badgeForH starts at -1, so the first real height always triggers a resize; changes
            // under half a unit are skipped, which keeps the call from Update cheap.
            if (Mathf.Abs(btnH - badgeForH) < 0.5f) return;
            badgeForH = btnH;
            // Example: a button 100 high gives h = 30, width Round(57) = 57, an inset of 7 from
            // the top and right, and a font size of Round(19.8) = 20.
            float h = Mathf.Round(btnH * AgeBadgeH);
            badge.sizeDelta = new Vector2(Mathf.Round(h * 1.9f), h);
            badge.anchoredPosition = new Vector2(
                -Mathf.Round(btnH * 0.07f),
                -Mathf.Round(btnH * 0.07f));
            if (badgeText != null) badgeText.fontSize = Mathf.Round(h * 0.66f);
        }

        void RefreshValueText()
        {
            // A volume of 0.001 or less shows the off label; otherwise it shows a rounded percent,
            // for example 0.6 shows "60%".
            if (valueText != null)
                valueText.text = vol <= 0.001f
                    ? "WYŁ."
                    : Mathf.RoundToInt(vol * 100f).ToString() + "%";
        }

        void RefreshButton()
        {
            if (btnText != null) btnText.color = on ? OnColor : OffColor;
            // ON = niebieski z palety HUD, OFF = ciemny granat.
            if (btnBg != null)
                btnBg.color = on
                    ? new Color(HudSkin.Blue.r, HudSkin.Blue.g, HudSkin.Blue.b, 0.92f)
                    : new Color(HudSkin.NavyLight.r, HudSkin.NavyLight.g, HudSkin.NavyLight.b, 0.92f);
        }

        // ------------------------------------------------------------------
        // PLAYLISTA
        // ------------------------------------------------------------------
        void Rescan()
        {
            // Rebuilds the folder list, then reshuffles; the shuffle sets orderPos back to -1, so
            // every rescan starts a new round of the playlist.
            files.Clear();
            try
            {
                if (Directory.Exists(RadioDir))
                {
                    // Directory.GetFiles without a search option lists only the top folder, so
                    // subfolders are not scanned.
                    foreach (var p in Directory.GetFiles(RadioDir))
                    {
                        string ext = Path.GetExtension(p).ToLowerInvariant();
                        // The extension check ignores case; only .mp3, .wav and .ogg get in, and
                        // LoadNext picks the decoder from the same extensions.
                        if (ext != ".mp3" && ext != ".wav" && ext != ".ogg") continue;
                        string fileName = Path.GetFileNameWithoutExtension(p);
                        bool dup = false;
                        for (int i = 0; i < builtIn.Length; i++)
                            if (builtIn[i] != null && string.Equals(builtIn[i].name, fileName, StringComparison.OrdinalIgnoreCase))
                            { dup = true; break; }
                        if (!dup) files.Add(p);
                    }
                }
            }
            catch (Exception e) { Debug.LogWarning("[radio] skan folderu: " + e.Message); }
            files.Sort(StringComparer.OrdinalIgnoreCase);
            Reshuffle();
            Debug.Log($"[radio] playlista: {builtIn.Length} wbudowanych + {files.Count} z folderu {RadioDir}");
        }

        /// Losowa kolejnosc indeksow 0..TrackCount-1: najpierw wbudowane, potem pliki z folderu.
        void Reshuffle()
        {
            // Fisher–Yates shuffle over all indices. Example with 3 tracks: order starts as
            // [0,1,2], index 2 swaps with a random j in 0..2, then index 1 swaps with a j in 0..1.
            order.Clear();
            for (int i = 0; i < TrackCount; i++) order.Add(i);
            for (int i = order.Count - 1; i > 0; i--)
            {
                int j = rng.Next(i + 1);
                int t = order[i]; order[i] = order[j]; order[j] = t;
            }
            // Set to -1 so the next LoadNext takes order[0].
            orderPos = -1;
        }

        // ------------------------------------------------------------------
        // PRZELACZANIE
        // ------------------------------------------------------------------
        public void UiToggle()
        {
            on = !on;
            PlayerPrefs.SetInt(KeyOn, on ? 1 : 0);
            PlayerPrefs.Save();
            if (on)
            {
                // Rescans on every switch-on, so files added while the game runs are picked up,
                // and the playlist is reshuffled.
                Rescan(); // przy wlaczeniu sprawdz folder (mogles dopiero co wrzucic)
                failStreak = 0;
                // With no tracks at all the switch is turned back off and saved as 0, and the hint
                // tells where to put files.
                if (TrackCount == 0)
                {
                    on = false;
                    PlayerPrefs.SetInt(KeyOn, 0);
                    ShowInfo("RADIO: WRZUĆ MP3 DO  MUZYKA › GARVORIA RADIO");
                    Debug.Log("[radio] brak utworów — folder: " + RadioDir);
                }
            }
            else
            {
                // Switching off drops the current clip, so the next switch-on starts with a new
                // track instead of resuming.
                StopClip();
            }
            RefreshButton();
        }

        /// <summary>
        /// The clip is detached from the source before it is destroyed. Only clips loaded from
        /// files are destroyed, because built-in clips are Resources assets that are used again.
        /// </summary>
        void StopClip()
        {
            if (source == null) return;
            source.Stop();
            AudioClip old = source.clip;
            source.clip = null;
            clipStarted = false;
            if (old != null && clipOwned) Destroy(old);
            clipOwned = false;
        }

        void ShowInfo(string msg)
        {
            if (infoText == null) return;
            infoText.text = msg;
            infoText.gameObject.SetActive(true);
            // Unscaled time keeps the hint's timer running even when the time scale is 0.
            infoUntil = Time.unscaledTime + HintSec;
        }

        /// Radio gra TYLKO w jezdzie (canvas HUD widoczny); w menu jest wyciszone.
        bool InRideUi()
        {
            // Without a menu controller the radio counts as outside a ride, so it never becomes
            // audible.
            if (menu == null) return false;
            return menu.hudCanvas != null && menu.hudCanvas.activeInHierarchy;
        }

        // ------------------------------------------------------------------
        // GRA
        // ------------------------------------------------------------------
        void Update()
        {
            // Runs every frame because the button height can still be 0 in Awake and change later;
            // FitAgeBadge returns early when the height has not changed.
            if (badge != null) FitAgeBadge();

            if (infoText != null && infoText.gameObject.activeSelf
                && Time.unscaledTime >= infoUntil)
                infoText.gameObject.SetActive(false);

            if (source == null) return;

            // current moves toward 1 only when the radio is on and the ride HUD is shown. Example:
            // with fadeSec 0.8 and a 0.016 s frame the step is 0.02, so a full fade takes 40
            // frames; fadeSec 0.01 or less switches at once.
            float target = (on && InRideUi()) ? 1f : 0f;
            float step = fadeSec > 0.01f ? Time.unscaledDeltaTime / fadeSec : 1f;
            current = Mathf.MoveTowards(current, target, step);
            // krzywa kwadratowa przejscia glosnosci
            source.volume = vol * current * current;

            // Pauses instead of stopping, so the track keeps its position through menu visits and
            // a zero volume.
            if (!on || current <= 0.001f || vol <= 0.001f)
            {
                if (source.isPlaying) source.Pause();
                return;
            }

            if (loading || TrackCount == 0) return;

            // An empty source means nothing is loaded yet, or the last load failed or was skipped,
            // so the next track is requested.
            if (source.clip == null)
            {
                StartCoroutine(LoadNext());
                return;
            }
            if (!source.isPlaying)
            {
                // Po pauzie (wyciszenie) wznow od tej samej pozycji.
                if (source.time > 0.05f)
                {
                    source.UnPause();
                    return;
                }
                // The position is at or near the start, so a clip already marked as started is
                // treated as finished and the next track is loaded.
                if (clipStarted)
                {
                    StopClip();
                    StartCoroutine(LoadNext());
                    return;
                }
                // Plays from the start a clip that is loaded but was never marked as started.
                source.Play();
            }
        }

        /// <summary>
        /// A coroutine that advances through order and loads one track. Built-in clips start at
        /// once; a folder file is requested and started when its request completes. Every exit
        /// clears loading.
        /// </summary>
        IEnumerator LoadNext()
        {
            loading = true;
            orderPos++;
            // Reaching the end of a round reshuffles and starts again at 0.
            if (orderPos >= order.Count) { Reshuffle(); orderPos = 0; }

            // Only after the reshuffle can order be empty, which happens when TrackCount is 0.
            if (TrackCount == 0) { loading = false; yield break; }
            int n = order[orderPos];

            // --- WBUDOWANY UTWOR (Resources/RadioTracks) ---
            if (n < builtIn.Length)
            {
                AudioClip clip = builtIn[n];
                // A missing clip is skipped; the source stays empty, so Update calls LoadNext
                // again and the next index is taken.
                if (clip == null) { loading = false; yield break; }
                failStreak = 0;
                StopClip();
                source.clip = clip; clipOwned = false;
                source.time = 0f; source.Play(); clipStarted = true;
                Debug.Log($"[radio] gra (wbudowany): {clip.name} ({clip.length:F0} s, {orderPos + 1}/{order.Count})");
                loading = false; yield break;
            }

            // --- UTWOR Z FOLDERU MUZYKA ---
            string path = files[n - builtIn.Length];
            // MPEG is the default, which covers .mp3; .wav and .ogg choose their own decoders.
            AudioType t = AudioType.MPEG;
            string fileExt = Path.GetExtension(path).ToLowerInvariant();
            if (fileExt == ".wav") t = AudioType.WAV;
            else if (fileExt == ".ogg") t = AudioType.OGGVORBIS;

            // Uri.AbsoluteUri turns the local path into an escaped file URI, and the using block
            // disposes the request on every path out.
            using (UnityWebRequest req = UnityWebRequestMultimedia.GetAudioClip(new Uri(path).AbsoluteUri, t))
            {
                yield return req.SendWebRequest();
                if (req.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogWarning($"[radio] nie zagram {Path.GetFileName(path)}: {req.error}");
                    loading = false;
                    // The threshold is max(3, TrackCount): 2 tracks allow 3 failures in a row, 10
                    // tracks allow 10, which is one full round.
                    if (++failStreak >= Mathf.Max(3, TrackCount))
                    {
                        on = false;
                        PlayerPrefs.SetInt(KeyOn, 0);
                        RefreshButton();
                        ShowInfo("RADIO: NIE MOGĘ ODCZYTAĆ PLIKÓW");
                    }
                    yield break;
                }
                // Returns null when no clip could be built from the response; that case is skipped
                // like a missing built-in clip.
                AudioClip clip = DownloadHandlerAudioClip.GetContent(req);
                if (clip == null) { loading = false; yield break; }
                failStreak = 0;
                // The clip takes the file name without its extension, which is the name shown in
                // the log.
                clip.name = Path.GetFileNameWithoutExtension(path);
                StopClip();
                // Marked as owned, so StopClip destroys this clip when it is replaced or when the
                // radio is switched off.
                source.clip = clip; clipOwned = true;
                source.time = 0f; source.Play(); clipStarted = true;
                Debug.Log($"[radio] gra: {clip.name} ({clip.length:F0} s, {orderPos + 1}/{order.Count})");
            }
            loading = false;
        }
    }
}
