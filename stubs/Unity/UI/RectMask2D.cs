// Stand-in for Unity's UnityEngine.UI.RectMask2D: graphics below it are drawn and hit only inside its rectangle.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
    }
}
