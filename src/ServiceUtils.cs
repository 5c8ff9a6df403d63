/*
 * Installs, removes, starts and stops this program as a Windows service by running sc.exe, after
 * reading the service's state through an in-process PowerShell Get-Service call. Each of the four
 * changing methods first checks IsInstalled or IsRunning and returns early when there is nothing
 * to do, so repeated calls are harmless. Each sc process is awaited before the next one starts,
 * which keeps create, description and config in order.
 */
using System;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Reflection;

namespace PowerShellCmdletsRestServer
{
  public static class ServiceUtils
  {
    public static string SERVICE_NAME = "MiviBex PowerShell Cmdlets REST Server";
    public static string SERVICE_DESCRIP = "This service allows MiviBex PowerShell cmdlets to be accessed via a REST interface.";

    public static bool IsInstalled()
    {
      Boolean isInstalled = false;
      using (PowerShell powershell = PowerShell.Create())
      {
        Collection<PSObject> PSOutput = powershell.AddCommand("Get-Service").AddParameter("Name", SERVICE_NAME).Invoke();
        // A name with no matching service yields no output objects, so the count is zero and false
        // is returned.
        isInstalled = PSOutput.Count > 0;
      }
      return isInstalled;
    }

    public static bool IsRunning()
    {
      Boolean isRunning = false;
      using (PowerShell powershell = PowerShell.Create())
      {
        Collection<PSObject> PSOutput = powershell.AddCommand("Get-Service").AddParameter("Name", SERVICE_NAME).Invoke();
        foreach (PSObject outputItem in PSOutput)
        {
          // Only the first result is checked; any other status, such as StartPending, counts as
          // not running.
          isRunning = outputItem.Properties["Status"].Value.ToString() == "Running";
	  break;
        }
      }
      return isRunning;
    }

    public static void InstallService()
    {
      if (IsInstalled())
      {
        return;
      }
      // Maps the assembly path to the launcher, e.g. Server.dll becomes Server.exe.
      var exePath = Assembly.GetExecutingAssembly().Location.Replace(".dll", ".exe");
EntryPoint.logger.write("exePath: " + exePath);
EntryPoint.logger.write("sc create \"" + SERVICE_NAME + "\" binPath= \"" + exePath + "\"");
EntryPoint.logger.write("sc description \"" + SERVICE_NAME + "\" \"" + SERVICE_DESCRIP + "\"");
EntryPoint.logger.write("sc config \"" + SERVICE_NAME + "\" start=auto");
      // sc exit codes are not read, so description and config still run even if create fails.
      System.Diagnostics.Process.Start("sc", "create \"" + SERVICE_NAME + "\" binPath= \"" + exePath + "\"").WaitForExit();
      System.Diagnostics.Process.Start("sc", "description \"" + SERVICE_NAME + "\" \"" + SERVICE_DESCRIP + "\"").WaitForExit();
      System.Diagnostics.Process.Start("sc", "config \"" + SERVICE_NAME + "\" start=auto").WaitForExit();
    }

    public static void UninstallService()
    {
      if (!IsInstalled())
      {
        return;
      }
      System.Diagnostics.Process.Start("sc", "delete \"" + SERVICE_NAME + "\"").WaitForExit();
    }

    public static void StartService()
    {
      if (IsRunning())
      {
        return;
      }
      // IsRunning is also false when the service is not installed, in which case sc start is still
      // run.
      System.Diagnostics.Process.Start("sc", "start \"" + SERVICE_NAME + "\"").WaitForExit();
    }

    public static void StopService()
    {
      if (!IsRunning())
      {
        return;
      }
      System.Diagnostics.Process.Start("sc", "stop \"" + SERVICE_NAME + "\"").WaitForExit();
    }
  }

}
