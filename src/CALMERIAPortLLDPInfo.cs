/*
 * Exposes one authenticated POST route. It binds the request to a model with a PhyPortHandle, runs
 * Get-CALMERIAPortLLDPInfo through the Get helper with the module's default noun, and writes the
 * cmdlet's JSON back as the body. Utilities.CreateExceptionJson handles any exception.
 */
using System;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;

namespace PowerShellCmdletsRestServer
{
    public class GetCALMERIAPortLLDPInfo_Model : MainModel
    {
        /// <summary>
        /// The value is bound from the request body and forwarded inside the model, with no
        /// validation in this file.
        /// </summary>
        public string PhyPortHandle { get; set; }
    }
    public class CALMERIA_PortLLDPInfo : Nancy.NancyModule
    {
        private const string DefaultNoun = "CALMERIAPortLLDPInfo";

        public CALMERIA_PortLLDPInfo()
        {
            this.RequiresAuthentication();

            // Endpoint for "/CALMERIAPortLLDPInfo".
            Post("/CALMERIAPortLLDPInfo", _ =>
            {
                try
                {
                    GetCALMERIAPortLLDPInfo_Model model = this.Bind<GetCALMERIAPortLLDPInfo_Model>();
                    PowerShellCmdletOutput psOutput = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-CALMERIAPortLLDPInfo", DefaultNoun);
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
