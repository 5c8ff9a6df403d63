/*
 * Models for reading and setting a physical port's LLDP configuration, bound from request bodies.
 * The set model carries its interval, hold, fast and credit values as strings.
 */
using System.Management.Automation;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace PowerShellCmdletsRestServer
{
	public class GetCALMERIAPhyPortLLDPConfig_Model : MainModel
	{
		public string PhyPortHandle { get; set; }

	}

	public class SetCALMERIAPhyPortLLDPConfig_Model : MainModel
	{
		public string PhyPortHandle { get; set; }

		public string MsgTxInterval { get; set; }

		public string MsgTxHold { get; set; }

		public string MsgFastTx { get; set; }

		public string TxCreditMax { get; set; }

		public string TxFast { get; set; }

		/// <summary>
		/// Nullable, so an omitted value stays null and can be told apart from an explicit false.
		/// </summary>
		public bool? OverwriteSettings { get; set; }

	}

}
