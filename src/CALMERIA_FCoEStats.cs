/*
 * Serves the Get-QLGCFCoEStats cmdlet over HTTP. An authenticated POST to /QLGCFCoEStats binds the
 * request into a model, runs the cmdlet through the shared Get helper with this module's noun, and
 * returns the result as JSON.
 */
using System;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;
using Newtonsoft.Json.Linq;

namespace PowerShellCmdletsRestServer
{
    public class CALMERIA_FCoEStats : NancyModule
    {
        private const string DefaultNoun = "QLGCFCoEStats";

        public CALMERIA_FCoEStats()
        {
            this.RequiresAuthentication();

            Post("/QLGCFCoEStats", _ =>
            {
                #region HTTP Post method for Get-QLGCFCoEStats cmdlet

                try
                {
                    var model = this.Bind<GetQLGCFCoEStats_Model>();

                    PowerShellCmdletOutput output = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-QLGCFCoEStats", DefaultNoun);
                    // AsText alone would mark the body as plain text, so this header relabels the
                    // cmdlet's JSON string as UTF-8 JSON.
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
