using UnityEngine;

namespace GarvoRia
{
    /// <summary>Położenie paneli odcinków na ekranie.</summary>
    public static class SegUi
    {
        /// <summary>
        /// W trakcie zawodów zegar startera zajmuje pas pod górnym paskiem, a w treningu panel treningu
        /// z napisem BEZ ERG (WorkoutHud, do 364 od góry): panele schodzą niżej.
        /// </summary>
        public static float Shift()
        {
            return (EventRaceHud.CzasOdStrzaluMs >= 0 ? 96f : 0f) + (WorkoutRun.Active ? 136f : 0f);
        }

        /// <summary>Prostokąt rt w jednostkach płótna, początek w lewym górnym rogu, y w dół.</summary>
        public static bool RectOnScreen(RectTransform rt, out Rect r)
        {
            r = default;
            if (rt == null || !rt.gameObject.activeInHierarchy) return false;
            var c = new Vector3[4];
            rt.GetWorldCorners(c);
            Vector2 cs = EventUi.CanvasSize();
            float kx = cs.x / Screen.width, ky = cs.y / Screen.height;
            r = new Rect(c[0].x * kx, (Screen.height - c[1].y) * ky, (c[2].x - c[0].x) * kx, (c[1].y - c[0].y) * ky);
            return r.width > 0f && r.height > 0f;
        }
    }
}
