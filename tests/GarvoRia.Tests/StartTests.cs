using System.Diagnostics;
using System.IO;
using Xunit;

namespace GarvoRia.Tests
{
    public class StartTests
    {
        /// <summary>Runs the built program with the given standard input; returns its exit code and output.</summary>
        internal static (int code, string log) Uruchom(string stdin, params string[] args)
        {
            string dll = Path.Combine(System.AppContext.BaseDirectory, "GarvoRia.dll");
            var psi = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            psi.ArgumentList.Add(dll);
            foreach (string a in args) psi.ArgumentList.Add(a);
            psi.Environment["STANDIN_DATA"] = Directory.CreateTempSubdirectory("garvoria").FullName;
            using Process p = Process.Start(psi);
            p.StandardInput.Write(stdin);
            p.StandardInput.Close();
            string log = p.StandardOutput.ReadToEnd();
            Assert.True(p.WaitForExit(120000), "the program did not quit");
            return (p.ExitCode, log);
        }

        [Fact]
        public void ProgramKonczySieNaQuitZKodem0()
        {
            var (code, log) = Uruchom("wait 0.5\nquit\n");
            Assert.Equal(0, code);
            Assert.DoesNotContain("[exception]", log);
        }
    }
}
