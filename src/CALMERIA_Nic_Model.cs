/*
 * Request models for the NIC routes, and both are keyed by UniqueId.
 */
using System.Management.Automation;
using Newtonsoft.Json.Linq;

namespace PowerShellCmdletsRestServer
{
    public class GetCALMERIANic_Model : MainModel
    {
        public string UniqueId { get; set; }
    }

    /// <summary>
    /// Adds IP address, IP type, status and result message fields, which are all strings bound from
    /// the body if present.
    /// </summary>
    public class StartCALMERIANicDiagnostic_Model : MainModel
    {
        public string UniqueId { get; set; }

        public string ResultMessage { get; set; }

        public string IPAddress { get; set; }

        public string IPType { get; set; }

        public string DiagStatus { get; set; }
    }
}
