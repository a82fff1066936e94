using UnityEngine.StandIn;

namespace GarvoRia
{
    /// <summary>Start programu: buduje scenę bazową i oddaje pętlę klatek silnikowi; kod wyjścia z Application.Quit.</summary>
    public static class Program
    {
        public static int Main()
        {
            return Player.Run(ScenaBazowa.Zbuduj);
        }
    }
}
