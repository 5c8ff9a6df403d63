/*
 * Exposes one authenticated POST route. It binds a FunctionHandle from the body, runs
 * Get-CALMERIASriovVFInfo through the Get helper with the module's default noun, and returns the
 * cmdlet's JSON text as the body. Any exception is turned into the response by
 * Utilities.CreateExceptionJson.
 */
using System;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;

namespace PowerShellCmdletsRestServer
{
    public class GetCALMERIASriovVFInfo_Model : MainModel
    {
        /// <summary>
        /// The handle travels to the cmdlet inside the bound model, with no check here.
        /// </summary>
        public string FunctionHandle { get; set; }
    }
    public class CALMERIA_SriovVFInfo : Nancy.NancyModule
    {
        private const string DefaultNoun = "CALMERIASriovVFInfo";

        public CALMERIA_SriovVFInfo()
        {
            this.RequiresAuthentication();

            // Endpoint for "/CALMERIASriovVFInfo".
            Post("/CALMERIASriovVFInfo", _ =>
            {
                try
                {
                    GetCALMERIASriovVFInfo_Model model = this.Bind<GetCALMERIASriovVFInfo_Model>();
                    PowerShellCmdletOutput psOutput = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-CALMERIASriovVFInfo", DefaultNoun);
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
