/*
 * Exposes one authenticated POST route, /CALMERIANicPartFunctionConfig. It binds the body into
 * GetCALMERIANicPartFunctionConfig_Model, runs Get-CALMERIANicPartFunctionConfig through the get
 * helper with the noun constant and returns the JSON as UTF-8 JSON text. Any exception is passed
 * to CreateExceptionJson.
 */
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace PowerShellCmdletsRestServer
{
    public class CALMERIA_NicPartFunctionConfig : NancyModule
    {
        private const string DefaultNoun = "CALMERIANicPartFunctionConfig";

        public CALMERIA_NicPartFunctionConfig()
        {
            // Rejects requests that are not authenticated before the handler binds anything.
            this.RequiresAuthentication();

            #region get

            Post("/CALMERIANicPartFunctionConfig", _ =>
            {
                try
                {
                    GetCALMERIANicPartFunctionConfig_Model model = this.Bind<GetCALMERIANicPartFunctionConfig_Model>();
                    PowerShellCmdletOutput output = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-CALMERIANicPartFunctionConfig", DefaultNoun);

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
