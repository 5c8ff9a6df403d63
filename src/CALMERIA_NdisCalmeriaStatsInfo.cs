/*
 * Registers one authenticated POST route, /CALMERIANdisStatsInfo. It binds the body into
 * GetCALMERIANdisStatsInfo_Model, runs Get-CALMERIANdisStatsInfo through the get helper and
 * returns the JSON as UTF-8 JSON text; exceptions go to CreateExceptionJson.
 */
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace PowerShellCmdletsRestServer
{
    public class CALMERIA_NdisCalmeriaStatsInfo : NancyModule
    {
        /// <summary>
        /// Matches the route and the cmdlet noun, not the class name.
        /// </summary>
        private const string DefaultNoun = "CALMERIANdisStatsInfo";

        public CALMERIA_NdisCalmeriaStatsInfo()
        {
            this.RequiresAuthentication();

            Post("/CALMERIANdisStatsInfo", _ =>
            {
                try
                {
                    GetCALMERIANdisStatsInfo_Model model = this.Bind<GetCALMERIANdisStatsInfo_Model>();
                    PowerShellCmdletOutput output = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-CALMERIANdisStatsInfo", DefaultNoun);

                    return Response.AsText(output.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });

        }
    }
}
