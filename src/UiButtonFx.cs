/*
 * Animates a UI button from pointer events: enter, exit, down and up only set the hover and press
 * flags, and Update eases the scale, the tint colour and the glow alpha toward targets picked from
 * those flags. Awake captures the tint's base colour and the glow's full alpha and starts the glow
 * hidden; OnEnable returns all three to rest.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GarvoRia
{
    /// <summary>
    /// Efekt przycisku: płynna skala przy najechaniu i wciśnięciu,
    /// rozjaśnienie tła i poświata.
    /// </summary>
    public class UiButtonFx : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler,
                                             IPointerDownHandler, IPointerUpHandler
    {
        public float hoverScale = 1.03f;
        public float pressScale = 0.965f;
        public float speed = 16f;             // płynność (wym. skali)
        public float hoverBrighten = 0.09f;   // o ile rozjaśnić tint
        public Graphic tint;                  // tło przycisku do rozjaśnienia
        public Graphic glow;                  // warstwa poświaty
        /// <summary>
        /// Set from code and not serialized; every scale target is a multiple of it, and OnEnable
        /// snaps the scale to it.
        /// </summary>
        [System.NonSerialized] public float baseScale = 1f;   // skala docelowa, nie zawsze 1

        private bool hover, press;
        private Color baseColor;
        private bool hasTint;
        private float glowTargetA;
        private bool hasGlow;

        void Awake()
        {
            if (tint != null) { baseColor = tint.color; hasTint = true; }
            if (glow != null)
            {
                Color g = glow.color;
                glowTargetA = g.a;
                g.a = 0f;
                glow.color = g;
                hasGlow = true;
            }
        }

        /// <summary>Ponownie zapamiętuje bazowy kolor tła, gdy zmieniono go z zewnątrz.</summary>
        public void RebaseTint()
        {
            // Without this, Update would ease the tint back to the old colour and never see the
            // new one as rest.
            if (tint != null) { baseColor = tint.color; hasTint = true; }
        }

        void OnEnable()
        {
            hover = false; press = false;
            transform.localScale = new Vector3(baseScale, baseScale, 1f);
            if (hasTint) tint.color = baseColor;
            if (hasGlow)
            {
                Color g = glow.color; g.a = 0f; glow.color = g;
            }
        }

        public void OnPointerEnter(PointerEventData e) { hover = true; }
        /// <summary>
        /// Leaving also ends press, so dragging off a held button returns it to rest.
        /// </summary>
        public void OnPointerExit(PointerEventData e) { hover = false; press = false; }
        public void OnPointerDown(PointerEventData e) { press = true; }
        public void OnPointerUp(PointerEventData e) { press = false; }

        void Update()
        {
            // Skips all work when no pointer state is active and scale, tint and glow already sit
            // at their rest values.
            if (!hover && !press && Mathf.Abs(transform.localScale.x - baseScale) < 0.0005f
                && (!hasTint || tint.color == baseColor) && (!hasGlow || glow.color.a < 0.002f)) return;

            // Frame-rate independent smoothing: with speed 16, one 60 fps frame gives k ≈ 0.234
            // and one 30 fps frame k ≈ 0.413, the same as two 60 fps steps since 1 − 0.766² ≈
            // 0.413.
            float k = 1f - Mathf.Exp(-speed * Time.unscaledDeltaTime);
            float scaleTarget = baseScale * (press ? pressScale : (hover ? hoverScale : 1f));
            float s = Mathf.Lerp(transform.localScale.x, scaleTarget, k);
            // Snapping within a small threshold lets values reach their targets exactly, which the
            // early return at the top relies on.
            if (Mathf.Abs(s - scaleTarget) < 0.0005f) s = scaleTarget;
            transform.localScale = new Vector3(s, s, 1f);

            if (hasTint)
            {
                // Press takes priority and darkens each channel by 0.04; hover lightens by
                // hoverBrighten.
                Color target = press ? Shift(baseColor, -0.04f) : hover ? Shift(baseColor, hoverBrighten) : baseColor;
                Color c = Color.Lerp(tint.color, target, k);
                if (Mathf.Abs(c.r - target.r) + Mathf.Abs(c.g - target.g)
                  + Mathf.Abs(c.b - target.b) + Mathf.Abs(c.a - target.a) < 0.004f)
                    c = target;
                tint.color = c;
            }

            // Poświata pojawia się przy najechaniu i wciśnięciu.
            if (hasGlow)
            {
                Color g = glow.color;
                float gt = (hover || press) ? glowTargetA : 0f;
                g.a = Mathf.Lerp(g.a, gt, k);
                if (Mathf.Abs(g.a - gt) < 0.002f) g.a = gt;
                glow.color = g;
            }
        }

        static Color Shift(Color c, float d)
        {
            // Channels are clamped to 0–1 and alpha is kept as is.
            return new Color(Mathf.Clamp01(c.r + d), Mathf.Clamp01(c.g + d), Mathf.Clamp01(c.b + d), c.a);
        }
    }
}
