/*
 * Maps management of the local host onto PowerShell cmdlets over authenticated POST routes, each
 * with its own model class derived from MainModel. Every route follows the same path: Nancy binds
 * the request into the route's model, Utilities runs the cmdlet named in the route, and the
 * cmdlet's JSON output goes back as the body, while any exception becomes the CreateExceptionJson
 * response. The base route is the only one that uses the Get invoker and DefaultNoun; all the
 * others use the Post invoker with a cmdlet name alone. The firmware update route also moves the
 * image file to the remote system and rewrites its path before running the cmdlet.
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
/// Bound by the base /CALMERIAManagedLocalHost route, which is the only route here that passes
/// DefaultNoun.
/// </summary>
public class GetCALMERIAManagedLocalHost_Model : MainModel {




	  public string  HostHandle { get; set;} 
}


/// <summary>
/// Bound by the ConnectCALMERIAHost route; RemoteHost together with LoginUserName and Password
/// reach Connect-CALMERIAHost as bound, with no checking in this module.
/// </summary>
public class ConnectCALMERIAHost_Model : MainModel {




	  public string  HostHandle { get; set;} 


	  /// <summary>
	  /// ResultMessage appears on most action models, so a client may send it, and it is bound like
	  /// any other property.
	  /// </summary>
	  public string  ResultMessage { get; set;} 


	  public string  RemoteHost { get; set;} 


	  public string  LoginUserName { get; set;} 


	  public string  Password { get; set;} 
}


/// <summary>
/// Disconnect by RemoteHostHandle; the model below does the same by RemoteHost name, and each has
/// its own route and cmdlet.
/// </summary>
public class DisconnectCALMERIAHostHandle_Model : MainModel {




	  public string  HostHandle { get; set;} 


	  public string  ResultMessage { get; set;} 


	  public string  RemoteHostHandle { get; set;} 
}


public class DisconnectCALMERIAHost_Model : MainModel {




	  public string  HostHandle { get; set;} 


	  public string  ResultMessage { get; set;} 


	  public string  RemoteHost { get; set;} 
}


public class ResetCALMERIAHost_Model : MainModel {




	  public string  HostHandle { get; set;} 


	  public string  ResultMessage { get; set;} 
}


/// <summary>
/// Carries two credential sets: SysLoginUserName and SysPassword, and the old, new and verify agent
/// passwords.
/// </summary>
public class SetCALMERIARemoteAgentPassword_Model : MainModel {




	  public string  HostHandle { get; set;} 


	  public string  RemoteHostHandle { get; set;} 


	  public string  ResultMessage { get; set;} 


	  public string  SysLoginUserName { get; set;} 


	  public string  SysPassword { get; set;} 


	  public string  OldPassword { get; set;} 


	  public string  NewPassword { get; set;} 


	  /// <summary>
	  /// This module never compares VerifyPassword with NewPassword; both reach the cmdlet as
	  /// bound.
	  /// </summary>
	  public string  VerifyPassword { get; set;} 
}


public class ResetCALMERIAHandle_Model : MainModel {




	  public string  HostHandle { get; set;} 


	  public string  Handle { get; set;} 


	  public string  ResultMessage { get; set;} 


	  /// <summary>
	  /// Bound as a string, so any flag value passes through without parsing here.
	  /// </summary>
	  public string  uRefreshFlags { get; set;} 
}


/// <summary>
/// The add, remove and reset iSNS models below all have the same three properties, but each is
/// bound by its own route.
/// </summary>
public class AddQLGCiSNSServer_Model : MainModel {




	  public string  HostHandle { get; set;} 


	  public string  ResultMessage { get; set;} 


	  public string  ISNSServerName { get; set;} 
}


public class RemoveQLGCiSNSServer_Model : MainModel {




	  public string  HostHandle { get; set;} 


	  public string  ResultMessage { get; set;} 


	  public string  ISNSServerName { get; set;} 
}


public class ResetQLGCiSNSServer_Model : MainModel {




	  public string  HostHandle { get; set;} 


	  public string  ResultMessage { get; set;} 


	  public string  ISNSServerName { get; set;} 
}


public class GetQLGCiSNSServers_Model : MainModel {




	  public string  HostHandle { get; set;} 


	  public string  ResultMessage { get; set;} 


	  /// <summary>
	  /// Unlike the add, remove and reset models, ISNSServerName here is an array, so it binds from
	  /// a list of names.
	  /// </summary>
	  public string[]  ISNSServerName { get; set;} 
}


/// <summary>
/// Portal settings for Add-CALMERIADiscoveryPortal; PortNumber and AuthType stay strings, so no
/// numeric or enum check happens before the cmdlet runs.
/// </summary>
public class AddCALMERIADiscoveryPortal_Model : MainModel {




	  public string  HostHandle { get; set;} 


	  public string  ResultMessage { get; set;} 


	  public string  iSCSIHandle { get; set;} 


	  public string  IPAddress { get; set;} 


	  public string  PortNumber { get; set;} 


	  public string  AuthType { get; set;} 


	  public string  UserName { get; set;} 


	  public string  Password { get; set;} 


	  public string  UserIDLinuxOnly { get; set;} 


	  public string  PasswordLinuxOnly { get; set;} 


	  public string  ifaceFileName { get; set;} 


	  /// <summary>
	  /// Nullable, so a request that leaves Iser out stays null and can be told apart from one that
	  /// sends false.
	  /// </summary>
	  public bool?  Iser { get; set;} 
}


public class RemoveCALMERIADiscoveryPortal_Model : MainModel {




	  public string  HostHandle { get; set;} 


	  public string  ResultMessage { get; set;} 


	  public string  DiscoveryPortalHandle { get; set;} 
}


/// <summary>
/// TargetName, TargetAlias, IPAddress, IfaceName and PortNumber are all strings handed to
/// Add-QLGCiSCSIStaticTarget without conversion.
/// </summary>
public class AddQLGCiSCSIStaticTarget_Model : MainModel {




	  public string  HostHandle { get; set;} 


	  public string  ResultMessage { get; set;} 


	  public string  TargetName { get; set;} 


	  public string  TargetAlias { get; set;} 


	  public string  IPAddress { get; set;} 


	  public string  IfaceName { get; set;} 


	  public string  PortNumber { get; set;} 
}


public class RemoveQLGCiSCSIStaticTarget_Model : MainModel {




	  public string  HostHandle { get; set;} 


	  public string  ResultMessage { get; set;} 


	  public string  TargetHandle { get; set;} 
}


/// <summary>
/// ImageMBI is not left as the client sent it: the update route replaces it with a remote file path
/// before the cmdlet runs.
/// </summary>
public class UpdateCALMERIAAllUsingMBI_Model : MainModel {




	  public string  HostHandle { get; set;} 


	  public string  ImageMBI { get; set;} 


	  public string  HostAdapter { get; set;} 
}
			
public class CALMERIA_ManagedLocalHost : NancyModule
{
	/// <summary>
	/// Only the base route passes this noun; the action routes call the Post invoker without one.
	/// </summary>
	const string DefaultNoun = "CALMERIAManagedLocalHost";

public CALMERIA_ManagedLocalHost()
        {
            // The check is attached to the module, so it guards every route registered below, not
            // just the first.
            this.RequiresAuthentication();
     this.Post("/CALMERIAManagedLocalHost", _ =>
            {
                try
                {
                    GetCALMERIAManagedLocalHost_Model model = this.Bind();
                    
					
                    // The Get invoker receives DefaultNoun in addition to the model and cmdlet
                    // name.
                    var commandOutput = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-CALMERIAManagedLocalHost", DefaultNoun);

                    return Response.AsText(commandOutput.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }

                catch (System.Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });
     this.Post("/CALMERIAManagedLocalHost/ConnectCALMERIAHost", _ =>
            {
                try
                {
                    ConnectCALMERIAHost_Model model = this.Bind();
                    
					
                    // Action routes use the Post invoker, which takes only the model and the
                    // cmdlet name.
                    var commandOutput = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Connect-CALMERIAHost");

                    return Response.AsText(commandOutput.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }

                catch (System.Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });
     this.Post("/CALMERIAManagedLocalHost/DisconnectCALMERIAHostHandle", _ =>
            {
                try
                {
                    DisconnectCALMERIAHostHandle_Model model = this.Bind();
                    
					
                    var commandOutput = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Disconnect-CALMERIAHostHandle");

                    return Response.AsText(commandOutput.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }

                catch (System.Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });
     this.Post("/CALMERIAManagedLocalHost/DisconnectCALMERIAHost", _ =>
            {
                try
                {
                    DisconnectCALMERIAHost_Model model = this.Bind();
                    
					
                    var commandOutput = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Disconnect-CALMERIAHost");

                    return Response.AsText(commandOutput.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }

                catch (System.Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });
     this.Post("/CALMERIAManagedLocalHost/ResetCALMERIAHost", _ =>
            {
                try
                {
                    ResetCALMERIAHost_Model model = this.Bind();
                    
					
                    var commandOutput = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Reset-CALMERIAHost");

                    return Response.AsText(commandOutput.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }

                catch (System.Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });
     // The bound model holds both the system credentials and the three agent password fields, all
     // forwarded together in one call.
     this.Post("/CALMERIAManagedLocalHost/SetCALMERIARemoteAgentPassword", _ =>
            {
                try
                {
                    SetCALMERIARemoteAgentPassword_Model model = this.Bind();
                    
					
                    var commandOutput = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Set-CALMERIARemoteAgentPassword");

                    return Response.AsText(commandOutput.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }

                catch (System.Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });
     this.Post("/CALMERIAManagedLocalHost/ResetCALMERIAHandle", _ =>
            {
                try
                {
                    ResetCALMERIAHandle_Model model = this.Bind();
                    
					
                    var commandOutput = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Reset-CALMERIAHandle");

                    return Response.AsText(commandOutput.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }

                catch (System.Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });
     this.Post("/CALMERIAManagedLocalHost/AddQLGCiSNSServer", _ =>
            {
                try
                {
                    AddQLGCiSNSServer_Model model = this.Bind();
                    
					
                    var commandOutput = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Add-QLGCiSNSServer");

                    return Response.AsText(commandOutput.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }

                catch (System.Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });
     this.Post("/CALMERIAManagedLocalHost/RemoveQLGCiSNSServer", _ =>
            {
                try
                {
                    RemoveQLGCiSNSServer_Model model = this.Bind();
                    
					
                    var commandOutput = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Remove-QLGCiSNSServer");

                    return Response.AsText(commandOutput.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }

                catch (System.Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });
     this.Post("/CALMERIAManagedLocalHost/ResetQLGCiSNSServer", _ =>
            {
                try
                {
                    ResetQLGCiSNSServer_Model model = this.Bind();
                    
					
                    var commandOutput = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Reset-QLGCiSNSServer");

                    return Response.AsText(commandOutput.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }

                catch (System.Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });
     // Even though the cmdlet is a Get, this route goes through the Post invoker with no noun,
     // unlike the base route.
     this.Post("/CALMERIAManagedLocalHost/GetQLGCiSNSServers", _ =>
            {
                try
                {
                    GetQLGCiSNSServers_Model model = this.Bind();
                    
					
                    var commandOutput = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Get-QLGCiSNSServers");

                    return Response.AsText(commandOutput.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }

                catch (System.Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });
     // Binds the twelve portal properties, including the nullable Iser, and passes them on
     // unchanged.
     this.Post("/CALMERIAManagedLocalHost/AddCALMERIADiscoveryPortal", _ =>
            {
                try
                {
                    AddCALMERIADiscoveryPortal_Model model = this.Bind();
                    
					
                    var commandOutput = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Add-CALMERIADiscoveryPortal");

                    return Response.AsText(commandOutput.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }

                catch (System.Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });
     this.Post("/CALMERIAManagedLocalHost/RemoveCALMERIADiscoveryPortal", _ =>
            {
                try
                {
                    RemoveCALMERIADiscoveryPortal_Model model = this.Bind();
                    
					
                    var commandOutput = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Remove-CALMERIADiscoveryPortal");

                    return Response.AsText(commandOutput.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }

                catch (System.Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });
     this.Post("/CALMERIAManagedLocalHost/AddQLGCiSCSIStaticTarget", _ =>
            {
                try
                {
                    AddQLGCiSCSIStaticTarget_Model model = this.Bind();
                    
					
                    var commandOutput = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Add-QLGCiSCSIStaticTarget");

                    return Response.AsText(commandOutput.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }

                catch (System.Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });
     this.Post("/CALMERIAManagedLocalHost/RemoveQLGCiSCSIStaticTarget", _ =>
            {
                try
                {
                    RemoveQLGCiSCSIStaticTarget_Model model = this.Bind();
                    
					
                    var commandOutput = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Remove-QLGCiSCSIStaticTarget");

                    return Response.AsText(commandOutput.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }

                catch (System.Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });
     // Unlike the other routes, this one stages the image file and rewrites ImageMBI before the
     // cmdlet runs.
     this.Post("/CALMERIAManagedLocalHost/UpdateCALMERIAAllUsingMBI", _ =>
            {
                try
                {
                    UpdateCALMERIAAllUsingMBI_Model model = this.Bind();
                    
		                  // Identifier comes from MainModel and is read once, so the transfer and
		                  // the path rewrite use the same value.
		                  string identifier = model.Identifier;
		
		                  // The file is copied only when the model carries connection information;
		                  // without it, no transfer happens, but ImageMBI is still rewritten
		                  // below.
		                  if (Utilities.ContainsConnectionInfo(model))
		                  {
		                      // The directory is created first, so the transfer on the next line
		                      // has a place to write.
		                      FileTransferUtilities.CreateFileTransferDirectoryOnRemoteSystem(model);
		                      // This runs before ImageMBI is overwritten, so the transfer still
		                      // sees the value the client sent.
		                      FileTransferUtilities.TransferFileToRemoteSystem(model, identifier);
		                  }
		
		                  // The remote path replaces the client's value whether or not a transfer
		                  // took place, so the cmdlet always gets a path built by
		                  // CreateRemoteFilePath.
		                  model.ImageMBI = FileTransferUtilities.CreateRemoteFilePath(model, identifier);

					
                    var commandOutput = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Update-CALMERIAAllUsingMBI");

                    return Response.AsText(commandOutput.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }

                catch (System.Exception ex)
                {
                    // Failures in the transfer steps land here too, so a failed copy returns the
                    // exception JSON and the cmdlet never runs.
                    return Utilities.CreateExceptionJson(ex);
                }
            });
}
}
}
