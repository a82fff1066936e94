using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace GarvoRia.Tests
{
    /// <summary>What the player does on screen in the job tests: a click on a visible object, the sign-in.</summary>
    internal static class Klikanie
    {
        /// <summary>Clicks the centre of the visible object named nazwa, then runs the frames the click takes.</summary>
        internal static void Klik(string nazwa, int klatki = 2)
        {
            Assert.True(StandInInput.CentreOf(nazwa, out Vector2 p), nazwa + " is not visible");
            StandInInput.Click(p);
            Player.Frames(klatki);
        }

        /// <summary>Signs in on the gate; by default with the League stand-in's account.</summary>
        internal static void Zaloguj(string email = "rider@league.example", string haslo = "garvoria")
        {
            GameObject.Find("Email").GetComponent<TMP_InputField>().text = email;
            GameObject.Find("Haslo").GetComponent<TMP_InputField>().text = haslo;
            Klik("Zaloguj");
        }
    }
}
