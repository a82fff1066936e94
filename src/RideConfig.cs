using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace GarvoRia
{
    /// <summary>Zdalna konfiguracja jazdy z Ligi, pobierana najwyżej raz na OdswiezPoSek;
    /// po błędzie zostaje ostatnia dobra.</summary>
    public static class RideConfig
    {
        const string Url = "https://league.example/wp-json/league/v1/ride/config";
        const float OdswiezPoSek = 600f;

        static float ostatniePobranie = float.NegativeInfinity;

        /// <summary>JSON z ostatniego udanego pobrania; null przed pierwszym.</summary>
        public static string Json { get; private set; }

        /// <summary>Pobiera konfigurację, gdy od ostatniej próby minęło OdswiezPoSek; host prowadzi korutynę.</summary>
        public static void FetchIfStale(MonoBehaviour host)
        {
            if (Time.unscaledTime - ostatniePobranie < OdswiezPoSek) return;
            ostatniePobranie = Time.unscaledTime;
            host.StartCoroutine(Pobierz());
        }

        static IEnumerator Pobierz()
        {
            using (UnityWebRequest req = UnityWebRequest.Get(Url))
            {
                req.timeout = 8;
                yield return req.SendWebRequest();
                if (req.result != UnityWebRequest.Result.Success || string.IsNullOrEmpty(req.downloadHandler.text))
                {
                    Debug.LogWarning("[config] nie pobrano konfiguracji (" + req.error + ") — zostaje poprzednia");
                    yield break;
                }
                Json = req.downloadHandler.text;
                Debug.Log("[config] konfiguracja jazdy pobrana");
            }
        }
    }
}
