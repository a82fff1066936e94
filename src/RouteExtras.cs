using UnityEngine;

namespace GarvoRia
{
    /// <summary>Dodatkowe dane tras.</summary>
    public class RouteExtras : MonoBehaviour
    {
    }
}
