/*
 * Runs the built program as a child process driven by a standard-input script and checks that it
 * carries out the commands and exits with code 0. Uruchom writes and closes the script before
 * reading output to the end, then waits up to 120000 ms (two minutes). Its folder-taking overload
 * lets two runs share one STANDIN_DATA, so the second starts from whatever the first saved.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace GarvoRia.Tests
{
    public class StartTests
    {
        /// <summary>Runs the built program with the given standard input; returns its exit code and output.</summary>
        internal static (int code, string log) Uruchom(string stdin, params string[] args) => Uruchom(Directory.CreateTempSubdirectory("garvoria").FullName, stdin, args);

        /// <summary>The same in the given STANDIN_DATA: a second run is a restart with the first one's PlayerPrefs.</summary>
        internal static (int code, string log) Uruchom(string dane, string stdin, string[] args)
        {
            string dll = Path.Combine(System.AppContext.BaseDirectory, "GarvoRia.dll");
            var psi = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            psi.ArgumentList.Add(dll);
            foreach (string a in args) psi.ArgumentList.Add(a);
            // Only the data folder is set here; no League host mapping or bridge flag is given.
            psi.Environment["STANDIN_DATA"] = dane;
            using Process p = Process.Start(psi);
            p.StandardInput.Write(stdin);
            p.StandardInput.Close();
            string log = p.StandardOutput.ReadToEnd();
            Assert.True(p.WaitForExit(120000), "the program did not quit");
            return (p.ExitCode, log);
        }

        [Fact]
        public void ProgramWykonujeAkcjeZWejsciaIKonczySieNaQuitZKodem0()
        {
            string shot = Path.Combine(Directory.CreateTempSubdirectory("garvoria-shot").FullName, "a.png");
            // Each command is on its own line and the script ends with quit; the shot path is
            // absolute, so the image lands in its own temporary folder, with a ".txt" of UI texts
            // beside it.
            var (code, log) = Uruchom("wait 1\nclick JazdaBezLogowania\nkey c\nkey 2\nscroll 1\nmove 900 500\nclick 960 540\nshot " + shot + "\nquit\n");
            Assert.Equal(0, code);
            Assert.DoesNotContain("[exception]", log);
            Assert.Contains("[trasy] Wulkan", log);
            Assert.True(File.Exists(shot));
            Assert.Contains("HudCanvas/FreeRidePanel/Subtitle: Wulkan", File.ReadAllText(shot + ".txt"));

            // The options panel's resolution and quality stand after a restart.
            string dane = Directory.CreateTempSubdirectory("garvoria").FullName, opcje = "wait 1\nclick JazdaBezLogowania\nkey esc\nclick Btn1\n";
            // The first run picks the resolution and quality and quits; nothing is checked from
            // it.
            Uruchom(dane, opcje + "click Res2\nclick Jakosc0\nquit\n", new[] { "-garvoria-film" });
            Uruchom(dane, opcje + "shot " + shot + "\nquit\n", new[] { "-garvoria-film" });
            // The description is read from the second run's screenshot, which only opened the
            // options, so it shows the settings saved by the first run.
            Assert.Contains("OptionsPanel/Karta/Opis: 1280×720 · jakość Low", File.ReadAllText(shot + ".txt"));
        }
    }
}
