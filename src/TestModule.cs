/*
 * Registers diagnostic GET routes for the Nancy REST server: a static index page, JSON ping
 * endpoints with and without authentication, and endpoints that run PowerShell in a fresh instance
 * and return its output as plain text. Each PowerShell route disposes its instance after
 * collecting the output into a string.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Management.Automation;
using System.Runtime.InteropServices;
using Nancy;
using Nancy.Security;
using Nancy.Authentication.Basic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PowerShellCmdletsRestServer
{
  public class _TestModule : NancyModule
  {
    public _TestModule()
    {
      Get("/", _ => Response.AsFile("Static/index.html", "text/html"));

      Get("/ping", _ => {
        JObject j = new JObject(new JProperty("value", "ping!"));
        // Formatting.None yields compact JSON: {"value":"ping!"}.
        return j.ToString(Formatting.None);
      });

      Get("/pingAuth", _ => {
        // Authentication is checked before the body is built; only exceptions thrown inside the
        // try below become error JSON.
        this.RequiresAuthentication();
        try
        {
          JObject j = new JObject(new JProperty("value", "ping with auth!"));
          return j.ToString(Formatting.None);
        }
        catch (Exception e)
        {
          return Utilities.CreateExceptionJson(e);
        }
      });

      Get("/exepolicy", _ => {
        string result;
        using (PowerShell powershell = PowerShell.Create())
        {
          result = "";
          Collection<PSObject> PSOutput = powershell.AddScript("Get-ExecutionPolicy").Invoke();
          foreach (PSObject outputItem in PSOutput)
          {
            // Outputs are joined with no separator, so several results would run together.
            result += outputItem.ToString();
          }
        }
        return result;
      });

      Get("/psmodulepath", _ => {
        string result;
        using (PowerShell powershell = PowerShell.Create())
        {
          result = "";
          Collection<PSObject> PSOutput = powershell.AddScript("Get-ChildItem Env:\\PSModulePath").Invoke();
          foreach (PSObject outputItem in PSOutput)
          {
            // Value is the variable as seen by this process; a null value adds nothing because
            // concatenating null gives an empty string.
            result += outputItem.Properties["Value"].Value?.ToString();
          }
        }
        return result;
      });

      Get("/psmodulepath2", _ => {
        string result;
        using (PowerShell powershell = PowerShell.Create())
        {
          result = "";
          // Reads the machine-wide registry value rather than this process's environment, so this
          // route and the previous one can disagree.
          Collection<PSObject> PSOutput = powershell.AddScript("(Get-ItemProperty -Path 'HKLM:\\System\\CurrentControlSet\\Control\\Session Manager\\Environment').PSModulePath").Invoke();
          foreach (PSObject outputItem in PSOutput)
          {
            result += outputItem.ToString();
          }
        }
        return result;
      });

      Get("/commands", _ => {
        string result;
        using (PowerShell powershell = PowerShell.Create())
        {
          result = "";
          Collection<PSObject> PSOutput = powershell.AddScript("Get-Command").Invoke();
          foreach (PSObject outputItem in PSOutput)
          {
            // Each command is followed by a comma and space, so the text ends with a trailing
            // separator, e.g. "A, B, "; no commands gives an empty string.
            result = result + outputItem.ToString() + ", ";
          }
        }
        return result;
      });
    }
  }
}
