using System.Management.Automation;

namespace PowerShellCmdletsRestServer
{
    public class GetCALMERIAManagedRemoteHost_Model : MainModel
    {

    }
}
