using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Obecność na trasach w przeglądarce tras: ilu zawodników jedzie teraz na każdej trasie
    /// ({"rooms":{routeId:n}}), z plakietką „● n” na wierszu trasy i sumą na kaflu cyklu.
    /// </summary>
    public class RoutePresence : MonoBehaviour
    {
        static readonly Dictionary<string, int> pokoje = new Dictionary<string, int>();

        /// <summary>Takes the counts from {"rooms":{routeId:n,…}}; the previous counts are dropped.</summary>
        public static void Parsuj(string json)
        {
            pokoje.Clear();
            Match rooms = Regex.Match(json ?? "", "\"rooms\"\\s*:\\s*\\{([^}]*)\\}");
            foreach (Match m in Regex.Matches(rooms.Groups[1].Value, "\"([^\"]+)\"\\s*:\\s*(\\d+)"))
                pokoje[m.Groups[1].Value] = int.Parse(m.Groups[2].Value);
        }

        /// <summary>Paints the counts on the browser's route rows and cycle tiles; 0 hides the badge.</summary>
        public void Maluj()
        {
            RouteBrowser b = GetComponent<RouteBrowser>();
            b.Uzgodnij();
            foreach (Transform kafel in b.cyclesRow)
            {
                int suma = 0;
                foreach (Transform wiersz in b.routeLists[kafel.GetComponent<RouteClick>().index].transform)
                {
                    pokoje.TryGetValue(wiersz.name.Substring("Row_".Length), out int n);
                    Plakietka(wiersz, n);
                    suma += n;
                }
                Plakietka(kafel, suma);
            }
        }

        static void Plakietka(Transform rodzic, int n)
        {
            Transform t = rodzic.Find("Obecni");
            if (t == null)
            {
                TMP_Text nowy = EventUi.Text((RectTransform)rodzic, "Obecni", "", 26f, HudSkin.Lime, UiRuntimeFonts.Bold, TextAlignmentOptions.BottomRight);
                EventUi.Stretch(nowy.rectTransform, 0f, 0f, 16f, 10f);
                t = nowy.transform;
            }
            t.GetComponent<TMP_Text>().text = "● " + n;
            t.gameObject.SetActive(n > 0);
        }
    }
}
