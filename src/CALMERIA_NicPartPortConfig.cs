/*
 * Exposes one authenticated POST route, /CALMERIANicPartPortConfig. It binds the body into
 * GetCALMERIANicPartPortConfig_Model, runs Get-CALMERIANicPartPortConfig through the get helper
 * with the noun constant and returns the JSON as UTF-8 JSON text. Exceptions are passed to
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
    public class CALMERIA_NicPartPortConfig : NancyModule
    {
        private const string DefaultNoun = "CALMERIANicPartPortConfig";

        public CALMERIA_NicPartPortConfig()
        {
            // Rejects requests that are not authenticated before binding.
            this.RequiresAuthentication();

            #region get

            Post("/CALMERIANicPartPortConfig", _ =>
            {
                try
                {
                    GetCALMERIANicPartPortConfig_Model model = this.Bind<GetCALMERIANicPartPortConfig_Model>();
                    PowerShellCmdletOutput output = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-CALMERIANicPartPortConfig", DefaultNoun);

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
