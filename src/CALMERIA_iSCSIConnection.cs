/*
 * Serves the Get-QLGCiSCSIConnection cmdlet. An authenticated POST to /QLGCiSCSIConnection binds
 * GetQLGCiSCSIConnection_Model and returns the cmdlet's JSON from the shared Get helper, or an
 * exception JSON.
 */
using System;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;

namespace PowerShellCmdletsRestServer
{
    public class GetQLGCiSCSIConnection_Model : MainModel
    {
        /// <summary>
        /// Bound by name from the request body, and null when the caller leaves it out.
        /// </summary>
        public string Handle { get; set; }
    }

    public class CALMERIA_iSCSIConnection : NancyModule
    {
        private const string DefaultNoun = "QLGCiSCSIConnection";

        public CALMERIA_iSCSIConnection()
        {
            this.RequiresAuthentication();

            Post("/QLGCiSCSIConnection", _ =>
            {
                #region HTTP Post method for Get-QLGCiSCSIConnection cmdlet

                try
                {
                    var model = this.Bind<GetQLGCiSCSIConnection_Model>();

                    // The module noun goes to the Get helper together with the cmdlet name.
                    PowerShellCmdletOutput output = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-QLGCiSCSIConnection", DefaultNoun);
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
