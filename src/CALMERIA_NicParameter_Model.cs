/*
 * Request models for the NIC parameter routes, bound from the request body and passed to the
 * invoke helper. Shared members such as Identifier come from MainModel.
 */
using System.Management.Automation;
using Newtonsoft.Json.Linq;

namespace PowerShellCmdletsRestServer
{
    public class GetCALMERIANicParameter_Model : MainModel
    {
		public string FunctionHandle { get; set; }

		public string Name { get; set; }

    }

    public class SaveCALMERIANicParametersToXML_Model : MainModel
    {
        public string FunctionHandle { get; set; }

        public string Name { get; set; }

        public string ResultMessage { get; set; }

        /// <summary>
        /// The save route overwrites this with a path built from a freshly generated identifier.
        /// </summary>
        public string FunctionAdvancedParametersXMLFile { get; set; }
    }

    public class SetCALMERIANicParametersFromXML_Model : MainModel
    {
        public string FunctionHandle { get; set; }

        public string Name { get; set; }

        public string ResultMessage { get; set; }

        /// <summary>
        /// The set route overwrites this with the path built from the request's Identifier.
        /// </summary>
        public string FunctionAdvancedParametersXMLFile { get; set; }
    }
}
