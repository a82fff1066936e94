using UnityEngine;

namespace GarvoRia
{
    /// <summary>Bramka aktualizacji aplikacji.</summary>
    public class UpdateGate : MonoBehaviour
    {
    }
}
