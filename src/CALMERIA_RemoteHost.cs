/*
 * Declares a request model carrying HostHandle; this file registers no route that binds it.
 */
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;
using Nancy.Responses;
using Autofac;
using Newtonsoft.Json;


namespace PowerShellCmdletsRestServer
{
public class GetCALMERIAManagedRemoteHost_Model : MainModel {




	  public string  HostHandle { get; set;} 
}
}
