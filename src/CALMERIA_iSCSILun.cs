/*
 * Exposes one authenticated POST route that binds GetQLGCiSCSILun_Model, runs Get-QLGCiSCSILun
 * through Utilities with the module's default noun, and returns the cmdlet's JSON output as the
 * body. Any exception thrown while binding or running is caught and answered with
 * Utilities.CreateExceptionJson.
 */
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;
using Nancy.Responses;
using Autofac;
using Newtonsoft.Json;


namespace PowerShellCmdletsRestServer
{
public class GetQLGCiSCSILun_Model : MainModel {




	  /// <summary>
	  /// The only route-specific input; it is bound and forwarded without checks.
	  /// </summary>
	  public string  UniqueId { get; set;} 
}
			
public class CALMERIA_iSCSILun : NancyModule
{
	const string DefaultNoun = "QLGCiSCSILun";

public CALMERIA_iSCSILun()
        {
            this.RequiresAuthentication();
     this.Post("/QLGCiSCSILun", _ =>
            {
                try
                {
                    GetQLGCiSCSILun_Model model = this.Bind();
                    
					
                    var commandOutput = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-QLGCiSCSILun", DefaultNoun);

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
