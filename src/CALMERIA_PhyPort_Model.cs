/*
 * Request model for the physical port route; UniqueId binds from the body as a string.
 */
using System.Management.Automation;
using Newtonsoft.Json.Linq;

namespace PowerShellCmdletsRestServer
{
    public class GetCALMERIAPhyPort_Model : MainModel
    {
		public string UniqueId { get; set; }

    }
}
