/*
 * Request model for the DCBX route; PhyPortHandle binds as a string.
 */
using System.Management.Automation;
using Newtonsoft.Json.Linq;

namespace PowerShellCmdletsRestServer
{
    public class GetCALMERIAPhyPortDCBXInfo_Model : MainModel
    {
		public string PhyPortHandle { get; set; }

    }
}
