/*
 * Exposes one authenticated POST route. It binds an AdapterHandle, runs Get-QLGCVPDInfo through
 * the Get helper with the module's default noun, and writes the cmdlet's JSON back as the body.
 * Utilities.CreateExceptionJson turns any exception into the response.
 */
using System;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;

namespace PowerShellCmdletsRestServer
{
    public class GetQLGCVPDInfo_Model : MainModel
    {
        /// <summary>
        /// The handle is bound from the request and reaches the cmdlet inside the model,
        /// unvalidated here.
        /// </summary>
        public string AdapterHandle { get; set; }
    }

    public class CALMERIA_VPDInfo : Nancy.NancyModule
    {
        private const string DefaultNoun = "QLGCVPDInfo";

        public CALMERIA_VPDInfo()
        {
            this.RequiresAuthentication();

            // Endpoint for "/QLGCVPDInfo".
            Post("/QLGCVPDInfo", _ =>
            {
                try
                {
                    GetQLGCVPDInfo_Model model = this.Bind<GetQLGCVPDInfo_Model>();
                    PowerShellCmdletOutput psOutput = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-QLGCVPDInfo", DefaultNoun);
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
