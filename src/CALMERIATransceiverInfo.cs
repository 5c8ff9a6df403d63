/*
 * Exposes one authenticated POST route. It binds a PhyPortHandle from the request, calls
 * Get-CALMERIATransceiverInfo through the Get helper with the module's default noun, and sends the
 * cmdlet's JSON back as the body. Utilities.CreateExceptionJson converts any failure during
 * binding or invocation into the response.
 */
using System;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;

namespace PowerShellCmdletsRestServer
{
    public class GetCALMERIATransceiverInfo_Model : MainModel
    {
        /// <summary>
        /// The handle is bound from the body and passed on inside the model without validation.
        /// </summary>
        public string PhyPortHandle { get; set; }
    }
    public class CALMERIA_TransceiverInfo : Nancy.NancyModule
    {
        private const string DefaultNoun = "CALMERIATransceiverInfo";

        public CALMERIA_TransceiverInfo()
        {
            this.RequiresAuthentication();

            // Endpoint for "/CALMERIATransceiverInfo".
            Post("/CALMERIATransceiverInfo", _ =>
            {
                try
                {
                    GetCALMERIATransceiverInfo_Model model = this.Bind<GetCALMERIATransceiverInfo_Model>();
                    PowerShellCmdletOutput psOutput = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-CALMERIATransceiverInfo", DefaultNoun);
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
