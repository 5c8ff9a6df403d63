/*
 * Exposes one authenticated POST route, /CALMERIAParamValueDesc. It binds the body into
 * GetCALMERIAParamValueDesc_Model, runs Get-CALMERIAParamValueDesc through the get helper with the
 * noun constant and returns the JSON as UTF-8 JSON text. Exceptions are passed to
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
    public class CALMERIA_ParamValueDesc : NancyModule
    {
        private const string DefaultNoun = "CALMERIAParamValueDesc";

        public CALMERIA_ParamValueDesc()
        {
            // Applies to the route below before its handler runs.
            this.RequiresAuthentication();

            #region get

            Post("/CALMERIAParamValueDesc", _ =>
            {
                try
                {
                    GetCALMERIAParamValueDesc_Model model = this.Bind<GetCALMERIAParamValueDesc_Model>();
                    PowerShellCmdletOutput output = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-CALMERIAParamValueDesc", DefaultNoun);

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
