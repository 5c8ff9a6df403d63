/*
 * Request model for the partition port route; the handles and the port number bind as strings.
 */
using System.Management.Automation;
using Newtonsoft.Json.Linq;

namespace PowerShellCmdletsRestServer
{
    public class GetCALMERIANicPartPortConfig_Model : MainModel
    {
		public string AdapterHandle { get; set; }

		public string FunctionHandle { get; set; }

		public string PortNumber { get; set; }

    }
}
