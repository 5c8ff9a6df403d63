/*
 * Ties a MainModel and cmdlet name to a runspace and PowerShell instance. The constructor sets
 * Model and Cmdlet, then calls CreateRunspace and then CreatePowerShell. Both overrides run before
 * any subclass constructor body.
 */
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace PowerShellCmdletsRestServer
{
    public abstract class PowerShellConnectionInfo
    {
        public MainModel Model { get; set; }
        public Runspace Runspace { get; set; }
        public PowerShell PowerShell { get; set; }
        protected string Cmdlet;

        protected PowerShellConnectionInfo(MainModel model, string cmdlet)
        {
            Model = model;
            Cmdlet = cmdlet;
            CreateRunspace();
            CreatePowerShell();
        }

        public abstract void CreateRunspace();
        public abstract void CreatePowerShell();
    }
}
