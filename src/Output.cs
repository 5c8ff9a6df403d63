/*
 * Logging sinks behind IOutput. A shared base adds verbose filtering and a severity overload, and
 * three sinks write to the console, the Windows Application event log, or a text file beside the
 * executable. Verbose lines pass only when EntryPoint.allowVerboseLogging is set, and only the
 * event log sink uses the severity.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace PowerShellCmdletsRestServer
{
	public abstract class OutputAbstract : IOutput
	{
        public abstract void write(string line);

		public void write(String line, bool isVerboseInfo)
		{
			if( !isVerboseInfo || EntryPoint.allowVerboseLogging )
			{
				write(line);
			}
		}

		public virtual void write(String line, EventLogEntryType type)
		{
			write(line);
		}
	}

	public class ConsoleOutput : OutputAbstract
	{
		public override void write(String line)
		{
			String dateTime = DateTime.Now.ToString( EntryPoint.TIME_FORMAT );
			Console.WriteLine("[" + dateTime + "] " + line);
		}
	}

	public class EventLogOutput : OutputAbstract
	{
		private EventLog eventLog;
		private static ushort eventId; /* EventLog takes ids 0..65535: the counter wraps within them. */

		public EventLogOutput()
		{ 
            eventLog = new EventLog();
            eventLog.Source = ServiceUtils.SERVICE_NAME;
            eventLog.Log = "Application";
		}			

		public override void write(String line)
		{
			eventLog.WriteEntry(line, EventLogEntryType.Information, eventId++);
		}

		public override void write(String line, EventLogEntryType type)
		{
			eventLog.WriteEntry(line, type, eventId++);
		}
	}

	public class FileLogOutput : OutputAbstract
	{
        private string filename;

		public FileLogOutput()
		{
            string path = Assembly.GetExecutingAssembly().Location;
            // The log name is the service name with spaces removed plus .txt; for example, "My
            // Service" becomes MyService.txt.
            filename = Path.Combine(Path.GetDirectoryName(path), ServiceUtils.SERVICE_NAME.Replace(" ", "") + ".txt");
        }			

		public override void write(String line)
		{
            // Each call opens, appends to and closes the file. The timestamp uses the current
            // culture's default format rather than TIME_FORMAT.
            File.AppendAllText(filename, $"{DateTime.Now} {line}{Environment.NewLine}");
        }
	}
}
