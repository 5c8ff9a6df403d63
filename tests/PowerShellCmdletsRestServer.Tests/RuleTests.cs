using System.IO;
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
            var model = new StartCALMERIAFuncDiagnostic_Model
            {
                UniqueId = "it's",
                DiagTests = new[] { "Registers", "LED" },
                Identifier = "not-a-parameter",
                ConnInfo = new ConnectionModel()
            };
            string script = PowerShellScriptUtilities.CreateScriptWithCmdletAndParameters("Start-CALMERIAFuncDiagnostic", model, true);

            Assert.Contains("Start-CALMERIAFuncDiagnostic -CimSession $Session -UniqueId 'it''s' -DiagTests Registers LED ", script);
            Assert.DoesNotContain("Identifier", script);
            Assert.DoesNotContain("ConnInfo", script);

            string withBool = PowerShellScriptUtilities.CreateScriptWithCmdletAndParameters("Update-CALMERIAFirmware", new UpdateCALMERIAFirmware_Model { Reset = false }, false);
            Assert.EndsWith("\nUpdate-CALMERIAFirmware -Reset $false ", withBool);
        }

        [Fact]
        public void ConnInfoWithOnlyDefaultsKeepsFilesOnThisMachine()
        {
            var local = new MainModel { ConnInfo = new ConnectionModel() };
            Assert.False(Utilities.ContainsConnectionInfo(local));
            Assert.Equal(Path.Combine(FileHandler.GetFileTransferDirectory(), "id"), FileTransferUtilities.CreateRemoteFilePath(local, "id"));

            var linux = new MainModel { ConnInfo = new ConnectionModel { MachineType = "Linux" } };
            Assert.Equal("/var/tmp/id", FileTransferUtilities.CreateRemoteFilePath(linux, "id"));
        }
    }
}
