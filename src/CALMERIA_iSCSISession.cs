/*
 * Exposes one authenticated POST route that binds GetQLGCiSCSISession_Model, runs
 * Get-QLGCiSCSISession through Utilities with the module's default noun, and returns the cmdlet's
 * JSON output as the body. Any exception thrown while binding or running is caught and answered
 * with Utilities.CreateExceptionJson.
 */
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;
using Nancy.Responses;
using Autofac;
using Newtonsoft.Json;


namespace PowerShellCmdletsRestServer
{
public class GetQLGCiSCSISession_Model : MainModel {




	  /// <summary>
	  /// The only route-specific input; it is bound and forwarded without checks.
	  /// </summary>
	  public string  SessionHandle { get; set;} 
}
			
public class CALMERIA_iSCSISession : NancyModule
{
	const string DefaultNoun = "QLGCiSCSISession";

public CALMERIA_iSCSISession()
        {
            this.RequiresAuthentication();
     this.Post("/QLGCiSCSISession", _ =>
            {
                try
                {
                    GetQLGCiSCSISession_Model model = this.Bind();
                    
					
                    var commandOutput = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-QLGCiSCSISession", DefaultNoun);

                    return Response.AsText(commandOutput.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }

                catch (System.Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });
}
}
}
