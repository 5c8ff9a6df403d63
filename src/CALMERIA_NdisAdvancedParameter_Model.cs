/*
 * Request models for the NDIS advanced parameter routes. Nancy binding fills each one from the
 * request body, and each is passed whole to the invoke helper. Shared members such as Identifier
 * come from MainModel.
 */
using System.Management.Automation;
using Newtonsoft.Json.Linq;

namespace PowerShellCmdletsRestServer
{
    public class GetCALMERIANdisAdvancedParameter_Model : MainModel
    {
        public string ndisHandle { get; set; }

        public string Name { get; set; }
    }

    public class GetCALMERIAEnumParamValuesDesc_Model : MainModel
    {
        public string ndisHandle { get; set; }

        public string Name { get; set; }

        public string ResultMessage { get; set; }

        public string[] Value { get; set; }

        public string[] ValueDescription { get; set; }
    }

    public class SaveCALMERIANdisAdvancedParametersToXML_Model : MainModel
    {
        public string ndisHandle { get; set; }

        public string Name { get; set; }

        public string ResultMessage { get; set; }

        /// <summary>
        /// The save route overwrites this with the path built from a generated identifier, so a
        /// value sent by the client is not used.
        /// </summary>
        public string NdisAdvancedParametersXMLFile { get; set; }
    }

    public class SetCALMERIANdisAdvancedParametersFromXML_Model : MainModel
    {
        public string ndisHandle { get; set; }

        public string Name { get; set; }

        public string ResultMessage { get; set; }

        /// <summary>
        /// Overwritten by the set route with the path built from the request's Identifier.
        /// </summary>
        public string NdisAdvancedParametersXMLFile { get; set; }
    }
}
