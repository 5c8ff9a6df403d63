/*
 * Calls the server's helper classes directly in this process, without HTTP: script building, the
 * private QuoteLiteral through reflection, a real shell child process and the local-versus-remote
 * file path rule.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Reflection;
using System.Threading.Tasks;
using PowerShellCmdletsRestServer;
using Xunit;

namespace PowerShellCmdletsRestServer.Tests
{
    /* The rules that every cmdlet endpoint rests on. */
    public class RuleTests
    {
        [Fact]
        public void ScriptPassesModelValuesAsCmdletParameters()
        {
            // "it's" tests quote doubling, the array tests one quoted value per element, and
            // Identifier and ConnInfo must not become cmdlet parameters.
            var model = new StartCALMERIAFuncDiagnostic_Model
            {
                UniqueId = "it's",
                DiagTests = new[] { "Registers", "LED", "Loopback MAC" },
                Identifier = "not-a-parameter",
                ConnInfo = new ConnectionModel()
            };
            // Passing true puts -CimSession $Session right after the cmdlet name, ahead of the
            // model's parameters.
            string script = PowerShellScriptUtilities.CreateScriptWithCmdletAndParameters("Start-CALMERIAFuncDiagnostic", model, true);

            Assert.Contains("Start-CALMERIAFuncDiagnostic -CimSession $Session -UniqueId 'it''s' -DiagTests 'Registers' 'LED' 'Loopback MAC' ", script);
            Assert.DoesNotContain("Identifier", script);
            Assert.DoesNotContain("ConnInfo", script);

            string withBool = PowerShellScriptUtilities.CreateScriptWithCmdletAndParameters("Update-CALMERIAFirmware", new UpdateCALMERIAFirmware_Model { Reset = false }, false);
            // With false there is no CIM session argument, a false bool is written as $false, and
            // the call starts on a new line and ends with a trailing space.
            Assert.EndsWith("\nUpdate-CALMERIAFirmware -Reset $false ", withBool);
        }

        [Fact]
        public void RemoteTransferScriptsKeepMachineNamesLiteral()
        {
            // Through reflection, a renamed or changed QuoteLiteral makes GetMethod return null
            // and fails only at run time.
            MethodInfo quoteLiteral = typeof(FileTransferUtilities).GetMethod("QuoteLiteral", BindingFlags.NonPublic | BindingFlags.Static);
            // PowerShell also treats the typographic apostrophe U+2019 as a single quote, so the
            // literal must escape it; evaluating it in real PowerShell must give the name back
            // unchanged.
            string literal = (string) quoteLiteral.Invoke(null, new object[] { "O\u2019Brien-PC" });
            Assert.Equal("O\u2019Brien-PC", PowerShell.Create().AddScript(literal).Invoke().Single().ToString());
        }

        [Fact]
        public async Task PowerShellProcessWithLargeErrorOutputFailsInsteadOfHanging()
        {
            EntryPoint.logger = new FileLogOutput();
            // 200000 bytes go to standard error before anything reaches standard output, more than
            // a pipe buffer holds, so a helper that read only standard output would wait forever.
            var startInfo = new ProcessStartInfo("sh") { ArgumentList = { "-c", "head -c 200000 /dev/zero >&2; echo done" }, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            Task run = Task.Run(() => Assert.Throws<RuntimeException>(() => PowerShellProcessUtilities.CreateAndStartProcess(startInfo, "large error output")));
            // WhenAny returns whichever task ends first; if the 30-second delay wins, the helper
            // hung and Assert.Same fails, and awaiting run then surfaces any assertion failure
            // from inside it.
            Assert.Same(run, await Task.WhenAny(run, Task.Delay(TimeSpan.FromSeconds(30))));
            await run;
        }

        [Fact]
        public void ConnInfoWithOnlyDefaultsKeepsFilesOnThisMachine()
        {
            var local = new MainModel { ConnInfo = new ConnectionModel() };
            // A ConnectionModel with only default values counts as no connection, so the file
            // stays in the local transfer directory; a Linux machine type moves it to /var/tmp.
            Assert.False(Utilities.ContainsConnectionInfo(local));
            Assert.Equal(Path.Combine(FileHandler.GetFileTransferDirectory(), "id"), FileTransferUtilities.CreateRemoteFilePath(local, "id"));

            var linux = new MainModel { ConnInfo = new ConnectionModel { MachineType = "Linux" } };
            Assert.Equal("/var/tmp/id", FileTransferUtilities.CreateRemoteFilePath(linux, "id"));
        }
    }
}
