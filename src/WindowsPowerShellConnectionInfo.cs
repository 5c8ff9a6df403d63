/*
 * Picks a local runspace or a WSMan remote runspace from ConnInfo, then binds the cmdlet script to
 * it without any CIM session. CreateRunspace must run before CreatePowerShell, which attaches its
 * PowerShell object to the opened Runspace.
 */
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;

namespace PowerShellCmdletsRestServer
{
    /*
     * Runs the cmdlet in a local runspace, or, when ConnInfo names a machine,
     * in a remote runspace over WSMan to that machine.
     */
    public class WindowsPowerShellConnectionInfo : PowerShellConnectionInfo
    {
        private const string SHELL_URI = "http://schemas.microsoft.com/powershell/Microsoft.PowerShell";

        public WindowsPowerShellConnectionInfo(MainModel model, string cmdlet) : base(model, cmdlet)
        {
        }

        public override void CreateRunspace()
        {
            ConnectionModel connInfo = Model.ConnInfo;
            // A null ConnInfo and an empty MachineName both mean local, and the credential and TLS
            // settings are then not used.
            if (string.IsNullOrEmpty(connInfo?.MachineName))
            {
                Runspace = RunspaceFactory.CreateRunspace();
            }
            else
            {
                SecureString password = new SecureString();
                // A null Password gives an empty SecureString rather than an exception.
                foreach (char c in connInfo.Password ?? "")
                {
                    password.AppendChar(c);
                }
                PSCredential credential = new PSCredential(connInfo.UserName, password);

                // SHELL_URI selects the default PowerShell endpoint on the target, which is
                // reached under the /wsman application path.
                WSManConnectionInfo wsmanInfo = new WSManConnectionInfo(connInfo.UseSsl, connInfo.MachineName, connInfo.Port, "/wsman", SHELL_URI, credential);
                wsmanInfo.SkipCACheck = connInfo.SkipCACheck;
                wsmanInfo.SkipCNCheck = connInfo.SkipCNCheck;
                wsmanInfo.SkipRevocationCheck = connInfo.SkipRevocationCheck;
                // OperationTimeout is in milliseconds, so 30 seconds becomes 30000.
                wsmanInfo.OperationTimeout = connInfo.OperationTimeoutSec * 1000;

                Runspace = RunspaceFactory.CreateRunspace(wsmanInfo);
            }
            Runspace.Open();
        }

        public override void CreatePowerShell()
        {
            PowerShell = PowerShell.Create();
            PowerShell.Runspace = Runspace;
            // false leaves -CimSession $Session off the cmdlet call, since no CIM session exists
            // on this path.
            PowerShell.AddScript(PowerShellScriptUtilities.CreateScriptWithCmdletAndParameters(Cmdlet, Model, false));
        }
    }
}
