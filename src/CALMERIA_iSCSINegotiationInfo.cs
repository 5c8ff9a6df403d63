/*
 * Exposes one authenticated POST route that binds GetQLGCiSCSINegotiationInfo_Model, runs
 * Get-QLGCiSCSINegotiationInfo through Utilities with the module's default noun, and returns the
 * cmdlet's JSON output as the body. Any exception thrown while binding or running is caught and
 * answered with Utilities.CreateExceptionJson.
 */
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;
using Nancy.Responses;
using Autofac;
using Newtonsoft.Json;


namespace PowerShellCmdletsRestServer
{
/// <summary>
/// Both identifiers are optional in binding, and a request may set either, both or neither.
/// </summary>
public class GetQLGCiSCSINegotiationInfo_Model : MainModel {




	  public string  UniqueId { get; set;} 


	  public string  FunctionHandle { get; set;} 
}
			
public class CALMERIA_iSCSINegotiationInfo : NancyModule
{
	const string DefaultNoun = "QLGCiSCSINegotiationInfo";

public CALMERIA_iSCSINegotiationInfo()
        {
            this.RequiresAuthentication();
     this.Post("/QLGCiSCSINegotiationInfo", _ =>
            {
                try
                {
                    GetQLGCiSCSINegotiationInfo_Model model = this.Bind();
                    
					
                    var commandOutput = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-QLGCiSCSINegotiationInfo", DefaultNoun);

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
