/*
 * Places a Unity camera each frame according to a selectable mode, reading keyboard and mouse in
 * Update and moving the camera in LateUpdate. Update changes the mode and writes the manual orbit
 * offsets and distance, and LateUpdate reads them back when it builds the camera pose. Every
 * helper that needs rider data first calls RiderLean, which caches the RiderController found on
 * the target or its parents. Bliska and the orbit modes combine a turn yaw, a slope pitch and FOV,
 * and a speed effect. A static terrain list, refreshed every 3 s, supplies the ground floor clamps
 * and the test for being under terrain.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;

namespace GarvoRia
{
    /// Kamera wielotrybowa.
    /// - Follow: orbita za zawodnikiem — scroll = zoom, PRZECIĄGNIĘCIE lewym myszy = obrót
    ///   kamery wokół niego (360° jak w MyWhoosh), po krótkiej bezczynności wraca za plecy
    /// - Szeroka: pełny orbit (kamera może być z przodu)
    /// - POV: cockpit — z pozycji RIDERA, hamulce/kierownica wchodzą w kadr
    /// - Dron: filmowa orbita nad scenką
    /// - Flyover: tło menu głównego — przebitki drona z mapy
    /// - Bliska: tuż za kolarzem; Bok: stały dystans z boku zawodnika
    /// C = kolejny tryb, 1-5 = bezpośrednio.
    /// Pochylenie liczone z CZOŁA roweru (RiderController.GradeAheadPct).
    /// Przy prędkości punkt zaczepienia kamery opada o speedLowerMax (speedK z RiderController.SmoothSpeed) —
    /// dystans bez zmian, kamera bliżej asfaltu = tekstura jezdni pod kołem płynie szybciej.
    public class CameraRig : MonoBehaviour
    {
        /// <summary>
        /// The Flyover, Bliska and Bok members carry their own notes. SetMode and Awake replace
        /// Follow, Szeroka and Dron with Bliska, so those three persist only if the field is
        /// assigned directly.
        /// </summary>
        public enum Mode
        {
            Follow,
            Szeroka,
            POV,
            Dron,
            /// Tło menu: przebitki drona z mapy.
            Flyover,
            /// Tuż ZA kolarzem, nisko.
            Bliska,
            /// Bok, STAŁY dystans od zawodnika.
            Bok,
        }

        /// Tryby przełączane klawiszem C; wycofane wartości enumu ładują się jako Bliska (IsRetired).
        private static readonly Mode[] Cycle = { Mode.Bliska, Mode.POV };

        /// <summary>
        /// Transform the camera tracks in every mode except Flyover. Rider data is looked up on
        /// this transform or its parents.
        /// </summary>
        public Transform target;
        /// <summary>
        /// Road sampled by distance in Flyover. Flyover does nothing while this is null or has zero
        /// length.
        /// </summary>
        public RoadPath path;
        /// <summary>
        /// Public and serialized, so Awake normalizes an Inspector value that names a retired mode.
        /// </summary>
        public Mode mode;

        /// <summary>
        /// Not serialized, so it starts at 0 until code sets it. At 0 the slope pitch and FOV
        /// targets are zero and the grade is not queried.
        /// </summary>
        [NonSerialized]
        [Tooltip("Mnożnik PER TRASA, ustawiany przez RouteManager. 0 = efekt wyłączony (domyślnie dla map, których nikt jeszcze nie przejechał)")]
        public float slopeGain;

        /// <summary>
        /// Progress from 0 to 1 toward the start-line shot. It moves linearly, taking
        /// gridCamBlendSec for a full blend.
        /// </summary>
        private float gridK;
        /// <summary>
        /// Manual mouse-orbit offset in degrees. It is added to the behind-the-rider yaw and eased
        /// back to 0 after idle time.
        /// </summary>
        private float orbitYaw;
        /// <summary>
        /// Manual orbit pitch offset in degrees, clamped to -8..52 in Update.
        /// </summary>
        private float orbitPitch;
        /// <summary>
        /// Current camera distance for Bliska and the orbit modes. SetMode resets it and the scroll
        /// wheel scales it.
        /// </summary>
        private float dist;
        /// <summary>
        /// Current distance along the path for Flyover. It advances by flySpeed each second and is
        /// redrawn at random on each cut.
        /// </summary>
        private float flyD;
        /// <summary>
        /// Time.time of the next Flyover cut. Setting it to the current time forces a cut on the
        /// next LateUpdate.
        /// </summary>
        private float flyNextCutT;
        private Camera cam;
        /// <summary>
        /// Cached RiderController, valid for the transform stored in riderRefFor. RiderLean
        /// refreshes it whenever target changes.
        /// </summary>
        private RiderController riderRef;
        private Transform riderRefFor;
        /// <summary>
        /// Smoothed turn offset of the orbit yaw in degrees, produced by UpdateTurnYaw.
        /// </summary>
        private float turnYaw;
        /// <summary>
        /// Smoothed heading used as the base yaw in Bliska. When blYawInit is false the next frame
        /// snaps it to the rider's yaw.
        /// </summary>
        private float blYaw;
        private bool blYawInit;
        /// <summary>
        /// Slope and speed effect state. SnapSlope zeroes all five of these fields together.
        /// </summary>
        private float slopePitch;
        private float slopeFov;
        private float speedK;
        private float speedFov;
        private float gSlow;

        /// <summary>
        /// Depth in metres below the terrain surface at which a point counts as in a tunnel, as
        /// tested by PodTerenem.
        /// </summary>
        private const float TunelPodTerenemM = 2f;
        /// <summary>
        /// Seconds after the tunnel ends during which the orbit modes keep the height band clamp.
        /// </summary>
        private const float TunelWyjazdS = 1.5f;
        /// <summary>
        /// Height band of the camera relative to the target while in a tunnel. It replaces the
        /// terrain floor clamp.
        /// </summary>
        private const float TunelKamMinY = 0.35f;
        private const float TunelKamMaxY = 3.4f;
        /// <summary>
        /// Drone orbit radius cap in metres while the target is under terrain.
        /// </summary>
        private const float TunelDronR = 2.5f;

        // Bok: odległość w bok, wysokość nad zawodnikiem i przesunięcie do przodu [m]
        public float bokDist = 3f;
        public float bokHeight = 1f;
        public float bokAhead = 0.2f;

        [Header("Follow / Szeroka (orbit)")]
        public float followDist = 6.8f;
        public float farDist = 13.5f;
        public float minDist = 3.0f;
        public float maxDist = 18f;
        public float basePitch = 12f;
        public float anchorHeight = 1.15f;
        public float followSmoothing = 5f;
        [Tooltip("Po ilu sekundach bez ruchu myszy kamera wraca za plecy")]
        public float recenterAfter = 2.5f;
        /// <summary>
        /// Exponential rate per second of the return to 0 for orbitYaw and orbitPitch.
        /// </summary>
        public float recenterSpeed = 2.2f;
        public float mouseSensitivity = 0.22f;

        [Tooltip("Ułamek pochylenia zawodnika przenoszony na roll kamery w zakręcie (Follow/Szeroka/Bliska; POV celowo bez — roll trząsł kadrem)")]
        public float turnRoll = 0.25f;

        [Header("Zakręt — kamera odchodzi na ZEWNĄTRZ łuku (jak MyWhoosh)")]
        [Tooltip("Stopnie orbity na każdy deg/s skrętu zawodnika: skręt w prawo = kamera wędruje w lewo i pokazuje wnętrze łuku; po wyprostowaniu wraca za plecy")]
        public float turnCamGain = 0.4f;
        [Tooltip("Stopnie orbity na każdy stopień zmiany kursu drogi na odcinku look-ahead (zakręt widać ZANIM zawodnik w niego wjedzie)")]
        public float turnCamAheadGain = 1.1f;
        [Tooltip("Ile metrów drogi przed zawodnikiem bierzemy pod uwagę [m]")]
        public float turnCamLookAhead = 22f;
        [Tooltip("Maksymalne odchylenie orbity w zakręcie [deg]")]
        public float turnCamMax = 42f;
        [Tooltip("Stała czasowa wejścia/wyjścia z odchylenia [1/s] — mniejsza = leniwiej")]
        public float turnCamSmoothing = 1.2f;

        [Header("Nachylenie — żeby CZUĆ podjazd i zjazd (s88)")]
        [Tooltip("Człon PROPORCJONALNY: stopnie pochylenia kamery na 1 % nachylenia")]
        public float slopePitchGain = 0.55f;
        [Tooltip("Człon PRZEJŚCIOWY: dodatkowe stopnie na 1 % różnicy względem średniej z ~7 s. To on daje „kopnięcie” na wejściu w podjazd — sam człon proporcjonalny daje STAŁE przesunięcie kadru, do którego oko adaptuje się w kilka sekund")]
        public float slopePitchKick = 0.75f;
        [Tooltip("Maks. wychylenie na podjeździe [deg]")]
        public float slopePitchMaxUp = 7f;
        [Tooltip("Maks. wychylenie na zjeździe [deg]")]
        public float slopePitchMaxDown = 5f;
        [Tooltip("Stała czasowa wygładzania [1/s]")]
        public float slopeSmoothing = 1.1f;
        [Tooltip("Ułamek efektu w POV — POV ma już NAJLEPSZY cue w grze (povPitch jest zablokowany do świata), więc dokładamy oszczędnie")]
        public float povSlopeFrac = 0.25f;
        [Tooltip("FOV: stopnie na 1 % nachylenia (zjazd = szerzej = szybciej)")]
        public float slopeFovGain = 0.5f;
        /// <summary>
        /// Clamp of -slopeFovGain × grade. A climb can narrow the FOV by up to slopeFovMaxIn, and a
        /// descent widens it by up to slopeFovMaxOut. For example, -6 % gives +3°.
        /// </summary>
        public float slopeFovMaxIn = 3f;
        public float slopeFovMaxOut = 4f;
        [Tooltip("Okno pomiaru nachylenia [m] — to samo co fizyka i HUD")]
        public float slopeWindowM = 10f;

        [Header("POV (z oczu — w kadrze dołem ręce i kierownica)")]
        public Vector3 povOffset = new Vector3(0f, 1.37f, 0.44f);
        /// <summary>
        /// Fixed downward pitch in POV. Only a fraction of slopePitch is added to it.
        /// </summary>
        public float povPitch = 9f;
        public float povSmoothing = 18f;

        [Header("Dynamika prędkości (Tomek 2026-09-04: odczucie prędkości za niskie jak w MyWhoosh, na Zwift super)")]
        [Tooltip("Mnożnik efektu (0 = wyłączony). Benchmark zeruje (SmokeRunner), FOV bazowe zostaje autorytatywne.")]
        public float speedGain = 1f;
        [Tooltip("Od tej prędkości [km/h] efekt zaczyna rosnąć")]
        public float speedFxFrom = 15f;
        [Tooltip("Przy tej prędkości [km/h] efekt jest pełny (zjazd 50+ = pełna dynamika)")]
        public float speedFxFull = 50f;
        [Tooltip("FOV: ile stopni SZERZEJ przy pełnym efekcie — szerszy kąt = pobocze przelatuje szybciej w peryferiach (Follow/Szeroka/Bliska)")]
        public float speedFovMax = 12f;
        [Tooltip("POV: ułamek speedFovMax (kadr z oczu ma już własny ruch — dokładamy oszczędnie)")]
        public float povSpeedFovFrac = 0.6f;
        [Tooltip("Ile metrów NIŻEJ schodzi punkt zaczepienia kamery przy pełnym efekcie — DYSTANS od kolarza bez zmian, kamera bliżej asfaltu = tekstura jezdni płynie szybciej")]
        public float speedLowerMax = 0.35f;
        [Tooltip("O ile stopni PŁASSZEJ patrzy kamera przy pełnym efekcie (horyzont wyżej, więcej drogi przed kołem)")]
        public float speedPitchMax = 5f;
        [Tooltip("Stała czasowa wygładzania [1/s] — efekt narasta ~2 s, nie skacze przy rwanej mocy")]
        public float speedSmoothing = 1.6f;

        [Header("Dron (filmowa)")]
        public float droneRadius = 11f;
        public float droneHeight = 5.2f;
        /// <summary>
        /// droneAngle grows by this many degrees per second. The camera circles the target on the
        /// xz plane at that angle.
        /// </summary>
        public float droneOrbitDegPerSec = 6.5f;
        public float droneSmoothing = 3f;

        [Header("Bliska (tuż za kolarzem)")]
        public float bliskaDist = 2.75f;
        /// <summary>
        /// Orbit elevation in Bliska in degrees. Slope pitch is added to it and the speed pitch is
        /// subtracted.
        /// </summary>
        public float bliskaPitch = 17f;
        public float bliskaHeight = 1.35f;
        [Tooltip("Przesunięcie punktu patrzenia w LEWO od osi kolarza [m] — środek kadru wędruje w lewo, kolarz ląduje w prawej części kadru i widać więcej LEWEJ strony")]
        public float bliskaLookLeft = 0.45f;
        [Tooltip("s137: stała czasowa [s] wygładzenia yaw bazy orbity w Bliskiej (kamera wchodzi w łuk tyle za kolarzem; 0 = sztywno jak do s136)")]
        public float bliskaYawTau = 0.2f;

        // Ujęcie startowe (StartLine.Active): Bliska przechodzi płynnie w wyższą i dalszą kamerę.
        [NonSerialized] public float gridCamDist = 4.6f;
        [NonSerialized] public float gridCamPitch = 33f;
        /// <summary>
        /// gridK moves by dt / gridCamBlendSec each frame, with the divisor held to at least 0.05
        /// s.
        /// </summary>
        [NonSerialized] public float gridCamBlendSec = 0.9f;

        [Header("Flyover (tło menu — żywe przebitki z mapy)")]
        public float flySpeed = 11f;
        /// <summary>
        /// Height above and distance behind the path point used by the non-top-down Flyover.
        /// </summary>
        public float flyHeight = 24f;
        public float flyBack = 34f;
        /// <summary>
        /// The camera looks at the path point this many metres ahead, raised by 2 m.
        /// </summary>
        public float flyLookAhead = 90f;
        [Tooltip("Co ile sekund twarde cięcie do innego fragmentu trasy (przebitka)")]
        public float flyCutEvery = 14f;

        [Header("Flyover — DRON (Tomek 2026-08-21)")]
        [Tooltip("Tło menu: kamera pionowo nad drogą (z drona, prostopadle do ulicy), droga biegnie w górę ekranu")]
        public bool flyTopDown = true;
        [Tooltip("Szerokość jezdni z poboczem [m] — z niej liczona wysokość dronu")]
        public float flyRoadWidthM = 6.5f;
        [Tooltip("Jaką część SZEROKOŚCI ekranu ma zajmować jezdnia")]
        public float flyRoadScreenFrac = 0.3f;

        /// <summary>
        /// Current drone orbit angle in degrees. It grows without bound and is only used through
        /// Cos and Sin.
        /// </summary>
        private float droneAngle = 35f;
        /// <summary>
        /// Starts far in the past so the orbit recentres from the first frame.
        /// </summary>
        private float lastMouseT = -99f;
        /// <summary>
        /// Replaced in Awake with the camera's own FOV. Every FOV effect is added on top of this
        /// value.
        /// </summary>
        private float baseFov = 60f;
        /// <summary>
        /// Starts far in the past so the post-tunnel window is closed at startup.
        /// </summary>
        private float tunelOstatnioT = -100f;

        /// Wysokość drona nad jezdnią dobrana tak, by jezdnia z poboczem (flyRoadWidthM)
        /// zajmowała flyRoadScreenFrac szerokości ekranu.
        private float DroneHeight()
        {
            // With the camera looking straight down, the visible ground width is
            // 2·h·tan(fov/2)·aspect, and the method solves that for h. Example: FOV 60, aspect
            // 1.778, 6.5 m / 0.3 = 21.7 m wide, so h ≈ 21.7 / 2.05 ≈ 10.6 m, with a minimum of 3
            // m.
            float fov = cam != null ? cam.fieldOfView : 60f;
            float aspect = cam != null ? cam.aspect : 1.778f;
            float tanHalf = Mathf.Tan(fov * 0.5f * Mathf.Deg2Rad);
            float potrzebnaSzer = flyRoadWidthM / Mathf.Max(0.05f, flyRoadScreenFrac);
            return Mathf.Max(3f, potrzebnaSzer / (2f * tanHalf * Mathf.Max(0.5f, aspect)));
        }

        public string ModeName
        {
            get
            {
                switch (mode)
                {
                    case Mode.Follow: return "KAMERA: ZA PLECAMI";
                    case Mode.Szeroka: return "KAMERA: SZEROKA";
                    case Mode.POV: return "KAMERA: POV";
                    case Mode.Dron: return "KAMERA: DRON";
                    case Mode.Flyover: return "";
                    case Mode.Bliska: return "KAMERA: BLISKA";
                    case Mode.Bok: return "KAMERA: BOK";
                    default: return "KAMERA: ZA PLECAMI";
                }
            }
        }
        /// Po zmianie kamery (klawisz C / 1-5).
        public event Action<Mode> OnModeChanged;

        /// Bieżące odchylenie orbity w zakręcie [deg].
        public float TurnYaw => turnYaw;

        /// Prędkość skrętu zawodnika [deg/s]; 0 bez RiderController.
        private float RiderYawRate()
        {
            // Called only to refresh riderRef; its returned lean is discarded.
            RiderLean();
            if (riderRef == null) return 0f;
            return riderRef.YawRate;
        }

        void UpdateTurnYaw(float dt)
        {
            float yawRate = RiderYawRate();
            // The heading change over the look-ahead road and the current yaw rate are summed,
            // then clamped. Example: 20° ahead and 10 deg/s give 22 + 4 = 26°, within the ±42°
            // limit.
            float wanted = Mathf.Clamp(
                (riderRef != null ? riderRef.HeadingAheadDeg(turnCamLookAhead) : 0f) * turnCamAheadGain + yawRate * turnCamGain,
                -turnCamMax, turnCamMax);
            // Exponential approach toward the wanted offset, with a time constant of roughly
            // 1/turnCamSmoothing seconds.
            turnYaw = Mathf.Lerp(turnYaw, wanted, Alpha(dt, turnCamSmoothing));
        }

        /// Przechył zawodnika [deg] — źródło rollu kamery w zakręcie. Przy okazji odświeża
        /// referencję do RiderController, gdy zmienił się target.
        private float RiderLean()
        {
            // The lookup runs only when target changes, and it also searches the target's parents.
            // A null target clears the cache.
            if (riderRefFor != target)
            {
                riderRef = target != null ? target.GetComponentInParent<RiderController>() : null;
                riderRefFor = target;
            }
            return riderRef != null ? riderRef.Lean : 0f;
        }

        void Awake()
        {
            cam = GetComponent<Camera>();
            // Captured before any effect changes the FOV. SnapSlope and UpdateSlope build on this
            // value.
            if (cam != null) baseFov = cam.fieldOfView;
            // Wycofane tryby (Follow/Szeroka/Dron) ładują się jako Bliska.
            if (IsRetired(mode)) mode = Mode.Bliska;
            // Distance is set before ApplyModeSettings. SetMode is not called here, so
            // OnModeChanged does not fire at startup.
            dist = mode == Mode.Bliska ? bliskaDist : followDist;
            ApplyModeSettings();
        }
        /// Tryby wycofane: Follow, Szeroka i Dron — zamieniane na Bliska.
        static bool IsRetired(Mode m) { return m == Mode.Follow || m == Mode.Szeroka || m == Mode.Dron; }

        public void CycleMode()
        {
            // IndexOf returns -1 for a mode outside Cycle, such as Bok or Flyover, so (−1 + 1) % 2
            // = 0 goes to Bliska. From Bliska the cycle goes to POV, and from POV back to Bliska.
            int i = Array.IndexOf(Cycle, mode);
            SetMode(Cycle[(i + 1) % Cycle.Length]);
        }

        public void SetMode(Mode m)
        {
            // Retired modes are remapped first, so the remaining steps and the event all see the
            // final mode.
            if (IsRetired(m)) m = Mode.Bliska;
            mode = m;
            if (m == Mode.Flyover) flyNextCutT = 0f; // przy wejściu w tło natychmiast pierwszy fragment
            if (mode == Mode.Follow) dist = followDist;
            if (mode == Mode.Szeroka) dist = farDist;
            if (mode == Mode.Bliska) dist = bliskaDist;
            // Manual orbit and the smoothed Bliska heading start fresh in every new mode, even
            // when the same mode is selected again.
            orbitYaw = 0f;
            orbitPitch = 0f;
            blYawInit = false; // Bliska startuje od bieżącego kursu zawodnika
            SnapSlope(); // nachylenie/FOV od zera w nowym trybie
            ApplyModeSettings();
            // Fires after the camera state is already updated, so listeners see the new mode
            // applied.
            OnModeChanged?.Invoke(mode);
        }

        void ApplyModeSettings()
        {
            // POV uses a closer near plane, 0.12 m instead of 0.3 m, so the bike parts near the
            // lens are not clipped.
            if (cam != null) cam.nearClipPlane = (mode == Mode.POV) ? 0.12f : 0.3f;
        }

        /// W tle menu (Flyover) kamera nie reaguje na klawisze ani mysz.
        void Update()
        {
            if (mode == Mode.Flyover) return;
            var k = Keyboard.current;
            if (k != null)
            {
                // Several keys pressed in one frame each call SetMode in this order, so the last
                // one wins. The digits map only to Bliska or POV.
                if (k.cKey.wasPressedThisFrame) CycleMode();
                if (k.digit1Key.wasPressedThisFrame) SetMode(Mode.Bliska);
                if (k.digit2Key.wasPressedThisFrame) SetMode(Mode.POV);
                if (k.digit3Key.wasPressedThisFrame) SetMode(Mode.POV);
                if (k.digit4Key.wasPressedThisFrame) SetMode(Mode.Bliska);
                if (k.digit5Key.wasPressedThisFrame) SetMode(Mode.Bliska);
            }
            var mouse = Mouse.current;
            if (mouse == null) return;
            // Scroll and drag over a UI element are ignored, so menus can scroll without zooming
            // the camera.
            bool overUI = EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
            // Zoom scrollem: Dron zmienia promień orbity, pozostałe (poza POV) — dystans.
            float scroll = mouse.scroll.ReadValue().y;
            if (Mathf.Abs(scroll) > 0.01f && !overUI)
            {
                if (mode == Mode.Dron)
                    droneRadius = Mathf.Clamp(droneRadius * (1f - Mathf.Sign(scroll) * 0.1f), 5f, 26f);
                else if (mode != Mode.POV)
                {
                    dist = Mathf.Clamp(dist * (1f - Mathf.Sign(scroll) * 0.1f), minDist, maxDist);
                    // Zooming counts as mouse activity, so it delays the recentring as well.
                    lastMouseT = Time.unscaledTime;
                }
            }
            // Przeciągnięcie lewym myszy = obrót wokół zawodnika (tylko Follow/Szeroka).
            if (mouse.leftButton.isPressed && !overUI && (mode == Mode.Follow || mode == Mode.Szeroka))
            {
                Vector2 d = mouse.delta.ReadValue();
                if (d.sqrMagnitude > 0.01f)
                {
                    // Horizontal drag turns the orbit without limit, and vertical drag is inverted
                    // into pitch.
                    orbitYaw += d.x * mouseSensitivity;
                    orbitPitch = Mathf.Clamp(orbitPitch - d.y * mouseSensitivity, -8f, 52f);
                    lastMouseT = Time.unscaledTime;
                }
            }
            // Po bezczynności myszy orbita wraca za plecy.
            if (Time.unscaledTime - lastMouseT > recenterAfter)
            {
                // Frame-rate-independent easing toward zero, with the same form as Alpha.
                float rb = 1f - Mathf.Exp(-recenterSpeed * Time.deltaTime);
                orbitYaw = Mathf.Lerp(orbitYaw, 0f, rb);
                orbitPitch = Mathf.Lerp(orbitPitch, 0f, rb);
            }
        }

        static float Alpha(float dt, float smoothing)
        {
            // Exponential smoothing factor for Lerp and Slerp. Example: smoothing 5 at dt = 1/60
            // gives 1 − e^(−0.083) ≈ 0.08. The rate is held to at least 0.01 so it never reaches
            // zero.
            return 1f - Mathf.Exp(-Mathf.Max(0.01f, smoothing) * dt);
        }

        /// Natychmiast zeruje efekty nachylenia i prędkości i przywraca bazowy FOV.
        public void SnapSlope()
        {
            slopePitch = 0f;
            slopeFov = 0f;
            gSlow = 0f;
            speedK = 0f;
            speedFov = 0f;
            // Snap do bazowego FOV zapamiętanego w Awake.
            if (cam != null && baseFov > 1f) cam.fieldOfView = baseFov;
        }

        private void UpdateSlope(float dt)
        {
            // The grade stays 0 unless slopeGain is positive and a rider is found. The pitch and
            // FOV then ease back to zero.
            float gRaw = 0f;
            if (slopeGain > 0f)
            {
                RiderLean();
                // ZAWODNIK, nie kamera — nachylenie z czoła roweru
                if (riderRef != null) gRaw = riderRef.GradeAheadPct(slopeWindowM, slopeWindowM);
            }
            // gSlow: wolna średnia — różnica gRaw - gSlow daje kopnięcie na wejściu w podjazd
            gSlow += (gRaw - gSlow) * Alpha(dt, 0.15f);
            slopePitch = Mathf.Lerp(slopePitch,
                Mathf.Clamp(slopePitchGain * gRaw + slopePitchKick * (gRaw - gSlow), -slopePitchMaxDown, slopePitchMaxUp) * slopeGain,
                Alpha(dt, slopeSmoothing));
            // The grade is negated, so a descent widens the FOV and a climb narrows it. The clamp
            // is applied before slopeGain.
            slopeFov = Mathf.Lerp(slopeFov,
                Mathf.Clamp(slopeFovGain * -gRaw, -slopeFovMaxIn, slopeFovMaxOut) * slopeGain,
                Alpha(dt, 1.4f));
            // Speed is updated here, so every mode that calls UpdateSlope also refreshes speedK
            // for its anchor lowering and pitch.
            UpdateSpeedFx(dt);
            float spd = mode == Mode.POV ? speedFov * povSpeedFovFrac : speedFov; // POV: ułamek (kadr z oczu)
            if (cam != null && baseFov > 1f)
                cam.fieldOfView = mode == Mode.Flyover ? baseFov : baseFov + slopeFov + spd;
        }

        /// Prędkość zawodnika → efekt dynamiki: od speedFxFrom rośnie do pełnego przy speedFxFull.
        private void UpdateSpeedFx(float dt)
        {
            float target = 0f;
            if (speedGain > 0f)
            {
                RiderLean();
                // 3.6: m/s → km/h
                float kmh = riderRef != null ? riderRef.SmoothSpeed * 3.6f : 0f;
                // The divisor is at least 1 km/h, so equal from and full speeds do not divide by
                // zero. The result is scaled by speedGain after the clamp.
                target = Mathf.Clamp01((kmh - speedFxFrom) / Mathf.Max(1f, speedFxFull - speedFxFrom)) * speedGain;
            }
            // speedK eases in over roughly 1/speedSmoothing seconds, so a brief surge of speed
            // barely moves the camera.
            speedK = Mathf.Lerp(speedK, target, Alpha(dt, speedSmoothing));
            speedFov = speedK * speedFovMax;
        }

        void LateUpdate()
        {
            float dt = Time.deltaTime;
            if (mode == Mode.Flyover)
            {
                if (path == null || path.TotalLength <= 0f) return;
                // The top-down variant cuts to a random spot, then drifts along the road from
                // there.
                if (flyTopDown)
                {
                    // At a cut the position and rotation are set directly, with no smoothing, to
                    // produce a hard jump.
                    if (Time.time >= flyNextCutT)
                    {
                        flyNextCutT = Time.time + flyCutEvery;
                        flyD = LosujFlyD();
                        path.Sample(flyD, out var ps, out var pr);
                        transform.position = ps + Vector3.up * DroneHeight();
                        transform.rotation = Quaternion.LookRotation(
                            Vector3.down, pr * Vector3.forward);
                    }
                    flyD += flySpeed * dt;
                    path.Sample(flyD, out var tp, out var tr);
                    // Tunel pod terenem — cięcie do następnego fragmentu, inaczej kamera wchodzi w skałę
                    if (PodTerenem(tp)) flyNextCutT = Time.time;
                    var topPos = tp + Vector3.up * DroneHeight();
                    var smTop = Vector3.Lerp(transform.position, topPos, Alpha(dt, 3f));
                    var terr = NearestTerrain(smTop);
                    if (terr != null)
                    {
                        float fl = terr.SampleHeight(smTop) + terr.transform.position.y;
                        // The floor is 3 m above the nearest terrain, applied after smoothing so
                        // the lerp cannot pull the camera below it.
                        if (smTop.y < fl + 3f) smTop.y = fl + 3f;
                    }
                    transform.position = smTop;
                    var lookRot = Quaternion.LookRotation(
                        Vector3.down, tr * Vector3.forward);
                    transform.rotation = Quaternion.Slerp(transform.rotation, lookRot, Alpha(dt, 2.5f));
                    return;
                }
                // PRZEBITKA drona po mapie: twarde cięcie co flyCutEvery sekund
                if (Time.time >= flyNextCutT)
                {
                    flyNextCutT = Time.time + flyCutEvery;
                    flyD = LosujFlyD();
                    path.Sample(flyD, out Vector3 ps, out Quaternion pr);
                    // Camera placed flyHeight above the path point and flyBack behind it along the
                    // road's forward direction.
                    var cutPos = ps + Vector3.up * flyHeight - pr * Vector3.forward * flyBack;
                    // Podłoga terenu: kamera co najmniej 3 m nad gruntem
                    var cutTerr = NearestTerrain(cutPos);
                    if (cutTerr != null)
                    {
                        float cutFloor = cutTerr.SampleHeight(cutPos) + cutTerr.transform.position.y;
                        if (cutPos.y < cutFloor + 3f) cutPos.y = cutFloor + 3f;
                    }
                    transform.position = cutPos;
                    // Kamera patrzy NAD punkt trasy przed sobą (flyLookAhead)
                    var aheadPs = path.SamplePos(flyD + flyLookAhead) + Vector3.up * 2f;
                    // Aimed directly at the look-ahead point, so the first frame after a cut is
                    // already framed.
                    transform.rotation = Quaternion.LookRotation((aheadPs - cutPos).normalized, Vector3.up);
                }
                flyD += flySpeed * dt;
                path.Sample(flyD, out Vector3 p, out Quaternion rot);
                // Tunel pod terenem: przelot do następnego fragmentu
                if (PodTerenem(p)) flyNextCutT = Time.time;
                // Same offset as at the cut. From here the position and aim are smoothed at rate 2
                // toward the moving path point.
                var wantPos2 = p + Vector3.up * flyHeight - rot * Vector3.forward * flyBack;
                var smPos2 = Vector3.Lerp(transform.position, wantPos2, Alpha(dt, 2f));
                var terr2 = NearestTerrain(smPos2);
                if (terr2 != null)
                {
                    float floor = terr2.SampleHeight(smPos2) + terr2.transform.position.y;
                    if (smPos2.y < floor + 3f) smPos2.y = floor + 3f;
                }
                transform.position = smPos2;
                var smRot = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(path.SamplePos(flyD + flyLookAhead) + Vector3.up * 2f - transform.position, Vector3.up), Alpha(dt, 2f));
                transform.rotation = smRot;
                return;
            }
            // Every mode below follows the target, so nothing is updated without one.
            if (target == null) return;
            if (mode == Mode.POV)
            {
                // UpdateSlope runs before the pose, so this frame's slopePitch and FOV are already
                // current.
                UpdateSlope(dt); // POV TAKŻE pochyla się z nachyleniem (ułamek povSlopeFrac)
                transform.position = target.TransformPoint(povOffset);
                // Built from the target's yaw only, with pitch and roll discarded. The view
                // therefore stays level when the bike tilts.
                transform.rotation = Quaternion.Euler(povPitch + slopePitch * povSlopeFrac, target.eulerAngles.y, 0f);
                return;
            }
            // No smoothing, terrain clamp, FOV effect or tunnel handling. The camera sits rigidly
            // on the target's left side.
            if (mode == Mode.Bok)
            {
                // Stały dystans z boku zawodnika, kamera patrzy w punkt tuż przed nim.
                var fwd = target.forward;
                var center = target.position + Vector3.up * bokHeight + fwd * bokAhead;
                var camPos = center - target.right * bokDist;
                transform.position = camPos;
                transform.rotation = Quaternion.LookRotation(center - camPos, Vector3.up);
                return;
            }
            if (mode == Mode.Bliska)
            {
                // Both updates must run before cam0, which reads this frame's speedK.
                UpdateTurnYaw(dt);
                UpdateSlope(dt);
                var cam0 = target.position + Vector3.up * (bliskaHeight - speedK * speedLowerMax);
                // Yaw bazy orbity goni kurs zawodnika ze stałą czasową bliskaYawTau.
                float riderYaw = target.eulerAngles.y;
                // With tau at 0 or less the base yaw follows the rider rigidly every frame.
                if (!blYawInit || bliskaYawTau <= 0f)
                {
                    blYaw = riderYaw;
                    blYawInit = true;
                }
                else
                {
                    // DeltaAngle takes the shortest way across 0/360. Example: blYaw 350, rider 10
                    // → 20°; with tau 0.2 at 60 fps it moves by about 0.08 × 20 ≈ 1.6°.
                    blYaw += Mathf.DeltaAngle(blYaw, riderYaw) * (1f - Mathf.Exp(-dt / bliskaYawTau));
                }
                // Blend do ujęcia startowego, gdy linia startu jest aktywna.
                gridK = Mathf.MoveTowards(gridK, StartLine.Active ? 1f : 0f, dt / Mathf.Max(0.05f, gridCamBlendSec));
                // SmoothStep eases the linear gridK, so the start shot blends in and out without a
                // jolt.
                float tL = Mathf.SmoothStep(0f, 1f, gridK);
                var dir = Quaternion.Euler(
                    -(bliskaPitch + slopePitch - speedK * speedPitchMax + tL * (gridCamPitch - bliskaPitch)),
                    blYaw + 180f + turnYaw * (1f - tL), 0f) * Vector3.forward;
                var blPos = cam0 + dir * Mathf.Lerp(dist, gridCamDist, tL);
                // In a tunnel the height is clamped to a band around the rider. Otherwise it is
                // kept 0.45 m above the terrain.
                if (PodTerenem(target.position))
                    blPos.y = Mathf.Clamp(blPos.y, target.position.y + TunelKamMinY, target.position.y + TunelKamMaxY);
                else
                {
                    var tN = NearestTerrain(blPos);
                    if (tN != null)
                    {
                        float fN = tN.SampleHeight(blPos) + tN.transform.position.y;
                        if (blPos.y < fN + 0.45f) blPos.y = fN + 0.45f;
                    }
                }
                transform.position = blPos;
                // Punkt patrzenia przed kolarzem, przesunięty w lewo (bliskaLookLeft).
                var lookP = cam0 + target.forward * 2.2f - target.right * bliskaLookLeft;
                if (tL > 0f)
                    lookP = Vector3.Lerp(lookP, target.position + Vector3.up * 0.6f + target.forward * 0.5f, tL);
                var blRot = Quaternion.LookRotation(lookP - transform.position, Vector3.up) * Quaternion.Euler(0f, 0f, RiderLean() * turnRoll);
                // The position is applied directly and only the rotation is smoothed, at rate 14.
                transform.rotation = Quaternion.Slerp(transform.rotation, blRot, Alpha(dt, 14f));
                return;
            }
            // Tunnel test for the orbit and drone modes. tunelOstatnioT records the last frame
            // spent under terrain.
            bool hop = PodTerenem(target.position);
            if (hop) tunelOstatnioT = Time.time;
            // W tunelu i chwilę po wyjeździe kamera trzyma się wysokości zawodnika.
            bool wObiegu = hop || Time.time - tunelOstatnioT < TunelWyjazdS;
            Vector3 wantPos;
            float wantSmooth;
            if (mode == Mode.Dron)
            {
                droneAngle += droneOrbitDegPerSec * dt;
                float ar = droneAngle * Mathf.Deg2Rad;
                // In a tunnel the orbit shrinks and lowers so the drone stays inside it.
                float r = hop ? Mathf.Min(droneRadius, TunelDronR) : droneRadius;
                float h = hop ? Mathf.Min(droneHeight, TunelKamMaxY) : droneHeight;
                wantPos = target.position + new Vector3(Mathf.Cos(ar) * r, h, Mathf.Sin(ar) * r);
                wantSmooth = droneSmoothing;
            }
            else
            {
                UpdateTurnYaw(dt);
                UpdateSlope(dt);
                var anchor = target.position + Vector3.up * (anchorHeight - speedK * speedLowerMax);
                // Ręczna orbita myszą wyłącza odchylenie w zakręcie.
                float ys = target.eulerAngles.y + 180f + orbitYaw + (Mathf.Abs(orbitYaw) > 2f ? 0f : turnYaw);
                // Manual orbit weight: 18° of combined yaw and pitch offset removes the slope
                // pitch fully. For example, orbitYaw 9 gives 0.5.
                float iN = Mathf.Clamp01((Mathf.Abs(orbitYaw) + Mathf.Abs(orbitPitch)) / 18f);
                // Total elevation clamped to -20..65° before it is turned into the direction from
                // the anchor.
                var dir = Quaternion.Euler(-Mathf.Clamp(basePitch + orbitPitch + slopePitch * (1f - iN) - speedK * speedPitchMax, -20f, 65f), ys, 0f) * Vector3.forward;
                wantPos = anchor + dir * dist;
                wantSmooth = followSmoothing;
            }
            var smPos = Vector3.Lerp(transform.position, wantPos, Alpha(dt, wantSmooth));
            // A target more than 150 m away is jumped to directly instead of smoothed.
            if (Vector3.SqrMagnitude(wantPos - transform.position) > 150f * 150f) smPos = wantPos; // daleki skok = teleport
            // During and shortly after a tunnel the height band replaces the terrain floor.
            // Otherwise the floor sits 0.55 m above the terrain.
            if (wObiegu) smPos.y = Mathf.Clamp(smPos.y, target.position.y + TunelKamMinY, target.position.y + TunelKamMaxY);
            else
            {
                var tN = NearestTerrain(smPos);
                if (tN != null)
                {
                    float fN = tN.SampleHeight(smPos) + tN.transform.position.y;
                    if (smPos.y < fN + 0.55f) smPos.y = fN + 0.55f;
                }
            }
            transform.position = smPos;
            Quaternion wantRot;
            if (mode == Mode.Dron)
            {
                wantRot = Quaternion.LookRotation(target.position + Vector3.up * 1.2f - transform.position, Vector3.up);
            }
            else
            {
                var lookPoint = target.position + Vector3.up * anchorHeight;
                float curveVis = Mathf.Clamp01((Mathf.Abs(orbitYaw) + Mathf.Abs(orbitPitch)) / 18f);
                // Forward flattened onto the ground plane. It falls back to the raw forward when
                // the target points straight up or down.
                var fwd = Vector3.ProjectOnPlane(target.forward, Vector3.up);
                if (fwd.sqrMagnitude < 1e-6f) fwd = target.forward;
                // Za plecami patrzymy nieco przed zawodnika; przy ręcznej orbicie punkt wraca na niego.
                wantRot = Quaternion.LookRotation(lookPoint + fwd.normalized * (2.5f * (1f - curveVis)) - transform.position, Vector3.up) * Quaternion.Euler(0f, 0f, RiderLean() * turnRoll * (1f - curveVis));
            }
            // Rotation and position are both smoothed at the same mode rate.
            transform.rotation = Quaternion.Slerp(transform.rotation, wantRot, Alpha(dt, wantSmooth));
        }

        /// True, gdy punkt leży głębiej niż TunelPodTerenemM pod najbliższym terenem.
        private static bool PodTerenem(Vector3 p)
        {
            // Without any terrain nothing counts as underground. Example: with the surface at 100
            // m, a point at 97 m is below 98 m and returns true.
            var terr = NearestTerrain(p);
            if (terr == null) return false;
            return p.y < terr.SampleHeight(p) + terr.transform.position.y - TunelPodTerenemM;
        }

        /// Losuje pozycję na trasie, która nie leży pod terenem (do 8 prób).
        private float LosujFlyD()
        {
            // The distance is redrawn up to eight times while it lands under terrain. If all draws
            // fail, the last one is returned as is.
            float d = UnityEngine.Random.Range(0f, path.TotalLength);
            for (int i = 0; i < 8 && PodTerenem(path.SamplePos(d)); i++)
                d = UnityEngine.Random.Range(0f, path.TotalLength);
            return d;
        }

        /// <summary>
        /// Static, so all CameraRig instances share one terrain list.
        /// </summary>
        private static Terrain[] terrainCache;
        private static float terrainCacheT; // lista terenów odświeżana co 3 s

        private static Terrain NearestTerrain(Vector3 p)
        {
            // The refresh uses unscaled time, so it still happens when the game is paused.
            if (terrainCache == null || Time.unscaledTime >= terrainCacheT)
            {
                terrainCache = Terrain.activeTerrains;
                terrainCacheT = Time.unscaledTime + 3f;
            }
            Terrain best = null;
            float bestD = float.MaxValue;
            foreach (var tt in terrainCache)
            {
                if (tt == null) continue;
                var o = tt.transform.position;
                var s = tt.terrainData.size;
                // Odległość do prostokąta terenu w płaszczyźnie xz
                float dx = Mathf.Max(Mathf.Max(o.x - p.x, p.x - (o.x + s.x)), 0f);
                float dz = Mathf.Max(Mathf.Max(o.z - p.z, p.z - (o.z + s.z)), 0f);
                float d0 = dx * dx + dz * dz;
                // Strict less-than, so among terrains at equal distance the first one in the list
                // is kept.
                if (d0 < bestD) { bestD = d0; best = tt; }
            }
            return best;
        }
    }
}
