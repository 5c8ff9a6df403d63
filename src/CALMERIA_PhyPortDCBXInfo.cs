/*
 * Exposes one authenticated POST route, /CALMERIAPhyPortDCBXInfo. It binds the body into
 * GetCALMERIAPhyPortDCBXInfo_Model, runs Get-CALMERIAPhyPortDCBXInfo through the get helper with
 * the noun constant and returns the JSON as UTF-8 JSON text. Exceptions are passed to
 * CreateExceptionJson.
 */
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace PowerShellCmdletsRestServer
{
    public class CALMERIA_PhyPortDCBXInfo : NancyModule
    {
        private const string DefaultNoun = "CALMERIAPhyPortDCBXInfo";

        public CALMERIA_PhyPortDCBXInfo()
        {
            // Rejects requests that are not authenticated before the handler runs.
            this.RequiresAuthentication();

            #region get

            Post("/CALMERIAPhyPortDCBXInfo", _ =>
            {
                try
                {
                    GetCALMERIAPhyPortDCBXInfo_Model model = this.Bind<GetCALMERIAPhyPortDCBXInfo_Model>();
                    PowerShellCmdletOutput output = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-CALMERIAPhyPortDCBXInfo", DefaultNoun);

                    return Response.AsText(output.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });
            #endregion get


        }
    }
}
