/*
 * Builds one PowerShell script that opens a CIM session to the named machine and calls the cmdlet
 * through it, then binds that script to a local runspace. CreateRunspace must run before
 * CreatePowerShell, because CreatePowerShell attaches its PowerShell object to the Runspace that
 * CreateRunspace opened.
 */
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace PowerShellCmdletsRestServer
{
    /*
     * Runs the cmdlet locally against a CIM session to the machine that ConnInfo
     * names (VMware ESXi and Linux hosts).
     */
    public class CimSessionPowerShellConnectionInfo : PowerShellConnectionInfo
    {
        public CimSessionPowerShellConnectionInfo(MainModel model, string cmdlet) : base(model, cmdlet)
        {
        }

        public override void CreateRunspace()
        {
            InitialSessionState sessionState = InitialSessionState.CreateDefault();
            // New-CimSessionOption and New-CimSession in the script come from this module, so the
            // runspace imports it before it is opened.
            sessionState.ImportPSModule(new string[] { EntryPoint.CIM_CMDLETS_DLL_PATH });
            Runspace = RunspaceFactory.CreateRunspace(sessionState);
            Runspace.Open();
        }

        public override void CreatePowerShell()
        {
            ConnectionModel connInfo = Model.ConnInfo;

            string script = PowerShellScriptUtilities.CreateScriptWithCredObject(connInfo.UserName, connInfo.Password);
            // C# prints a bool as True or False, so UseSsl set to true yields -UseSsl:$True, which
            // PowerShell reads as its true constant.
            script += "\n$SessionOption = New-CimSessionOption -UseSsl:$" + connInfo.UseSsl +
                      " -SkipCACheck:$" + connInfo.SkipCACheck +
                      " -SkipCNCheck:$" + connInfo.SkipCNCheck +
                      " -SkipRevocationCheck:$" + connInfo.SkipRevocationCheck + ";";
            // Order matters here: this line reads $Cred and $SessionOption set above, and the
            // cmdlet line added next, built with true, passes -CimSession $Session. Only
            // MachineName is escaped for single quotes; Port and OperationTimeoutSec are numbers.
            script += "\n$Session = New-CimSession -ComputerName '" + PowerShellScriptUtilities.EscapeSingleQuotedContent(connInfo.MachineName) + "'" +
                      " -Port " + connInfo.Port +
                      " -Credential $Cred" +
                      " -OperationTimeoutSec " + connInfo.OperationTimeoutSec +
                      " -SessionOption $SessionOption;";
            script += PowerShellScriptUtilities.CreateScriptWithCmdletAndParameters(Cmdlet, Model, true);

            PowerShell = PowerShell.Create();
            PowerShell.Runspace = Runspace;
            PowerShell.AddScript(script);
        }
    }
}
