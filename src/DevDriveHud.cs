using TMPro;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Panel DEV na HUD (z -garvoria-dev): przełącznik GearPanel/DevDriveToggle włącza DevDrive
    /// zawodnika, kroki ± zmieniają gaz [% FTP]; napis pokazuje gaz i prędkość.
    /// </summary>
    public class DevDriveHud : MonoBehaviour
    {
        public RiderController rider;
        public TMP_Text toggleLabel;
        public TMP_Text gazLabel;

        private int gaz;

        /// <summary>DevDrive wł./wył.; wyłączony oddaje zawodnika telemetrii.</summary>
        public void SetActive(bool on)
        {
            rider.SetDevDrive(on);
            rider.SetDevThrottle(gaz);
        }

        /// <summary>Gaz o deltaPct punktów procentowych (0–100).</summary>
        public void Step(int deltaPct)
        {
            gaz = Mathf.Clamp(gaz + deltaPct, 0, 100);
            rider.SetDevThrottle(gaz);
        }

        void Update()
        {
            toggleLabel.text = (rider.DevDrive ? "[X]" : "[ ]") + " DEV DRIVE";
            gazLabel.text = "GAZ " + gaz + "% · " + (rider.SmoothSpeed * 3.6f).ToString("0.0").Replace('.', ',') + " KM/H";
        }
    }
}
