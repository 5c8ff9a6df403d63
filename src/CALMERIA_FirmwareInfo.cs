/*
 * Serves the Get-CALMERIAFirmwareInfo cmdlet. An authenticated POST to /CALMERIAFirmwareInfo binds
 * the request into GetCALMERIAFirmwareInfo_Model and returns the cmdlet's JSON from the shared Get
 * helper.
 */
using System;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;

namespace PowerShellCmdletsRestServer
{
    public class GetCALMERIAFirmwareInfo_Model : MainModel
    {
        public string AdapterHandle { get; set; }
    }

    public class CALMERIA_FirmwareInfo : NancyModule
    {
        private const string DefaultNoun = "CALMERIAFirmwareInfo";

        public CALMERIA_FirmwareInfo()
        {
            // Registers a before-request check for the whole module, so the route below answers
            // unauthenticated callers with 401 instead of running the cmdlet.
            this.RequiresAuthentication();

            Post("/CALMERIAFirmwareInfo", _ =>
            {
                #region HTTP Post method for Get-CALMERIAFirmwareInfo cmdlet

                try
                {
                    var model = this.Bind<GetCALMERIAFirmwareInfo_Model>();

                    PowerShellCmdletOutput output = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-CALMERIAFirmwareInfo", DefaultNoun);
                    return Response.AsText(output.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception e)
                {
                    return Utilities.CreateExceptionJson(e);
                }

                #endregion
            });
        }
    }
}
