using UnityEngine;

namespace GarvoRia
{
    /// <summary>Kręci kołami roweru z prędkością zawodnika (albo overrideSpeed, gdy zawodnik jest wyłączony).</summary>
    public class BikeSync : MonoBehaviour
    {
        private const float PromienKolaM = 0.335f;

        public Transform[] wheels;
        /// <summary>Prędkość [m/s] kół, gdy RiderController jest wyłączony (np. klatki ustawiane ręcznie).</summary>
        public float overrideSpeed;

        private RiderController rider;
        private float kat;

        void Awake()
        {
            rider = GetComponentInParent<RiderController>();
        }

        void Update()
        {
            float v = rider != null && rider.isActiveAndEnabled ? rider.SmoothSpeed : overrideSpeed;
            kat = Mathf.Repeat(kat + v / PromienKolaM * Mathf.Rad2Deg * Time.deltaTime, 360f);
            if (wheels == null) return;
            foreach (Transform w in wheels)
                if (w != null) w.localRotation = Quaternion.Euler(kat, 0f, 0f);
        }
    }
}
