/*
 * Serves two authenticated POST routes for a function's resource configuration. The base route
 * reads it with Get-CALMERIAResCfg through the Get helper and the module's default noun. The Set
 * route hands a model of requested settings to Set-CALMERIAResCfg through the Post helper. Both
 * return the cmdlet's JSON as the body, and any exception becomes a Utilities.CreateExceptionJson
 * response.
 */
using System;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;

namespace PowerShellCmdletsRestServer
{
    public class GetCALMERIAResCfg_Model : MainModel
    {
        /// <summary>
        /// The handle is bound from the body and reaches the Get cmdlet inside the model unchecked.
        /// </summary>
        public string FunctionHandle { get; set; }
    }

    public class SetCALMERIAResCfg_Model : MainModel
    {
        public string FunctionHandle { get; set; }

        /// <summary>
        /// The connection counts, task counts and related values arrive as strings and are passed
        /// through as bound, without any parsing or range check in this file.
        /// </summary>
        public string ToeReservedConnections { get; set; }

        public string IscsiReservedConnections { get; set; }

        public string IscsiPendingTask { get; set; }

        public string FcoePendingTask { get; set; }

        public string FcoePendingTaskSession { get; set; }

        public string RdmaReservedConnections { get; set; }

        public string IserReservedConnections { get; set; }

        public string MemoryConsumption { get; set; }

        public string MFMode { get; set; }

        public string StorageEnum { get; set; }

        /// <summary>
        /// These flags are nullable, so a flag the request leaves out binds as null rather than
        /// false.
        /// </summary>
        public bool? EnableToeRSS { get; set; }

        public bool? EnableNDIS { get; set; }

        public bool? EnableTOEChimney { get; set; }

        public bool? EnableISCSI { get; set; }

        public bool? EnableFCOE { get; set; }

        public bool? EnableRDMA { get; set; }

        public bool? FirstComeFirstServedDisabled { get; set; }

        public bool? ConfigToeIpv6 { get; set; }

        public bool? ConfigIscsiIpv6 { get; set; }

        public bool? PreventFCoE { get; set; }

        public bool? PreventISCSI { get; set; }
    }

    public class CALMERIA_ResCfg : Nancy.NancyModule
    {
        private const string DefaultNoun = "CALMERIAResCfg";

        public CALMERIA_ResCfg()
        {
            this.RequiresAuthentication();

            // Endpoint for "/CALMERIAResCfg".
            Post("/CALMERIAResCfg", _ =>
            {
                try
                {
                    GetCALMERIAResCfg_Model model = this.Bind<GetCALMERIAResCfg_Model>();
                    PowerShellCmdletOutput psOutput = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-CALMERIAResCfg", DefaultNoun);
                    return this.Response.AsText(psOutput.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });

            // Endpoint for "/CALMERIAResCfg/SetCALMERIAResCfg".
            Post("/CALMERIAResCfg/SetCALMERIAResCfg", _ =>
            {
                try
                {
                    SetCALMERIAResCfg_Model model = this.Bind<SetCALMERIAResCfg_Model>();
                    // Unlike the read route, this call passes no default noun.
                    PowerShellCmdletOutput psOutput = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Set-CALMERIAResCfg");
                    return this.Response.AsText(psOutput.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });
        }
    }
}
