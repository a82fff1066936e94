/*
 * A drag-and-drop workout editor. Zbuduj creates the view, palette tiles, timeline, marker and a
 * hidden trash, and must run before Open, which copies a workout into the working list bloki. A
 * drag starts in BeginPaletteDrag (a new block of some kind) or in BeginBarDrag (an existing bar).
 * DragMove follows the pointer, and DragEnd changes bloki and then rebuilds the bars through
 * Odswiez. Bar positions come from cumulative block durations in XBloku, and UiSave writes the
 * list into the copy and saves it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GarvoRia
{
    /// <summary>
    /// Kreator treningu: nazwa, paleta bloków (stały, rampa, powtórzenia) przeciągana na oś, paski
    /// bloków przeciągane na inne miejsce albo do kosza, zapis do treningów gracza.
    /// </summary>
    public class WorkoutEditor : MonoBehaviour
    {
        /// <summary>Kolor strefy mocy (indeks = strefa − 1).</summary>
        public static readonly Color[] ZoneColors =
        {
            new Color(0.55f, 0.58f, 0.65f), new Color(0.20f, 0.55f, 0.95f), new Color(0.25f, 0.80f, 0.40f),
            new Color(0.98f, 0.82f, 0.15f), new Color(0.98f, 0.50f, 0.15f), new Color(0.92f, 0.22f, 0.20f),
        };

        /// <summary>
        /// These references are assigned by Zbuduj, and every other method assumes they are set.
        /// </summary>
        public WorkoutsScreen screen;
        public RectTransform timelineHit;
        public RectTransform trash;
        public TMP_InputField nameField;
        public TMP_Text summaryText, messageText;

        /// <summary>
        /// A copy of the workout being edited; its blocks are replaced only in UiSave.
        /// </summary>
        WorkoutDef def;
        readonly List<WorkoutBlock> bloki = new List<WorkoutBlock>();
        /// <summary>
        /// Drag state: -1 means idle. Only one of the two is set at a time, because each is set
        /// when its drag begins and both are reset in DragEnd.
        /// </summary>
        int ciagnietyRodzaj = -1, ciagnietyPasek = -1;
        /// <summary>
        /// duch is the ghost clone that exists only during a palette drag. znacznik is the
        /// insertion marker; Odswiez keeps it when it rebuilds the timeline children.
        /// </summary>
        RectTransform duch, znacznik;

        public int WorkingBlockCount => bloki.Count;

        /// <summary>Pasek bloku na osi; przeciągany zmienia miejsce albo idzie do kosza.</summary>
        class Pasek : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
        {
            /// <summary>
            /// This is the position in bloki as of the last Odswiez. Bars are rebuilt after every
            /// change, so the index stays current.
            /// </summary>
            public int index;
            public WorkoutEditor editor;

            public void OnBeginDrag(PointerEventData e) { editor.BeginBarDrag(index, e); }
            public void OnDrag(PointerEventData e) { editor.DragMove(e); }
            public void OnEndDrag(PointerEventData e) { editor.DragEnd(e); }
        }

        /// <summary>Edycja kopii treningu.</summary>
        public void Open(WorkoutDef d)
        {
            // The JSON round trip makes a deep copy, so d stays untouched even after a save.
            def = JsonUtility.FromJson<WorkoutDef>(JsonUtility.ToJson(d));
            bloki.Clear();
            if (def.blocks != null) bloki.AddRange(def.blocks);
            nameField.text = def.name ?? "";
            messageText.text = "";
            screen.Widok(gameObject);
            Odswiez();
        }

        /// <summary>Nowy blok danego rodzaju: na rowerze względem FTP, w biegu w tempie s/km.</summary>
        WorkoutBlock Nowy(int rodzaj)
        {
            bool bieg = def.Bieg;
            // FTP comes from PlayerPrefs and defaults to 200 W. For example, W(0.65) gives 130.
            float ftp = PlayerPrefs.GetFloat("liga.ftp", 200f);
            int W(float udzial) => Mathf.RoundToInt(ftp * udzial);
            WorkoutSeg S(int dur, int w, int w2 = 0) => new WorkoutSeg { dur = dur, w = w, w2 = w2 };
            switch (rodzaj)
            {
                // Ramp: 300 s from 50% to 90% of FTP (100→180 W at FTP 200), or from 420 to 360
                // s/km in a run.
                case 1: return new WorkoutBlock { type = 1, segs = new[] { bieg ? S(300, 420, 360) : S(300, W(0.5f), W(0.9f)) } };
                // Four repeats of 60 s hard (220 W at FTP 200, or 300 s/km) and 60 s easy.
                case 2: return new WorkoutBlock { type = 2, reps = 4, segs = new[] { bieg ? S(60, 300) : S(60, W(1.1f)), bieg ? S(60, 420) : S(60, W(0.5f)) } };
                // Kind 0 and any unknown kind give one steady 600 s segment.
                default: return new WorkoutBlock { type = 0, segs = new[] { bieg ? S(600, 400) : S(600, W(0.65f)) } };
            }
        }

        public void BeginPaletteDrag(int kind, RectTransform root, PointerEventData e)
        {
            ciagnietyRodzaj = kind;
            // The ghost is a clone of the dragged tile's graph, placed under the editor.
            duch = Instantiate(root.gameObject, transform).GetComponent<RectTransform>();
            duch.name = "Duch";
            // Calling DragMove at once places the ghost under the pointer before the first move.
            DragMove(e);
        }

        public void BeginBarDrag(int index, PointerEventData e)
        {
            ciagnietyPasek = index;
            // The trash is visible only while a bar is being dragged.
            EventUi.Show(trash, true);
            DragMove(e);
        }

        /// <summary>Duch idzie za wskaźnikiem; znacznik pokazuje miejsce wstawienia na osi.</summary>
        public void DragMove(PointerEventData e)
        {
            if (duch != null)
            {
                // The pointer is converted to editor units, measured from the editor's bottom-left
                // corner.
                Vector2 p = Lokalnie((RectTransform)transform, e.position);
                EventUi.Place(duch, Vector2.zero, new Vector2(0.5f, 0.5f), p, duch.sizeDelta);
            }
            bool naOsi = RectTransformUtility.RectangleContainsScreenPoint(timelineHit, e.position);
            // The marker shows only while the pointer is over the timeline during a drag.
            EventUi.Show(znacznik, naOsi && (ciagnietyRodzaj >= 0 || ciagnietyPasek >= 0));
            // The marker sits at the start x of the slot where the block would be inserted.
            if (naOsi) znacznik.anchoredPosition = new Vector2(XBloku(Miejsce(e.position)), 0f);
        }

        /// <summary>Upuszczenie: kafel na osi wstawia blok, pasek w koszu znika, pasek na osi zmienia miejsce.</summary>
        public void DragEnd(PointerEventData e)
        {
            bool naOsi = RectTransformUtility.RectangleContainsScreenPoint(timelineHit, e.position);
            // i is only meaningful when the pointer is on the timeline. A palette tile dropped
            // elsewhere adds nothing.
            int i = naOsi ? Miejsce(e.position) : -1;
            if (ciagnietyRodzaj >= 0 && naOsi) bloki.Insert(i, Nowy(ciagnietyRodzaj));
            else if (ciagnietyPasek >= 0 && ciagnietyPasek < bloki.Count)
            {
                WorkoutBlock b = bloki[ciagnietyPasek];
                // The trash wins when the point lies inside both the trash and the timeline.
                if (RectTransformUtility.RectangleContainsScreenPoint(trash, e.position)) bloki.RemoveAt(ciagnietyPasek);
                else if (naOsi)
                {
                    bloki.RemoveAt(ciagnietyPasek);
                    // RemoveAt shifts the later slots down by one. With blocks A,B,C,D, dropping B
                    // at slot 3 removes it and then inserts it at 2, giving A,C,B,D.
                    bloki.Insert(i > ciagnietyPasek ? i - 1 : i, b);
                }
            }
            // Both drag states are cleared whatever the outcome, so a cancelled drag also ends
            // idle.
            ciagnietyRodzaj = ciagnietyPasek = -1;
            if (duch != null) Destroy(duch.gameObject);
            duch = null;
            EventUi.Show(trash, false);
            EventUi.Show(znacznik, false);
            Odswiez();
        }

        /// <summary>Punkt ekranu w jednostkach prostokąta r, od jego lewego dolnego rogu.</summary>
        static Vector2 Lokalnie(RectTransform r, Vector2 ekran)
        {
            var c = new Vector3[4];
            r.GetWorldCorners(c);
            Vector2 roz = r.rect.size;
            // Divides the offset from corner 0 by the span between corners 0 and 2, then scales by
            // rect.size. For example, a point halfway across a rect 1004 units wide gives x = 502.
            return new Vector2((ekran.x - c[0].x) / (c[2].x - c[0].x) * roz.x, (ekran.y - c[0].y) / (c[2].y - c[0].y) * roz.y);
        }

        /// <summary>Indeks wstawienia: bloki, których środek leży przed wskaźnikiem.</summary>
        int Miejsce(Vector2 ekran)
        {
            float x = Lokalnie(timelineHit, ekran).x;
            int i = 0;
            while (i < bloki.Count && (XBloku(i) + XBloku(i + 1)) * 0.5f < x) i++;
            return i;
        }

        /// <summary>X początku bloku i na osi (i = liczba bloków: koniec).</summary>
        float XBloku(int i)
        {
            float razem = 0f, przed = 0f;
            for (int k = 0; k < bloki.Count; k++)
            {
                float d = Dlugosc(bloki[k]);
                razem += d;
                if (k < i) przed += d;
            }
            // Any i at or past the last block gives the full width. An empty list or zero total
            // time gives 0.
            return razem > 0f ? przed / razem * timelineHit.rect.width : 0f;
        }

        /// <summary>
        /// The block's duration is found by wrapping it in a one-block workout for
        /// WorkoutMath.TotalSec.
        /// </summary>
        static int Dlugosc(WorkoutBlock b) => WorkoutMath.TotalSec(new WorkoutDef { blocks = new[] { b } });

        /// <summary>Paski osi od nowa i podsumowanie; wysokość i kolor z celu bloku.</summary>
        void Odswiez()
        {
            // Every child except the marker is destroyed. Destroy takes effect at the end of the
            // frame, so the old bars vanish while the new ones are added.
            for (int k = timelineHit.childCount - 1; k >= 0; k--)
                if (timelineHit.GetChild(k) != znacznik) Destroy(timelineHit.GetChild(k).gameObject);
            float ftp = PlayerPrefs.GetFloat("liga.ftp", 200f);
            float h = timelineHit.rect.height;
            for (int i = 0; i < bloki.Count; i++)
            {
                var jeden = new WorkoutDef { sport = def.sport, blocks = new[] { bloki[i] } };
                List<WorkoutMath.Flat> f = WorkoutMath.Flatten(jeden);
                float sr = 0f;
                // This is a time-weighted mean target, and a ramp counts its average. For example,
                // 100→180 W over 300 s gives 140 W.
                foreach (WorkoutMath.Flat s in f) sr += (s.wA + s.wB) * 0.5f * (s.t1 - s.t0);
                // The Max(1) keeps a zero-length block from dividing by zero.
                sr /= Mathf.Max(1, Dlugosc(bloki[i]));
                // W biegu szybsze tempo (mniej s/km) to wyższy pasek: 3:00/km ≈ 2×FTP, 9:00/km ≈ nic.
                float udzial = def.Bieg ? Mathf.Clamp01((540f - sr) / 360f) * 2f : sr / ftp;
                // A run's share is turned into watts so ZoneOf compares like with like. The colour
                // index is zone − 1, which fits zones 1 to 6.
                Color c = ZoneColors[WorkoutMath.ZoneOf(def.Bieg ? udzial * ftp : sr, ftp) - 1];
                RectTransform p = EventUi.Fill(timelineHit, "Pasek" + i, c).rectTransform;
                float x0 = XBloku(i), x1 = XBloku(i + 1);
                // A 1-unit gap is left on each side, and the width is at least 2. The height is
                // share × 0.45, clamped to 0.06–1 of the timeline height; a share of 0.7 gives
                // 0.315 × 260 ≈ 82.
                EventUi.Place(p, Vector2.zero, Vector2.zero, new Vector2(x0 + 1f, 0f), new Vector2(Mathf.Max(2f, x1 - x0 - 2f), Mathf.Clamp(udzial * 0.45f, 0.06f, 1f) * h));
                Pasek pasek = p.gameObject.AddComponent<Pasek>();
                pasek.index = i;
                pasek.editor = this;
            }
            // As the last sibling, the marker draws above the new bars.
            znacznik.SetAsLastSibling();
            var caly = new WorkoutDef { blocks = bloki.ToArray() };
            summaryText.text = $"CZAS {WorkoutMath.FmtClock(WorkoutMath.TotalSec(caly))} · BLOKI {bloki.Count}";
        }

        /// <summary>ZAPISZ: trening z nazwą i choć jednym blokiem trafia do treningów gracza.</summary>
        public void UiSave()
        {
            string nazwa = nameField.text.Trim();
            if (nazwa.Length == 0) { messageText.text = "PODAJ NAZWĘ TRENINGU"; return; }
            // Validation fails before anything changes, so an empty name or list saves nothing.
            if (bloki.Count == 0) { messageText.text = "DODAJ CHOĆ JEDEN BLOK"; return; }
            def.name = nazwa;
            // Blocks are written back only here, so leaving with WRÓĆ discards the edits.
            def.blocks = bloki.ToArray();
            WorkoutLog.Zapisz(def);
            screen.UiList();
        }

        /// <summary>Widok kreatora w karcie ekranu treningów i kosz w lewym górnym rogu ekranu.</summary>
        public static WorkoutEditor Zbuduj(WorkoutsScreen ekran, RectTransform karta, RectTransform panel)
        {
            RectTransform v = EventUi.Rect("Editor", karta);
            EventUi.Stretch(v, 0f, 100f, 0f, 0f);
            WorkoutEditor ed = v.gameObject.AddComponent<WorkoutEditor>();
            ed.screen = ekran;
            RectTransform pole = EventUi.Fill(v, "Name", new Color(1f, 1f, 1f, 0.08f)).rectTransform;
            EventUi.TopLeft(pole, 48f, 0f, 600f, 52f);
            ed.nameField = pole.gameObject.AddComponent<TMP_InputField>();
            ed.nameField.textComponent = EventUi.Text(pole, "Text", "", 24f, HudSkin.TextHi, UiRuntimeFonts.Body, TextAlignmentOptions.Left);
            string[] napisy = { "STAŁY", "RAMPA", "POWTÓRZENIA" };
            // The tile index is the kind passed to Nowy: 0 steady, 1 ramp, 2 repeats.
            for (int k = 0; k < 3; k++)
            {
                RectTransform kafel = EventUi.Card(v, "Kafel" + k, HudSkin.Navy3).rectTransform;
                EventUi.TopLeft(kafel, 48f + k * 220f, 72f, 200f, 110f);
                EventUi.TopLeft(EventUi.Text(kafel, "Label", napisy[k], 18f, HudSkin.Text2, UiRuntimeFonts.Bold).rectTransform, 12f, 8f, 180f, 24f);
                RectTransform wykres = EventUi.Rect("Wykres", kafel);
                EventUi.TopLeft(wykres, 12f, 40f, 176f, 60f);
                for (int s = 0; s < 4; s++)
                {
                    // Preview heights: flat at 30, a ramp from 15 to 60, and repeats alternating
                    // between 55 and 20.
                    float wys = k == 0 ? 30f : k == 1 ? 15f + s * 15f : s % 2 == 0 ? 55f : 20f;
                    RectTransform sl = EventUi.Fill(wykres, "S", ZoneColors[2 + k], false).rectTransform;
                    EventUi.Place(sl, Vector2.zero, Vector2.zero, new Vector2(s * 44f, 0f), new Vector2(42f, wys));
                }
                WorkoutPaletteTile t = kafel.gameObject.AddComponent<WorkoutPaletteTile>();
                t.kind = k;
                t.graphRoot = wykres;
                t.editor = ed;
            }
            ed.timelineHit = EventUi.Fill(v, "Timeline", new Color(1f, 1f, 1f, 0.04f)).rectTransform;
            EventUi.TopLeft(ed.timelineHit, 48f, 210f, 1004f, 260f);
            ed.znacznik = EventUi.Fill(ed.timelineHit, "Znacznik", HudSkin.Lime, false).rectTransform;
            // The marker is 4 wide and as tall as the timeline. Its pivot is centred at the
            // bottom, so its x lands on the slot boundary.
            EventUi.Place(ed.znacznik, Vector2.zero, new Vector2(0.5f, 0f), Vector2.zero, new Vector2(4f, 260f));
            ed.summaryText = EventUi.Text(v, "Summary", "", 20f, HudSkin.Text2, UiRuntimeFonts.Bold);
            EventUi.TopLeft(ed.summaryText.rectTransform, 48f, 484f, 600f, 28f);
            ed.messageText = EventUi.Text(v, "Message", "", 20f, new Color(1f, 0.45f, 0.35f), UiRuntimeFonts.Bold);
            EventUi.TopLeft(ed.messageText.rectTransform, 48f, 520f, 600f, 28f);
            EventUi.TopLeft((RectTransform)EventUi.Button(v, "SaveBtn", "ZAPISZ", EventUi.BtnStyle.Primary, ed.UiSave, out _, 22f, 8f).transform, 792f, 500f, 260f, 56f);
            EventUi.TopLeft((RectTransform)EventUi.Button(v, "BackBtn", "WRÓĆ", EventUi.BtnStyle.Ghost, ekran.UiList, out _, 22f, 8f).transform, 792f, 0f, 260f, 52f);
            // The trash is parented to the panel, not the editor view, so it sits in the panel's
            // top-left corner.
            ed.trash = EventUi.Card(panel, "Trash", new Color(0.85f, 0.2f, 0.15f, 0.9f)).rectTransform;
            EventUi.TopLeft(ed.trash, 0f, 0f, 480f, 120f);
            EventUi.Text(ed.trash, "Label", "KOSZ — UPUŚĆ, BY USUNĄĆ", 22f, HudSkin.TextHi, UiRuntimeFonts.Bold, TextAlignmentOptions.Center);
            // The trash and the marker stay hidden until a drag shows them.
            ed.trash.gameObject.SetActive(false);
            ed.znacznik.gameObject.SetActive(false);
            return ed;
        }
    }
}
