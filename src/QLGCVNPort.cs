/*
 * Exposes one authenticated POST route. It binds a VNPortHandle from the body, calls
 * Get-QLGCVNPort through the Get helper with the module's default noun, and returns the cmdlet's
 * JSON. Any exception is answered with Utilities.CreateExceptionJson.
 */
using System;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;

namespace PowerShellCmdletsRestServer
{
    public class GetQLGCVNPort_Model : MainModel
    {
        /// <summary>
        /// The handle is forwarded inside the model without any check in this file.
        /// </summary>
        public string VNPortHandle { get; set; }
    }

    public class CALMERIA_VNPort : Nancy.NancyModule
    {
        private const string DefaultNoun = "QLGCVNPort";

        public CALMERIA_VNPort()
        {
            this.RequiresAuthentication();

            // Endpoint for "/QLGCVNPort".
            Post("/QLGCVNPort", _ =>
            {
                try
                {
                    GetQLGCVNPort_Model model = this.Bind<GetQLGCVNPort_Model>();
                    PowerShellCmdletOutput psOutput = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-QLGCVNPort", DefaultNoun);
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
