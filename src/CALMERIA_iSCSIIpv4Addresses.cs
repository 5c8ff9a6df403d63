/*
 * Serves the Get-QLGCiSCSIIpv4Addresses cmdlet. An authenticated POST to /QLGCiSCSIIpv4Addresses
 * binds the request into GetQLGCiSCSIIpv4Addresses_Model and returns the cmdlet's JSON, or an
 * exception JSON if binding or the call throws.
 */
using System;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;

namespace PowerShellCmdletsRestServer
{
    public class GetQLGCiSCSIIpv4Addresses_Model : MainModel
    {
        /// <summary>
        /// Matched by name during binding, and stays null if the request does not send it.
        /// </summary>
        public string iSCSIHandle { get; set; }
    }

    public class CALMERIA_iSCSIIpv4Addresses : NancyModule
    {
        private const string DefaultNoun = "QLGCiSCSIIpv4Addresses";

        public CALMERIA_iSCSIIpv4Addresses()
        {
            this.RequiresAuthentication();

            Post("/QLGCiSCSIIpv4Addresses", _ =>
            {
                #region HTTP Post method for Get-QLGCiSCSIIpv4Addresses cmdlet

                try
                {
                    var model = this.Bind<GetQLGCiSCSIIpv4Addresses_Model>();

                    PowerShellCmdletOutput output = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-QLGCiSCSIIpv4Addresses", DefaultNoun);
                    // The header replaces AsText's plain-text type so the body is served as UTF-8
                    // JSON.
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
