/*
 * Request models for the NIC partition configuration routes. The models are bound from the body,
 * with handles taken as strings, and shared members such as Identifier come from MainModel.
 */
using System.Management.Automation;
using Newtonsoft.Json.Linq;

namespace PowerShellCmdletsRestServer
{
    public class GetCALMERIANicPartConfig_Model : MainModel
    {
		public string AdapterHandle { get; set; }

		public string FunctionHandle { get; set; }

    }

    public class SaveCALMERIANicPartConfigToXML_Model : MainModel
    {
        public string AdapterHandle { get; set; }

        public string FunctionHandle { get; set; }

        public string ResultMessage { get; set; }

        /// <summary>
        /// The save route overwrites this with a path from a generated identifier.
        /// </summary>
        public string NPARConfigXMLFile { get; set; }
    }

    public class SetCALMERIANicPartConfigFromXML_Model : MainModel
    {
        public string AdapterHandle { get; set; }

        public string FunctionHandle { get; set; }

        public string ResultMessage { get; set; }

        /// <summary>
        /// The set route overwrites this with the path built from the request's Identifier.
        /// </summary>
        public string NPARConfigXMLFile { get; set; }
    }
}
