/*
 * Request model for the stats route; FunctionHandle is bound from the body as a string.
 */
using System.Management.Automation;
using Newtonsoft.Json.Linq;

namespace PowerShellCmdletsRestServer
{
    public class GetCALMERIANdisStatsInfo_Model : MainModel
    {
		public string FunctionHandle { get; set; }

    }
}
