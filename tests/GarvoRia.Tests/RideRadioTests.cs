/*
 * Drives the in-ride radio through the base scene. Each test starts from cleared radio PlayerPrefs
 * and an empty music folder, writes WAV or junk files into that folder, and then clicks the RADIO
 * button or the volume slider, or switches between the menu and riding. The tests check playback
 * state, saved preferences, the play order within each round and how many read failures it takes
 * before the radio gives up. Loading files takes real time, so the waits go through Serwery.Czekaj
 * rather than fixed frame counts.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarvoRia;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace GarvoRia.Tests
{
    public class RideRadioTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test. Clearing the on and volume keys and every file
        /// in RadioDir here keeps earlier tests from deciding what plays.
        /// </summary>
        public RideRadioTests()
        {
            Player.Reset();
            PlayerPrefs.DeleteKey(RideRadio.KeyOn);
            PlayerPrefs.DeleteKey(RideRadio.KeyVol);
            PlayerPrefs.Save();
            Directory.CreateDirectory(RideRadio.RadioDir);
            foreach (string f in Directory.GetFiles(RideRadio.RadioDir)) File.Delete(f);
        }

        /// <summary>The base scene, in a ride (FREE RIDE from the menu).</summary>
        static RideRadio Scena()
        {
            ScenaBazowa.Zbuduj();
            RideRadio radio = Object.FindAnyObjectByType<RideRadio>();
            // The radio is only meant to play while riding, so each scene first enters free ride
            // from the menu.
            radio.menu.UiFreeRide();
            return radio;
        }

        /// <summary>A silent WAV of the given length in the music folder; 0 s writes a file that is not audio.</summary>
        static void Utwor(string nazwa, float s)
        {
            string sciezka = Path.Combine(RideRadio.RadioDir, nazwa);
            // Text under an audio extension gives a file the radio cannot read as a clip.
            if (s <= 0f) { File.WriteAllText(sciezka, "to nie jest dźwięk"); return; }
            // A mono 8-bit clip at 8000 Hz has one byte per sample, so 0.3 s gives 2400 data
            // bytes. The RIFF size of 36 + n counts the 36 header bytes after the size field.
            int n = (int)(8000 * s);
            using var w = new BinaryWriter(File.Create(sciezka));
            w.Write("RIFF".ToCharArray()); w.Write(36 + n); w.Write("WAVEfmt ".ToCharArray());
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
            w.Write("data".ToCharArray()); w.Write(n); w.Write(new byte[n]);
        }

        static void Kliknij(Vector2 p)
        {
            StandInInput.Click(p);
            Player.Frames(2);
        }

        static Vector2 Srodek(string nazwa)
        {
            Assert.True(StandInInput.CentreOf(nazwa, out Vector2 p));
            return p;
        }

        /// <summary>Names of the clips the radio starts, in order, until n have started (real time passes for file loads).</summary>
        static List<string> Grane(RideRadio radio, int n)
        {
            var grane = new List<string>();
            AudioClip ostatni = null;
            float czas = 0f;
            Serwery.Czekaj(() =>
            {
                AudioClip c = radio.source.clip;
                if (c == null || !radio.source.isPlaying) return false;
                // A new start is either a different clip or the same clip whose time jumped back.
                // The second case catches a track that is replayed because it is the only one
                // left.
                if (c != ostatni || radio.source.time < czas) grane.Add(c.name);
                ostatni = c;
                czas = radio.source.time;
                return grane.Count >= n;
            });
            return grane;
        }

        [Fact]
        public void Przycisk_RADIO_w_jezdzie_wlacza_i_wylacza_granie()
        {
            RideRadio radio = Scena();
            Kliknij(Srodek("RadioBtn"));
            Player.RunFor(1f);
            Assert.True(radio.source.isPlaying);
            // With the folder empty, the built-in "Cisza" clip plays at the default volume, and
            // turning the radio on is saved at once.
            Assert.Equal("Cisza", radio.source.clip.name);
            Assert.Equal(RideRadio.DefaultVol, radio.source.volume, 3);
            Assert.Equal(1, PlayerPrefs.GetInt(RideRadio.KeyOn));

            Kliknij(Srodek("RadioBtn"));
            Player.RunFor(0.5f);
            Assert.False(radio.source.isPlaying);
            Assert.Equal(0, PlayerPrefs.GetInt(RideRadio.KeyOn));
        }

        [Fact]
        public void Radio_milknie_w_menu_i_gra_dalej_po_powrocie_do_jazdy()
        {
            Utwor("dlugi.wav", 30f);
            PlayerPrefs.SetInt(RideRadio.KeyOn, 1);
            RideRadio radio = Scena();
            Assert.True(Serwery.Czekaj(() => radio.source.isPlaying && radio.source.clip.name == "dlugi"));
            Player.RunFor(2f);
            // Opening the menu pauses the clip and sets the volume to 0, keeping its position.
            // Returning to the ride resumes within 0.1 s of where it stopped.
            radio.menu.PokazMenu();
            Player.RunFor(1f);
            Assert.False(radio.source.isPlaying);
            Assert.Equal(0f, radio.source.volume);
            float czas = radio.source.time;
            Assert.True(czas > 1.9f);

            radio.menu.UiFreeRide();
            Player.Frames(2);
            Assert.True(radio.source.isPlaying);
            Assert.Equal(czas, radio.source.time, 1);
        }

        [Fact]
        public void Glosnosc_z_suwaka_zostaje_na_nastepne_uruchomienie()
        {
            RideRadio radio = Scena();
            var rogi = new Vector3[4];
            ((RectTransform)radio.slider.transform).GetWorldCorners(rogi);
            // The click lands a quarter of the way along the slider at its vertical centre, which
            // sets 25 %.
            Kliknij(new Vector2(Mathf.Lerp(rogi[0].x, rogi[2].x, 0.25f), (rogi[0].y + rogi[2].y) / 2f));
            Assert.Equal("25%", radio.valueText.text);

            // PlayerPrefs outlive Player.Reset, so the rebuilt scene reads back the saved 25 %.
            Player.Reset();
            radio = Scena();
            Assert.Equal(0.25f, radio.slider.value, 2);
            Assert.Equal("25%", radio.valueText.text);
        }

        [Fact]
        public void Utwory_z_folderu_graja_po_kolei_kazdy_raz_w_rundzie_i_po_koncu_idzie_nastepny()
        {
            Utwor("a.wav", 0.3f);
            Utwor("b.wav", 0.3f);
            PlayerPrefs.SetInt(RideRadio.KeyOn, 1);
            // Two full rounds of three tracks are six starts. Each round is sorted before
            // comparing, so the order within a round does not matter, only that each track plays
            // once per round. Ordinal comparison puts "Cisza" before "a".
            List<string> grane = Grane(Scena(), 6);
            var runda = new[] { "Cisza", "a", "b" };
            Assert.Equal(runda, grane.GetRange(0, 3).OrderBy(n => n, System.StringComparer.Ordinal));
            Assert.Equal(runda, grane.GetRange(3, 3).OrderBy(n => n, System.StringComparer.Ordinal));
        }

        [Fact]
        public void Nieczytelny_plik_jest_pomijany_a_dosc_porazek_z_rzedu_wylacza_radio_z_komunikatem()
        {
            Utwor("zly.mp3", 0f);
            Utwor("a.wav", 0.2f);
            PlayerPrefs.SetInt(RideRadio.KeyOn, 1);
            RideRadio radio = Scena();
            List<string> grane = Grane(radio, 6);
            // The unreadable file is skipped without turning the radio off, while the good track
            // keeps playing.
            Assert.DoesNotContain("zly", grane);
            Assert.Contains("a", grane);
            Assert.Equal(1, PlayerPrefs.GetInt(RideRadio.KeyOn));

            // Trzy nieczytelne pliki i wbudowany utwór: wyłącza dopiero seria 4 porażek z rzędu (przez granicę rund).
            File.Delete(Path.Combine(RideRadio.RadioDir, "a.wav"));
            Utwor("zly.ogg", 0f);
            Utwor("zly.wav", 0f);
            // Turning the radio off and on again restarts playback with the folder as it now
            // stands.
            Kliknij(Srodek("RadioBtn"));
            Kliknij(Srodek("RadioBtn"));
            Assert.True(Serwery.Czekaj(() => PlayerPrefs.GetInt(RideRadio.KeyOn) == 0));
            Assert.True(radio.infoText.gameObject.activeSelf);
            Assert.Equal("RADIO: NIE MOGĘ ODCZYTAĆ PLIKÓW", radio.infoText.text);
            Player.RunFor(1f);
            Assert.False(radio.source.isPlaying);
        }
    }
}
