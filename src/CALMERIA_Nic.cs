/*
 * Exposes two authenticated POST routes. /CALMERIANic runs Get-CALMERIANic through the get helper
 * with the noun constant. /CALMERIANic/StartCALMERIANicDiagnostic runs Start-CALMERIANicDiagnostic
 * through the post helper without a noun. Both routes bind the body into their own model, return
 * the cmdlet JSON as UTF-8 JSON text and pass exceptions to CreateExceptionJson.
 */
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace PowerShellCmdletsRestServer
{
    public class CALMERIA_Nic : NancyModule
    {
        private const string DefaultNoun = "CALMERIANic";

        public CALMERIA_Nic()
        {
            // Covers both routes, so requests that are not authenticated are rejected before
            // either handler binds anything.
            this.RequiresAuthentication();

            #region get

            Post("/CALMERIANic", _ =>
            {
                try
                {
                    GetCALMERIANic_Model model = this.Bind<GetCALMERIANic_Model>();
                    PowerShellCmdletOutput output = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-CALMERIANic", DefaultNoun);

                    return Response.AsText(output.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });
            #endregion get


            

            #region actions


            #region Start-CALMERIANicDiagnostic
                Post("/CALMERIANic" + "/StartCALMERIANicDiagnostic", _ =>
                {
                    try
                    {
                        StartCALMERIANicDiagnostic_Model model = this.Bind<StartCALMERIANicDiagnostic_Model>();

                        // There is no file or identifier handling here; the diagnostic output is
                        // returned exactly as the helper produced it.
                        PowerShellCmdletOutput output = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Start-CALMERIANicDiagnostic");

                        return Response.AsText(output.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                    }
                    catch (Exception ex)
                    {
                        return Utilities.CreateExceptionJson(ex);
                    }
                });
            #endregion StartCALMERIANicDiagnostic

            #endregion actions

        }
    }
}
