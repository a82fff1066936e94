using UnityEngine;
using UnityEngine.EventSystems;

namespace GarvoRia
{
    /// <summary>Kafel palety kreatora: przeciągnięty na oś wstawia blok swojego rodzaju.</summary>
    public class WorkoutPaletteTile : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>Rodzaj bloku: 0 stały, 1 rampa, 2 powtórzenia.</summary>
        public int kind;
        /// <summary>Wykres kafla; jego kopia idzie za wskaźnikiem jako duch.</summary>
        public RectTransform graphRoot;
        public WorkoutEditor editor;

        public void OnBeginDrag(PointerEventData e) { editor.BeginPaletteDrag(kind, graphRoot, e); }
        public void OnDrag(PointerEventData e) { editor.DragMove(e); }
        public void OnEndDrag(PointerEventData e) { editor.DragEnd(e); }
    }
}
