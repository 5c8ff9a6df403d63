/*
 * Exposes one authenticated POST route, /CALMERIAManagedRemoteHost. It binds the request body into
 * GetCALMERIAManagedRemoteHost_Model, runs Get-CALMERIAManagedRemoteHost through the Utilities get
 * helper together with the noun constant, and returns the resulting JSON text as UTF-8 JSON.
 * Exceptions go to Utilities.CreateExceptionJson.
 */
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace PowerShellCmdletsRestServer
{
    public class CALMERIA_ManagedRemoteHost : NancyModule
    {
        private const string DefaultNoun = "CALMERIAManagedRemoteHost";

        public CALMERIA_ManagedRemoteHost()
        {
            // The check applies before the handler runs, so requests that are not authenticated
            // never reach the binding or the cmdlet.
            this.RequiresAuthentication();

            Post("/CALMERIAManagedRemoteHost", _ =>
            {
                try
                {
                    GetCALMERIAManagedRemoteHost_Model model = this.Bind<GetCALMERIAManagedRemoteHost_Model>();
                    PowerShellCmdletOutput output = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-CALMERIAManagedRemoteHost", DefaultNoun);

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
