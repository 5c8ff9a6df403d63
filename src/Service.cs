/*
 * Windows service host whose constructor makes sure an event-log source named after the service
 * exists, and whose start and stop callbacks hand off to EntryPoint, logging before and after each
 * call.
 */
using System.Diagnostics;
using System.Security.Principal; 
using System.ServiceProcess;

namespace PowerShellCmdletsRestServer
{
  class Service : ServiceBase
  {
    public Service()
    {
      EntryPoint.logger.write("Service()");

      // Set up event logging
      EventLog eventLog = new EventLog();
      if (!EventLog.SourceExists(ServiceUtils.SERVICE_NAME))
      {
        // Passing an empty log name registers the source under the default Application log.
        EventLog.CreateEventSource(ServiceUtils.SERVICE_NAME, "");
      }
      eventLog.Source = ServiceUtils.SERVICE_NAME;
      eventLog.Log = "";
    }

    protected override void OnStart(string[] args)
    {
      EntryPoint.logger.write("OnStart()");
      EntryPoint.Start(args);
      EntryPoint.logger.write("MiviBex PowerShell Cmdlets REST Server successfully started.");
    }
 
    protected override void OnStop()
    {
      EntryPoint.logger.write("OnStop()");
      EntryPoint.Stop();
      EntryPoint.logger.write("MiviBex PowerShell Cmdlets REST Server successfully stopped.");
    }

  }

}
