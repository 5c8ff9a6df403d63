/*
 * Exposes one authenticated POST route. It binds the body to a model carrying a PhyPortHandle,
 * runs Get-CALMERIAPhyPortStats through the Get helper with the module's default noun, and returns
 * the cmdlet's JSON as the body. Utilities.CreateExceptionJson converts any exception into the
 * response.
 */
using System;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;

namespace PowerShellCmdletsRestServer
{
    public class GetCALMERIAPhyPortStats_Model : MainModel
    {
        /// <summary>
        /// The handle is bound from the request body and passed to the cmdlet inside the model,
        /// with no check here.
        /// </summary>
        public string PhyPortHandle { get; set; }
    }
    public class CALMERIA_PhyPortStats : Nancy.NancyModule
    {
        private const string DefaultNoun = "CALMERIAPhyPortStats";

        public CALMERIA_PhyPortStats()
        {
            this.RequiresAuthentication();

            // Endpoint for "/CALMERIAPhyPortStats".
            Post("/CALMERIAPhyPortStats", _ =>
            {
                try
                {
                    GetCALMERIAPhyPortStats_Model model = this.Bind<GetCALMERIAPhyPortStats_Model>();
                    PowerShellCmdletOutput psOutput = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-CALMERIAPhyPortStats", DefaultNoun);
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
