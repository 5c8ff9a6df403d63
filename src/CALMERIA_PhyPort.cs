/*
 * Exposes one authenticated POST route, /CALMERIAPhyPort. It binds the body into
 * GetCALMERIAPhyPort_Model, runs Get-CALMERIAPhyPort through the get helper with the noun constant
 * and returns the JSON as UTF-8 JSON text; exceptions go to CreateExceptionJson.
 */
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace PowerShellCmdletsRestServer
{
    public class CALMERIA_PhyPort : NancyModule
    {
        private const string DefaultNoun = "CALMERIAPhyPort";

        public CALMERIA_PhyPort()
        {
            this.RequiresAuthentication();

            #region get

            Post("/CALMERIAPhyPort", _ =>
            {
                try
                {
                    GetCALMERIAPhyPort_Model model = this.Bind<GetCALMERIAPhyPort_Model>();
                    PowerShellCmdletOutput output = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-CALMERIAPhyPort", DefaultNoun);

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
