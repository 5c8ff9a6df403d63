/*
 * Exposes one authenticated POST route that binds the request into GetCALMERIALinkDumpInfo_Model,
 * runs Get-CALMERIALinkDumpInfo through Utilities with the module's default noun, and returns the
 * cmdlet's JSON output as the body. Any exception thrown while binding or running is caught and
 * answered with Utilities.CreateExceptionJson instead.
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
/// Request shape for the route; FunctionHandle is filled by Nancy binding next to the MainModel
/// members.
/// </summary>
public class GetCALMERIALinkDumpInfo_Model : MainModel {




	  public string  FunctionHandle { get; set;} 
}
			
public class CALMERIA_LinkDumpInfo : NancyModule
{
	const string DefaultNoun = "CALMERIALinkDumpInfo";

public CALMERIA_LinkDumpInfo()
        {
            this.RequiresAuthentication();
     this.Post("/CALMERIALinkDumpInfo", _ =>
            {
                try
                {
                    GetCALMERIALinkDumpInfo_Model model = this.Bind();
                    
					
                    var commandOutput = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-CALMERIALinkDumpInfo", DefaultNoun);

                    // AsText alone would label the body as plain text, so the header marks it as
                    // UTF-8 JSON.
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
