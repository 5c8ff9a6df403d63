/*
 * Runs PowerShell script text in a separate, hidden Windows PowerShell process. CreateProcessInfo
 * wraps the script in one -Command argument, behind a prefix that adds the system module folder to
 * PSModulePath. CreateAndStartProcess then launches the process, collects both output streams,
 * logs them, and raises an exception for any error text.
 */
using System.Diagnostics;
using System.Management.Automation;
using System.Threading.Tasks;

namespace PowerShellCmdletsRestServer
{
    public class PowerShellProcessUtilities
    {
        private const string PS_PROCESS_PS_MODULE_PATH = "C:\\Program Files\\WindowsPowerShell\\Modules";
        private const string PS_PROCESS_EXE_PATH = "C:\\Windows\\System32\\WindowsPowerShell\\v1.0\\powershell.exe";

        public static ProcessStartInfo CreateProcessInfo(string script)
        {
            // The double quote opened here is closed at the end, so the module-path prefix and the
            // script reach PowerShell as one -Command argument.
            string processArgs = "-NoLogo -NoProfile -Command \"";
            processArgs += "\nif (-not $env:PSModulePath.Contains('" + PS_PROCESS_PS_MODULE_PATH + "')) { $env:PSModulePath += ';" + PS_PROCESS_PS_MODULE_PATH + "'; };\n";
            processArgs += script;
            processArgs += "\"";

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.Arguments = processArgs;
            startInfo.FileName = PS_PROCESS_EXE_PATH;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // Output redirection requires UseShellExecute to be false.
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;

            return startInfo;
        }

        public static void CreateAndStartProcess(ProcessStartInfo startInfo, string errLogTitle)
        {
            using Process process = Process.Start(startInfo);
            // Standard error is drained asynchronously while standard output is read to its end,
            // so the child cannot block on a full error pipe while this thread waits on output.
            Task<string> stdErrorRead = process.StandardError.ReadToEndAsync();
            string stdOutput = process.StandardOutput.ReadToEnd();
            string stdError = stdErrorRead.Result;
            process.WaitForExit();

            EntryPoint.logger.write(errLogTitle + ": processArgs: " + startInfo.Arguments, true);
            EntryPoint.logger.write(errLogTitle + ": stdOutput: " + stdOutput, true);
            EntryPoint.logger.write(errLogTitle + ": stdError: " + stdError, true);

            // The exit code is not consulted; any non-empty standard-error text counts as a
            // failure.
            if (!string.IsNullOrEmpty(stdError))
            {
                throw new RuntimeException("Something went wrong when calling PowerShell.exe directly: " + stdError);
            }
        }
    }
}
