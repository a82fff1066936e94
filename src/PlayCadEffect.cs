using UnityEngine;

namespace GarvoRia
{
    /// <summary>Efekt kadencji pokazu: koła na kąt z pokazu i postać uniesiona w rytmie korby.</summary>
    public class PlayCadEffect : MonoBehaviour
    {
        public static PlayCadEffect Instance { get; private set; }

        private BikeSync bike;
        private Transform postac;
        private float kol, air;
        private bool nowe;

        void Awake()
        {
            Instance = this;
            bike = GetComponent<BikeSync>();
            postac = transform.Find("Postac");
        }

        void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        /// <summary>Wyniki TelemetryReplay.UstawReel: kąt koła [deg] i uniesienie [m].</summary>
        public void OnCadence(float kol, float air)
        {
            this.kol = kol;
            this.air = air;
            nowe = true;
        }

        // Po BikeSync (Update), więc koła stoją na kącie pokazu w klatce, w której przyszedł.
        void LateUpdate()
        {
            if (!nowe) return;
            nowe = false;
            if (bike != null && bike.wheels != null)
                foreach (Transform w in bike.wheels) w.localRotation = Quaternion.Euler(kol, 0f, 0f);
            if (postac != null) postac.localPosition = new Vector3(0f, air, 0f);
        }
    }
}
