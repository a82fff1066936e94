using UnityEngine;

namespace GarvoRia
{
    /// <summary>Wspólne miary kart profilu: wysokość karty i podgląd stanu do zrzutów.</summary>
    public class IntervalsIcuTile : MonoBehaviour
    {
        /// <summary>&gt;0 pokazuje karty kont profilu bez pytania serwera (2 = połączone); flaga -garvoria-icushot.</summary>
        public static int DebugShot
        {
            get { return StravaTile.DebugShot; }
            set { StravaTile.DebugShot = value; }
        }

        /// <summary>Wysokość karty o tej szerokości: niska, gdy treść mieści się w wierszu, wyższa w stosie.</summary>
        public static float HeightFor(float width)
        {
            return width >= StravaTile.RowMinW ? StravaTile.RowH : StravaTile.DeskH;
        }
    }
}
