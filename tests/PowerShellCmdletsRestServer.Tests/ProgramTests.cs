/*
 * Launches the built server as a separate dotnet process and judges it only by its console output,
 * exit code, files and HTTP answers. Start puts stubs/bin ahead of PATH, points PSModulePath at
 * stubs/modules and hands a service state file over through SERVICE_CONTROL_STATE. Run adds the
 * full read of the output and the check for exit code 0. The console test uses the fixed port 7777
 * and the log file beside the program.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace PowerShellCmdletsRestServer.Tests
{
    /* The program itself, run as its own process. */
    public class ProgramTests
    {
        /// <summary>
        /// The DLL sits beside the test assembly; the install test expects the same path with .exe
        /// as the registered binary.
        /// </summary>
        private static readonly string Program = Path.Combine(AppContext.BaseDirectory, "PowerShellCmdletsRestServer.dll");

        private static Process Start(string argument, string serviceState = null)
        {
            var startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardInput = true, UseShellExecute = false };
            startInfo.ArgumentList.Add(Program);
            startInfo.ArgumentList.Add(argument);
            // Executables in stubs/bin are found before any of the same name elsewhere on PATH.
            startInfo.Environment["PATH"] = Path.Combine(ServerFixture.RepoRoot, "stubs", "bin") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            startInfo.Environment["PSModulePath"] = Path.Combine(ServerFixture.RepoRoot, "stubs", "modules");
            // The install test reads this file back as one tab-separated line per service; the
            // other tests pass an empty value.
            startInfo.Environment["SERVICE_CONTROL_STATE"] = serviceState ?? "";
            return Process.Start(startInfo);
        }

        private static string Run(string argument, string serviceState = null)
        {
            using (Process process = Start(argument, serviceState))
            {
                // Output is read to the end before waiting, because a child that fills the
                // redirected pipe would block and WaitForExit would never return.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // The program's output becomes the failure message, so a failing run shows what it
                // printed.
                Assert.True(process.ExitCode == 0, output);
                return output;
            }
        }

        /// <summary>
        /// An unknown switch must print the usage line and end with exit code 1 instead of starting
        /// anything.
        /// </summary>
        [Fact]
        public void UnsupportedArgumentPrintsTheUsageAndExitsWithOne()
        {
            using (Process process = Start("-bogus"))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Contains("Try -console, -install, -uninstall", output);
                Assert.Equal(1, process.ExitCode);
            }
        }

        [Fact]
        public void InstallCreatesAndStartsTheServiceOnceAndUninstallRemovesIt()
        {
            // A fresh file per run keeps repeated or parallel runs from sharing service state;
            // File.Delete in the finally block does nothing for a file that is absent, so cleanup
            // cannot fail on the .lock file.
            string state = Path.Combine(Path.GetTempPath(), "services-" + Guid.NewGuid() + ".tsv");
            // One tab-separated record: name, binary path, start type, state and description.
            string expected = string.Join("\t", "MiviBex PowerShell Cmdlets REST Server", Program.Replace(".dll", ".exe"), "auto", "Running",
                                          "This service allows MiviBex PowerShell cmdlets to be accessed via a REST interface.");
            try
            {
                Run("-install", state);
                Assert.Equal(new[] { expected }, File.ReadAllLines(state));

                // A second install must leave no "[SC]" output and still exactly one record, so
                // install is idempotent.
                string again = Run("-install", state);
                Assert.DoesNotContain("[SC]", again);
                Assert.Equal(new[] { expected }, File.ReadAllLines(state));

                // Uninstall must report STOPPED and leave the state file with no lines.
                string removed = Run("-uninstall", state);
                Assert.Contains("STOPPED", removed);
                Assert.Empty(File.ReadAllLines(state));
            }
            finally
            {
                File.Delete(state);
                File.Delete(state + ".lock");
            }
        }

        [Fact]
        public async Task ConsoleServesOnPort7777AndLogsBesideTheProgram()
        {
            string log = Path.Combine(AppContext.BaseDirectory, "MiviBexPowerShellCmdletsRESTServer.txt");
            // Only text appended after this length is searched later, so an old log line from an
            // earlier run cannot make the test pass.
            long logLength = File.Exists(log) ? new FileInfo(log).Length : 0;
            using (Process process = Start("-console"))
            using (var client = new HttpClient())
            {
                string ping = null;
                // Up to 120 tries with 500 ms pauses after refused connections give the server
                // about a minute to start; if it never answers, ping stays null and the next
                // assertion fails.
                for (int i = 0; i < 120 && ping == null; i++)
                {
                    try
                    {
                        ping = await client.GetStringAsync("http://localhost:7777/ping");
                    }
                    catch (HttpRequestException)
                    {
                        await Task.Delay(500);
                    }
                }
                Assert.Equal("{\"value\":\"ping!\"}", ping);

                // A line on standard input ends console mode; the process then has 30 seconds to
                // exit.
                process.StandardInput.WriteLine();
                Assert.True(process.WaitForExit(30000));
            }
            // FileShare.ReadWrite lets the log be opened even while another handle still holds it
            // for writing.
            using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                reader.BaseStream.Seek(logLength, SeekOrigin.Begin);
                Assert.Contains("MiviBex PowerShell Cmdlets REST Server running on http://0.0.0.0:7777/", reader.ReadToEnd());
            }
        }
    }
}
