/*
 * Exposes one authenticated POST route. It binds a FunctionHandle, runs Get-QLGCSRIOVSwitchInfo
 * through the Get helper with the module's default noun, and returns the cmdlet's JSON. Any
 * exception becomes a Utilities.CreateExceptionJson response.
 */
using System;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;

namespace PowerShellCmdletsRestServer
{
    public class GetQLGCSRIOVSwitchInfo_Model : MainModel
    {
        public string FunctionHandle { get; set; }
    }
    /// <summary>
    /// The class name uses the CALMERIA prefix, but the route, the noun and the cmdlet all use the
    /// QLGC-prefixed name.
    /// </summary>
    public class CALMERIA_SRIOVSwitchInfo : Nancy.NancyModule
    {
        private const string DefaultNoun = "QLGCSRIOVSwitchInfo";

        public CALMERIA_SRIOVSwitchInfo()
        {
            this.RequiresAuthentication();

            // Endpoint for "/QLGCSRIOVSwitchInfo".
            Post("/QLGCSRIOVSwitchInfo", _ =>
            {
                try
                {
                    GetQLGCSRIOVSwitchInfo_Model model = this.Bind<GetQLGCSRIOVSwitchInfo_Model>();
                    PowerShellCmdletOutput psOutput = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-QLGCSRIOVSwitchInfo", DefaultNoun);
                    return this.Response.AsText(psOutput.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });
        }
    }
}
