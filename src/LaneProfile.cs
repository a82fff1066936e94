using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Planowany tor jazdy w poprzek drogi (na obiekcie RoadPath): przed łukiem zawodnik
    /// ścina do jego wnętrza, na prostej jedzie na pasie bazowym.
    /// </summary>
    public class LaneProfile : MonoBehaviour
    {
        /// <summary>Na ilu metrach przed sobą zawodnik patrzy na łuk.</summary>
        private const float PrzedM = 25f;
        /// <summary>Zejście w bok [m] na stopień zmiany kursu i jego limit.</summary>
        private const float CiecieNaStopien = 0.03f;
        private const float MaxCiecieM = 1.2f;

        private RoadPath path;

        /// <summary>Przesunięcie w bok [m, + = w prawo] na d przy pasie bazowym laneBase.</summary>
        public float Lane(float d, float laneBase)
        {
            if (path == null) path = GetComponent<RoadPath>();
            if (path == null) return laneBase;
            // Skręt w prawo (kurs rośnie) = ścinanie w prawo, do wnętrza łuku.
            float zmiana = Mathf.DeltaAngle(path.Kurs(d), path.Kurs(d + PrzedM));
            return laneBase + Mathf.Clamp(zmiana * CiecieNaStopien, -MaxCiecieM, MaxCiecieM);
        }
    }
}
