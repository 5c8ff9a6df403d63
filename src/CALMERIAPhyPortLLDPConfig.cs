/*
 * Exposes two authenticated POST routes that pass a bound JSON request to a PowerShell cmdlet and
 * relay the cmdlet's JSON output unchanged. The base route runs the Get cmdlet through the Get
 * helper along with the module's default noun, while the Set route runs the Set cmdlet through the
 * Post helper with no noun. Utilities.CreateExceptionJson turns any exception from binding or
 * invocation into the response.
 */
using System;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;

namespace PowerShellCmdletsRestServer
{
    public class CALMERIA_PhyPortLLDPConfig : Nancy.NancyModule
    {
        /// <summary>
        /// Only the Get helper receives this; the Set route does not pass it.
        /// </summary>
        private const string DefaultNoun = "CALMERIAPhyPortLLDPConfig";

        public CALMERIA_PhyPortLLDPConfig()
        {
            // This guards every route registered below, so a request without an authenticated user
            // is refused before any model is bound or any cmdlet runs.
            this.RequiresAuthentication();

            // Endpoint for "/CALMERIAPhyPortLLDPConfig".
            Post("/CALMERIAPhyPortLLDPConfig", _ =>
            {
                try
                {
                    GetCALMERIAPhyPortLLDPConfig_Model model = this.Bind<GetCALMERIAPhyPortLLDPConfig_Model>();
                    PowerShellCmdletOutput psOutput = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-CALMERIAPhyPortLLDPConfig", DefaultNoun);
                    return this.Response.AsText(psOutput.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });

            // Endpoint for "/CALMERIAPhyPortLLDPConfig/SetCALMERIAPhyPortLLDPConfig".
            Post("/CALMERIAPhyPortLLDPConfig/SetCALMERIAPhyPortLLDPConfig", _ =>
            {
                try
                {
                    SetCALMERIAPhyPortLLDPConfig_Model model = this.Bind<SetCALMERIAPhyPortLLDPConfig_Model>();
                    PowerShellCmdletOutput psOutput = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Set-CALMERIAPhyPortLLDPConfig");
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
