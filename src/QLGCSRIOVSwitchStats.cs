/*
 * Exposes one authenticated POST route. It binds a FunctionHandle, invokes
 * Get-QLGCSRIOVSwitchStats through the Get helper with the module's default noun, and returns the
 * cmdlet's JSON as the body. Utilities.CreateExceptionJson converts exceptions into the response.
 */
using System;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;

namespace PowerShellCmdletsRestServer
{
    public class GetQLGCSRIOVSwitchStats_Model : MainModel
    {
        public string FunctionHandle { get; set; }
    }
    /// <summary>
    /// The class carries the CALMERIA prefix, while the route, the noun and the cmdlet use the
    /// QLGC-prefixed name.
    /// </summary>
    public class CALMERIA_SRIOVSwitchStats : Nancy.NancyModule
    {
        private const string DefaultNoun = "QLGCSRIOVSwitchStats";

        public CALMERIA_SRIOVSwitchStats()
        {
            this.RequiresAuthentication();

            // Endpoint for "/QLGCSRIOVSwitchStats".
            Post("/QLGCSRIOVSwitchStats", _ =>
            {
                try
                {
                    GetQLGCSRIOVSwitchStats_Model model = this.Bind<GetQLGCSRIOVSwitchStats_Model>();
                    PowerShellCmdletOutput psOutput = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-QLGCSRIOVSwitchStats", DefaultNoun);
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
