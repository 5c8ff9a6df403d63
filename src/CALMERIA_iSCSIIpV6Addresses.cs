/*
 * Exposes one authenticated POST route that binds GetQLGCiSCSIIpV6Addresses_Model, runs
 * Get-QLGCiSCSIIpV6Addresses through Utilities with the module's default noun, and returns the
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
public class GetQLGCiSCSIIpV6Addresses_Model : MainModel {




	  /// <summary>
	  /// Bound from the request and passed to the cmdlet unchanged.
	  /// </summary>
	  public string  iSCSIHandle { get; set;} 
}
			
public class CALMERIA_iSCSIIpV6Addresses : NancyModule
{
	const string DefaultNoun = "QLGCiSCSIIpV6Addresses";

public CALMERIA_iSCSIIpV6Addresses()
        {
            this.RequiresAuthentication();
     this.Post("/QLGCiSCSIIpV6Addresses", _ =>
            {
                try
                {
                    GetQLGCiSCSIIpV6Addresses_Model model = this.Bind();
                    
					
                    var commandOutput = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-QLGCiSCSIIpV6Addresses", DefaultNoun);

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
