/*
 * Defines a logging sink accepting plain, verbose-flagged or event-log-typed lines.
 */
using System.Diagnostics;

namespace PowerShellCmdletsRestServer
{
  public interface IOutput
  {
    void write(string line);
    void write(string line, bool isVerboseInfo);
    void write(string line, EventLogEntryType type);
  }
}
