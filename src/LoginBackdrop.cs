using UnityEngine;
using UnityEngine.UI;

namespace GarvoRia
{
    /// <summary>Tło bramki logowania: kolor tła powoli faluje między granatami palety.</summary>
    public class LoginBackdrop : MonoBehaviour
    {
        Graphic tlo;

        void Awake() { tlo = GetComponent<Graphic>(); }

        void Update()
        {
            // One full swing takes about 16 s.
            if (tlo != null) tlo.color = Color.Lerp(HudSkin.Navy, HudSkin.Navy2, 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 0.4f));
        }
    }
}
