/*
 * Serves the Get-CALMERIAIfaceFileInfo cmdlet. An authenticated POST to /CALMERIAIfaceFileInfo
 * binds the request into GetCALMERIAIfaceFileInfo_Model and returns the cmdlet's JSON via the
 * shared Get helper.
 */
using System;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;

namespace PowerShellCmdletsRestServer
{
    public class GetCALMERIAIfaceFileInfo_Model : MainModel
    {
        /// <summary>
        /// Bound by name from the request, and left null if the caller omits it.
        /// </summary>
        public string Handle { get; set; }
    }

    public class CALMERIA_IfaceFileInfo : NancyModule
    {
        private const string DefaultNoun = "CALMERIAIfaceFileInfo";

        public CALMERIA_IfaceFileInfo()
        {
            this.RequiresAuthentication();

            Post("/CALMERIAIfaceFileInfo", _ =>
            {
                #region HTTP Post method for Get-CALMERIAIfaceFileInfo cmdlet

                try
                {
                    var model = this.Bind<GetCALMERIAIfaceFileInfo_Model>();

                    PowerShellCmdletOutput output = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-CALMERIAIfaceFileInfo", DefaultNoun);
                    return Response.AsText(output.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception e)
                {
                    // Any throw during binding or the cmdlet call becomes an error JSON response
                    // rather than an unhandled server error.
                    return Utilities.CreateExceptionJson(e);
                }

                #endregion
            });
        }
    }
}
