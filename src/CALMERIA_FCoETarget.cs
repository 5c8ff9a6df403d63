/*
 * Serves the Get-QLGCFCoETarget cmdlet. An authenticated POST to /QLGCFCoETarget binds the request
 * into GetQLGCFCoETarget_Model, runs the cmdlet through the shared Get helper and returns its
 * JSON, or returns an exception JSON if any step throws.
 */
using System;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;

namespace PowerShellCmdletsRestServer
{
    public class GetQLGCFCoETarget_Model : MainModel
    {
        /// <summary>
        /// Nancy binding fills this from a request value of the same name, and it stays null when
        /// the request omits it.
        /// </summary>
        public string TargetHandle { get; set; }
    }

    public class CALMERIA_FCoETarget : NancyModule
    {
        private const string DefaultNoun = "QLGCFCoETarget";

        public CALMERIA_FCoETarget()
        {
            this.RequiresAuthentication();

            Post("/QLGCFCoETarget", _ =>
            {
                #region HTTP Post method for Get-QLGCFCoETarget cmdlet

                try
                {
                    var model = this.Bind<GetQLGCFCoETarget_Model>();

                    PowerShellCmdletOutput output = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-QLGCFCoETarget", DefaultNoun);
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
