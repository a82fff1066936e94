using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace GarvoRia.Tests
{
    /// <summary>
    /// SmokeRunner's command-line modes: the built program run as a process with the mode's flags, a
    /// temporary STANDIN_DATA and the stand-in servers (League through STANDIN_HOSTS, the bridge by flag).
    /// </summary>
    public class SmokeRunnerTests : IClassFixture<Serwery>
    {
        /// <summary>
        /// One fixture instance is shared by every test in the class, so runs other than the
        /// bridge-check theory talk to the same League and bridge processes.
        /// </summary>
        readonly Serwery serwery;

        public SmokeRunnerTests(Serwery serwery) { this.serwery = serwery; }

        /// <summary>Runs the program with the flags (and standard input); returns its exit code, log and data folder.</summary>
        (int code, string log, string dane) Tryb(string stdin, params string[] flagi) => Tryb(serwery, stdin, flagi);

        /// <summary>
        /// Takes the servers explicitly so a test can pass its own Serwery; the instance overload
        /// above always passes the class fixture.
        /// </summary>
        static (int code, string log, string dane) Tryb(Serwery serwery, string stdin, params string[] flagi)
        {
            // A new folder on each call keeps the saved settings and output files of one run out
            // of the next; it is returned so the caller can inspect what the mode wrote.
            string dane = Directory.CreateTempSubdirectory("garvoria-smoke").FullName;
            var psi = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            psi.ArgumentList.Add(Path.Combine(System.AppContext.BaseDirectory, "GarvoRia.dll"));
            foreach (string a in flagi.Concat(new[] { "-garvoria-bridge", serwery.BridgeUrl })) psi.ArgumentList.Add(a);
            psi.Environment["STANDIN_DATA"] = dane;
            psi.Environment["STANDIN_HOSTS"] = "league.example=" + serwery.LeagueUrl;
            using Process p = Process.Start(psi);
            // An empty script still closes input at once, so the mode must finish on its own.
            p.StandardInput.Write(stdin);
            p.StandardInput.Close();
            // Reading to the end before waiting keeps a full output pipe from stalling the child;
            // ReadToEnd returns only once the child closes its output.
            string log = p.StandardOutput.ReadToEnd();
            // 300000 ms is five minutes, longer than StartTests allows, as some modes render many
            // frames.
            Assert.True(p.WaitForExit(300000), "the program did not quit");
            // A logged "[exception]" fails the run even when the exit code is 0.
            Assert.DoesNotContain("[exception]", log);
            return (p.ExitCode, log, dane);
        }

        static void Pliki(string dane, params string[] pliki)
        {
            // The assertion message names the missing file.
            foreach (string f in pliki) Assert.True(File.Exists(Path.Combine(dane, f)), f + " missing");
        }

        [Fact]
        public void Smoke_loads_every_route_and_checks_maps_and_shaders()
        {
            var (code, log, _) = Tryb("", "-garvoria-smoke");
            Assert.Equal(0, code);
            // ok=4 matches the four routes that TrasyTests expects RouteManager to list.
            Assert.Contains("[smoke] KONIEC: ok=4 blad=0", log);
            Assert.Contains("[smoke] minimapa: 4 tras ma mape w tle", log);
        }

        /// <summary>
        /// Both the flags and the file names are space-separated strings, so "-garvoria-tour 1 0.2
        /// 0.9" becomes four arguments; the optional text is looked for only in the first image's
        /// ".txt" companion.
        /// </summary>
        [Theory]
        [InlineData("-garvoria-showroutes", "shot-cykle.png shot-szczegoly.png")]
        [InlineData("-garvoria-zgodashot", "zgoda-okienko.png zgoda-rejestracja.png", "TAK, CHCĘ")]
        [InlineData("-garvoria-strojshot", "stroj-okienko.png")]
        [InlineData("-garvoria-lookshot", "lookshot.png")]
        [InlineData("-garvoria-passhot malbork", "passhot-malbork-start.png passhot-malbork-grupa.png passhot-malbork-meta.png")]
        [InlineData("-garvoria-shotride norider", "zf-norider-0.png zf-norider-3.png")]
        [InlineData("-garvoria-tour 1 0.2 0.9", "tour-1-0-km0.2.png tour-1-7-km0.9.png")]
        [InlineData("-garvoria-shotzamek", "tour-1-0-km0.0.png tour-1-7-km1.2.png")]
        public void Shot_modes_write_their_images_and_quit_with_0(string flagi, string pliki, string tekst = null)
        {
            var (code, log, dane) = Tryb("", flagi.Split(' '));
            Assert.Equal(0, code);
            // No shot mode may log "KLIK PRZECHWYTUJE".
            Assert.DoesNotContain("KLIK PRZECHWYTUJE", log);
            Pliki(dane, pliki.Split(' '));
            // For the consent case this reads zgoda-okienko.png.txt and looks for "TAK, CHCĘ".
            if (tekst != null) Assert.Contains(tekst, File.ReadAllText(Path.Combine(dane, pliki.Split(' ')[0] + ".txt")));
        }

        [Fact]
        public void Svshots_frames_each_pin_and_fails_without_a_pin_file()
        {
            // The pin file lives in its own temporary folder, separate from the data folder Tryb
            // creates.
            string piny = Path.Combine(Directory.CreateTempSubdirectory("garvoria-piny").FullName, "piny.csv");
            // A comment header, two well-formed rows and one line without the comma-separated
            // fields; the test expects exactly two frames, sv-most and sv-rynek, so the malformed
            // line yields no image.
            File.WriteAllText(piny, "# nazwa,km,yaw,pitch,h,fov\nmost,0.5,0,-5,2,60\nzla linia\nrynek,1.2,90,0,30,50\n");
            var (code, log, dane) = Tryb("", "-garvoria-svshots", "bydgoszcz", piny, "-garvoria-woda", "31.5");
            Assert.Equal(0, code);
            Pliki(dane, "sv-most.png", "sv-rynek.png");
            Assert.False(File.Exists(Path.Combine(dane, "sv-warmup.png")));
            // The water level given by "-garvoria-woda 31.5" is logged with two decimals.
            Assert.Contains("[sv] woda: poziom 31.50 m", log);
            Assert.Contains("[sv] KONIEC: 2 kadrow", log);
            // A pin path that does not exist (".brak" appended) makes the mode exit with code 1.
            Assert.Equal(1, Tryb("", "-garvoria-svshots", "bydgoszcz", piny + ".brak").code);
        }

        [Fact]
        public void Devtest_drives_and_brakes_the_dev_throttle()
        {
            var (code, log, dane) = Tryb("", "-garvoria-devtest", "0", "-garvoria-dev");
            Assert.Equal(0, code);
            Assert.Contains("[devtest] checkbox=True", log);
            // The kilometre part of the file name is not fixed, so a wildcard is used, but exactly
            // one such image must exist.
            Assert.Single(Directory.GetFiles(dane, "devtest-0-km*.png"));
        }

        [Fact]
        public void Ftptest_finds_the_ftp_from_injected_power_and_shows_the_result()
        {
            var (code, log, dane) = Tryb("", "-garvoria-ftptest");
            Assert.Equal(0, code);
            // The four checks must be logged as True in this order, with any text between them and
            // the final "→ OK".
            Assert.Matches(@"\[ftptest\] warning=True refusal=True cooldown75=True ftpmark=True .*→ OK", log);
            Pliki(dane, "ftptest-wynik.png");
        }

        [Theory]
        [InlineData("-garvoria-workouttest", "workouttest-raport.png")]
        [InlineData("-garvoria-kilkatest", "kilkatest-trasa2.png kilkatest-raport.png")]
        public void Bridge_checks_ride_the_simulated_trainer_to_a_result(string flaga, string pliki)
        {
            using Serwery szybki = Serwery.Z("--speed", "4");
            // The static overload is used to run against the faster servers created just above,
            // which are disposed when the test ends.
            var (code, log, dane) = Tryb(szybki, "", flaga);
            Assert.Equal(0, code);
            Assert.Contains("→ OK", log);
            Pliki(dane, pliki.Split(' '));
        }

        [Fact]
        public void Corner_and_fps_measure_a_stretch_of_route()
        {
            var (code, log, dane) = Tryb("", "-garvoria-corner", "malbork", "0.2", "0.35", "60");
            Assert.Equal(0, code);
            // The start and end kilometres appear with two decimals in the file name: 0.2 and 0.35
            // give 0.20-0.35.
            string[] csv = File.ReadAllLines(Path.Combine(dane, "corner-malbork-0.20-0.35.csv"));
            Assert.StartsWith("t;d;v;riderYaw", csv[0]);
            // More than ten lines means the header plus at least ten data rows.
            Assert.True(csv.Length > 10);
            Assert.Contains("[corner] KONIEC", log);

            (code, log, dane) = Tryb("", "-garvoria-fps", "wulkan", "0.5", "2", "-garvoria-fpsshot", "-garvoria-nohud");
            Assert.Equal(0, code);
            // The kilometre is logged with two decimals and the rate with exactly one.
            Assert.Matches(@"\[fps\] wulkan km 0\.50: \d+\.\d kl/s", log);
            // One image is expected per kilometre passed, named with one decimal: 0.5 gives km0.5
            // and 2 gives km2.0.
            Pliki(dane, "fps-wulkan-km0.5.png", "fps-wulkan-km2.0.png");
        }

        /// <summary>
        /// The "\\n" in these strings is a backslash followed by n, not a line break, so that is
        /// exactly what the log or the text file must contain.
        /// </summary>
        [Theory]
        [InlineData(1, "ui-1-bramka", "LoginRoot/Karta/Tytul: KONTO LIGI")]
        [InlineData(3, "ui-3-menu")]
        [InlineData(10, "ui-10-raport")]
        [InlineData(12, "ui-12-pauza", "[ui] ESC test:")]
        [InlineData(21, "ui-21-ftp-wynik")]
        [InlineData(22, "ui-22-bt-lista-dol", "klik = modal otwarty i bez łączenia: TAK")]
        [InlineData(23, "ui-23-opcje-jazdy")]
        [InlineData(29, "ui-29-grupa-na-trasie")]
        [InlineData(5, "ui-5-trasy-szczegoly")]
        [InlineData(53, "ui-53-menu-bieganie", "Statystyki: XP 112 · TEN TYDZIEŃ 11,2 KM\\nENEA BYDGOSZCZ · 5,0 KM · 27:00 · 5:24 /KM")]
        [InlineData(3, "ui-3-menu-stats", "Statystyki: XP 558 · TEN TYDZIEŃ 34,6 KM\\nCASTLE MALBORK · 12,0 KM · 20:00 · 200 W", "-garvoria-statstest")]
        public void Shotui_scene_writes_its_screenshot(int scena, string plik, string wpis = null, string flaga = null)
        {
            // Without an extra flag the string ends in a space that TrimEnd removes, so scene 3
            // gives just "-garvoria-shotui" and "3"; with "-garvoria-statstest" the split yields
            // three arguments.
            var (code, log, dane) = Tryb("", ("-garvoria-shotui " + scena + " " + flaga).TrimEnd().Split(' '));
            Assert.Equal(0, code);
            Pliki(dane, plik + ".png");
            Assert.DoesNotContain("BLAD", log);
            // Every screenshot has a ".png.txt" companion that must not be empty.
            string teksty = File.ReadAllText(Path.Combine(dane, plik + ".png.txt"));
            Assert.NotEqual("", teksty);
            // The expected entry may appear in either the log or the companion file, since the two
            // are joined before the check.
            if (wpis != null) Assert.Contains(wpis, log + teksty);
        }

        [Fact]
        public void Reel_films_segments_and_otherwise_replays_the_show()
        {
            var (code, _, dane) = Tryb("", "-garvoria-reel", "malbork", "0.3:1", "-garvoria-reelriders", "Ala|5|1|3|lotto");
            Assert.Equal(0, code);
            // The segment "0.3:1" must produce exactly 30 JPEG frames in a folder named after the
            // route, the start kilometre with two decimals and "follow".
            Assert.Equal(30, Directory.GetFiles(Path.Combine(dane, "reel", "malbork_0.30_follow"), "f_*.jpg").Length);

            string log;
            (code, log, _) = Tryb("wait 25\nquit\n", "-garvoria-reel", "malbork", "-garvoria-reelriders", "Ala|5|1|3|lotto");
            Assert.Equal(0, code);
            Assert.Contains("[reel] rywale: Ala", log);
        }

        [Fact]
        public void Clip_renders_the_steepest_kilometre_frame_by_frame()
        {
            // 3307 frames at 24 fps of game time: the run is cut after the first frames (wait counts game time).
            var (code, log, dane) = Tryb("wait 7.8\nquit\n", "-garvoria-clip", "3");
            Assert.Equal(0, code);
            // The whole summary line must match: route number, length, climb range, gain and frame
            // count.
            Assert.Contains("[klip] trasa #3 16.58 km · podjazd km 3.12–4.36 (+24 m) · 3307 klatek", log);
            // Frames are numbered with five digits; only the first one is checked, as the run is
            // cut short.
            Assert.True(File.Exists(Path.Combine(dane, "clip", "f_00000.png")));
        }
    }
}
