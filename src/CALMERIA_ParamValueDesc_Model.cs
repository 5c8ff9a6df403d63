/*
 * Request model for the parameter value description route; FunctionHandle and Name bind from the
 * body as strings.
 */
using System.Management.Automation;
using Newtonsoft.Json.Linq;

namespace PowerShellCmdletsRestServer
{
    public class GetCALMERIAParamValueDesc_Model : MainModel
    {
		public string FunctionHandle { get; set; }

		public string Name { get; set; }

    }
}
