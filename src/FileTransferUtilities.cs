/*
 * Moves files between the local file_transfer directory and a remote machine described by a
 * MainModel's ConnInfo. Windows targets go through an in-process PowerShell runspace that opens a
 * PSSession with the supplied credentials and runs Copy-Item or Invoke-Command. Other machine
 * types go through a separate PowerShell process that installs an SSH module and uses its SCP
 * cmdlets. CreateRemoteFilePath decides where the file lives remotely: a GUID-named file in a
 * folder under the remote TEMP directory on Windows, or under /var/tmp/ elsewhere. For Windows,
 * CreateFileTransferDirectoryOnRemoteSystem creates that folder for later transfers.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace PowerShellCmdletsRestServer
{
    public class FileTransferUtilities
    {
        /// <summary>
        /// The VMware and Linux constants have the same value, so both machine types share one
        /// remote folder.
        /// </summary>
        private static readonly string VMWARE_FILE_PATH = "/var/tmp/";
        private static readonly string LINUX_FILE_PATH = "/var/tmp/";
        private const string REMOTE_FILE_TRANSFER_DIR_NAME = "calmeria_rest_server_file_transfer";
        /// <summary>
        /// Fallback used when the remote TEMP variable cannot be read.
        /// </summary>
        private static readonly string WINDOWS_DEFAULT_TEMP_DIR = @"C:\Temp\";

        /* Wraps a value in a single-quoted PowerShell literal so it cannot break out of the script. */
        private static string QuoteLiteral(string value)
        {
            // A null value becomes the empty literal '', so the script stays well formed.
            return "'" + PowerShellScriptUtilities.EscapeSingleQuotedContent(value ?? "") + "'";
        }

        /// <summary>
        /// Each call opens its own remote session to read TEMP, so building a Windows path costs a
        /// round trip. With TEMP at D:\Tmp the result is D:\Tmp\&lt;folder name&gt;\ with a
        /// trailing backslash, ready for the GUID to be appended.
        /// </summary>
        private static string CreateWindowsFileTransferDirPath(MainModel model)
        {
            string remoteTempDir = GetTempDirectoryOnRemoteWindowsMachine(model);
            string filetransferdir = $"{remoteTempDir}\\{REMOTE_FILE_TRANSFER_DIR_NAME}\\";

            return filetransferdir;
        }

        public static string CreateRemoteFilePath(MainModel model, string uuid)
        {
            // Without connection info the file is local, and the path equals the upload location
            // from FileHandler.
            if (!Utilities.ContainsConnectionInfo(model))
            {
                return FileHandler.GetTargetFile(uuid);
            }

            // Any type other than windows or vmware, compared after lowercasing and including
            // misspellings, is treated as Linux.
            if (model.ConnInfo.MachineType.ToLower() == "windows")
            {
                return CreateWindowsFileTransferDirPath(model) + uuid;
            }
            else if (model.ConnInfo.MachineType.ToLower() == "vmware")
            {
                return VMWARE_FILE_PATH + uuid;
            }
            else
            {
                return LINUX_FILE_PATH + uuid;
            }
        }
         
        /*
         * Depending on the 'MachineType', either 'Copy-Item' or 'Get-SCPFile' is used 
		 * to transfer the file from the remote system to our local system.
         */
        public static void TransferFileFromRemoteSystem(MainModel model, string uuidFilename)
        {
            // Unlike CreateRemoteFilePath, this dispatcher expects ConnInfo and MachineType to be
            // set.
            if (model.ConnInfo.MachineType.ToLower() == "windows")
            {
                TransferFileFromRemoteWindowsSystem(model, uuidFilename);
            }
            else
            {
                ScpTransferFileFromRemoteSystem(model, uuidFilename);
            }
        }

        /*
         * Depending on the 'MachineType', either 'Copy-Item' or 'Set-SCPFile' is used 
		 * to transfer the file from our local system to the remote system.
         */
        public static void TransferFileToRemoteSystem(MainModel model, string uuidFilename)
        {
            if (model.ConnInfo.MachineType.ToLower() == "windows")
            {
                TransferFileToRemoteWindowsSystem(model, uuidFilename);
            }
            else
            {
                ScpTransferFileToRemoteSystem(model, uuidFilename);
            }
        }

        /* 
         * For a Windows 'MachineType', an empty directory is created on the remote system.
         * The directory to create is the same directory as where the file transfer takes place.
         * This should only be done on the first instance of file transfer,
         * e.g. on Update_MiviBexDriverFromPathUcsx or Update_MiviBexFirmwareFromPathUcsx.
         */
        public static void CreateFileTransferDirectoryOnRemoteSystem(MainModel model)
        {
            // Other machine types need no setup here, because their target is /var/tmp/ itself.
            if (model.ConnInfo.MachineType.ToLower() == "windows")
            {
                CreateFileTransferDirectoryOnWindows(model);
            }
        }

        /* Copies a file from a remote windows system (that a cmdlet's cim session is connected to), 
         * to the local system from which the REST server is running.
         */
        private static void TransferFileFromRemoteWindowsSystem(MainModel model, string uuidFilename)
        {
            using PowerShell ps = PowerShell.Create();
            using Runspace runspace = RunspaceFactory.CreateRunspace();
            // A private runspace is used per call, and the using declarations dispose it and the
            // PowerShell instance when the method returns.
            ps.Runspace = runspace;
            ps.Runspace.Open();

            ConnectionModel connInfo = model.ConnInfo;
            // CreateRemoteFilePath opens a separate session to read the remote TEMP before this
            // script's session is created.
            string sourcePath = CreateRemoteFilePath(model, uuidFilename);
            string destinationPath = FileHandler.GetTargetFile(uuidFilename);

            // The credential script comes first so $Cred exists when New-PSSession runs.
            string script = PowerShellScriptUtilities.CreateScriptWithCredObject(connInfo.UserName, connInfo.Password);
            script += "\n$Session = New-PSSession -ComputerName " + QuoteLiteral(connInfo.MachineName) + " -Credential $Cred;";
            script += "\nCopy-Item -Path " + QuoteLiteral(sourcePath) + " -Destination " + QuoteLiteral(destinationPath) + " -FromSession $Session -Force";

            // The true argument marks this as verbose, so it is written only when verbose logging
            // is enabled.
            EntryPoint.logger.write("TransferFileFromRemoteWindowsSystem: script:\n" + script, true);

            ps.AddScript(script);
            // Invoke can return normally while cmdlets report non-terminating errors. HadErrors
            // below turns those into a RuntimeException carrying the collected error text.
            ps.Invoke();
            ps.Runspace.Close();

            if (ps.HadErrors)
            {
                string errorOutput = Utilities.ExtractErrorOutput(ps);
                throw new RuntimeException(errorOutput);
            }
        }

        private static void ScpTransferFileFromRemoteSystem(MainModel model, string uuidFilename)
        {
            ConnectionModel connInfo = model.ConnInfo;
            string sourcePath = CreateRemoteFilePath(model, uuidFilename);

            string script = PowerShellScriptUtilities.CreateScriptWithCredObject(connInfo.UserName, connInfo.Password);
            // The SCP path runs in a separate process created by PowerShellProcessUtilities. The
            // module version requested here must match the version folder in the Add-Type path on
            // the next line.
            script += "\nInstall-Module -Name Posh-SSH -RequiredVersion 2.2";
            script += "\nAdd-Type -Path \"C:\\PROGRA~1\\WindowsPowerShell\\Modules\\Posh-SSH\\2.2\\Assembly\\Renci.SshNet.dll\" ";
            // The remote GUID file is copied to the same GUID name in the local file_transfer
            // directory.
            script += "\nGet-SCPFile -ComputerName " + QuoteLiteral(connInfo.MachineName) + " -Credential $Cred -RemoteFile " + QuoteLiteral(sourcePath) + " -LocalFile " + QuoteLiteral(FileHandler.GetTargetFile(uuidFilename)) + " -Force;";

            ProcessStartInfo startInfo = PowerShellProcessUtilities.CreateProcessInfo(script);
            PowerShellProcessUtilities.CreateAndStartProcess(startInfo, "SCP_transfer_from_remote");
        }

        private static void TransferFileToRemoteWindowsSystem(MainModel model, string uuidFilename)
        {
            using PowerShell ps = PowerShell.Create();
            using Runspace runspace = RunspaceFactory.CreateRunspace();
            ps.Runspace = runspace;
            ps.Runspace.Open();

            ConnectionModel connInfo = model.ConnInfo;
            // The destination here is a file path under the remote TEMP folder, unlike the SCP
            // upload, which targets a directory.
            string destinationPath = CreateRemoteFilePath(model, uuidFilename);

            string script = PowerShellScriptUtilities.CreateScriptWithCredObject(connInfo.UserName, connInfo.Password);

            script += "\n$Session = New-PSSession -ComputerName " + QuoteLiteral(connInfo.MachineName) + " -Credential $Cred;";
            script += "\nCopy-Item -Path " + QuoteLiteral(FileHandler.GetTargetFile(uuidFilename)) + " -Destination " + QuoteLiteral(destinationPath) + " -ToSession $Session -Force";

            EntryPoint.logger.write("TransferFileToRemoteWindowsSystem: script:\n" + script, true);

            ps.AddScript(script);
            ps.Invoke();
            ps.Runspace.Close();

            if (ps.HadErrors)
            {
                string errorOutput = Utilities.ExtractErrorOutput(ps);
                throw new RuntimeException(errorOutput);
            }
        }

        private static void ScpTransferFileToRemoteSystem(MainModel model, string uuidFilename)
        {
            ConnectionModel connInfo = model.ConnInfo;
            // Both branches resolve to /var/tmp/, the same folder CreateRemoteFilePath uses for
            // non-Windows types.
            string destinationPath = (connInfo.MachineType.ToLower() == "linux") ? LINUX_FILE_PATH : VMWARE_FILE_PATH;

            string script = PowerShellScriptUtilities.CreateScriptWithCredObject(connInfo.UserName, connInfo.Password);
            script += "\nInstall-Module -Name Posh-SSH -RequiredVersion 2.2";
            script += "\nAdd-Type -Path \"C:\\PROGRA~1\\WindowsPowerShell\\Modules\\Posh-SSH\\2.2\\Assembly\\Renci.SshNet.dll\" ";
            script += "\nSet-SCPFile -ComputerName " + QuoteLiteral(connInfo.MachineName) + " -Credential $Cred -LocalFile " + QuoteLiteral(FileHandler.GetTargetFile(uuidFilename)) + " -RemotePath " + QuoteLiteral(destinationPath) + " -Force;";

            ProcessStartInfo startInfo = PowerShellProcessUtilities.CreateProcessInfo(script);
            PowerShellProcessUtilities.CreateAndStartProcess(startInfo, "SCP_transfer_to_remote");
        }
              
        /*
         * We create the file transfer directory on the remote machine based
         * on the remote machine's 'TEMP' directory.
         */
        public static string GetTempDirectoryOnRemoteWindowsMachine(MainModel model)
        {
            using PowerShell ps = PowerShell.Create();
            // This runspace is closed in the finally block below rather than by a using
            // declaration.
            ps.Runspace = RunspaceFactory.CreateRunspace();
            ps.Runspace.Open();

            try
            {
                ConnectionModel connInfo = model.ConnInfo;
                string script = PowerShellScriptUtilities.CreateScriptWithCredObject(connInfo.UserName, connInfo.Password);
                script += "\n$Session = New-PSSession -ComputerName " + QuoteLiteral(connInfo.MachineName) + " -Credential $Cred;";
                // Get-ChildItem env:TEMP returns an entry whose Value member holds the remote TEMP
                // path, which is read on the return line.
                script += "\nInvoke-Command -Session $Session -ScriptBlock {Get-ChildItem env:TEMP};";

                EntryPoint.logger.write("GetTempDirectoryOnRemoteWindowsMachine: script:\n" + script, true);

                ps.AddScript(script);

                Collection<PSObject> result = ps.Invoke();

                // An empty result makes result[0] throw, so a failed session or a missing variable
                // falls through to the default directory.
                return result[0].Members["Value"].Value.ToString();
            }
            catch (Exception)
            {
                EntryPoint.logger.write("Could not retrieve Remote Windows system temp directory; using default of " + WINDOWS_DEFAULT_TEMP_DIR);
                return WINDOWS_DEFAULT_TEMP_DIR;
            }
            finally
            {
                ps.Runspace.Close();
            }
        }

        private static void CreateFileTransferDirectoryOnWindows(MainModel model)
        {
            using PowerShell ps = PowerShell.Create();
            using Runspace runspace = RunspaceFactory.CreateRunspace();
            ps.Runspace = runspace;
            ps.Runspace.Open();

            ConnectionModel connInfo = model.ConnInfo;
            string script = PowerShellScriptUtilities.CreateScriptWithCredObject(connInfo.UserName, connInfo.Password);
            script += "\n$Session = New-PSSession -ComputerName " + QuoteLiteral(connInfo.MachineName) + " -Credential $Cred;";
            // With -Force, New-Item returns an existing directory instead of failing, so repeating
            // this call is harmless. The path comes from CreateWindowsFileTransferDirPath, which
            // opens its own session first.
            script += "\nInvoke-Command -Session $Session -ScriptBlock {New-Item " + QuoteLiteral(CreateWindowsFileTransferDirPath(model)) + " -ItemType Directory -Force};";

            EntryPoint.logger.write("CreateFileTransferDirectoryOnWindows: script:\n" + script, true);

            ps.AddScript(script);
            ps.Invoke();
            ps.Runspace.Close();

            if (ps.HadErrors)
            {
                string errorOutput = Utilities.ExtractErrorOutput(ps);
                throw new RuntimeException(errorOutput);
            }
        }

        private static void ScpCreateFileTransferDirectory(MainModel model)
        {
            ConnectionModel connInfo = model.ConnInfo;
            string destinationPath = (connInfo.MachineType.ToLower() == "linux") ? LINUX_FILE_PATH : VMWARE_FILE_PATH;
            // A uniquely named empty local folder is created, copied to the remote path with
            // Set-SCPFolder, then deleted locally by the same script.
            string localSourcePath = FileHandler.GetTargetFile(string.Format("empty_{0}", Guid.NewGuid()));

            string script = PowerShellScriptUtilities.CreateScriptWithCredObject(connInfo.UserName, connInfo.Password);
            script += "\nNew-Item -ItemType Directory -Path '" + localSourcePath + "' -Force;";
            script += "\nSet-SCPFolder -ComputerName " + QuoteLiteral(connInfo.MachineName) + " -Credential $Cred -LocalFolder '" + localSourcePath + "' -RemoteFolder '" + destinationPath + "' -Force;";
            script += "\nRemove-Item -Path '" + localSourcePath + "' -Recurse -Force;";

            ProcessStartInfo startInfo = PowerShellProcessUtilities.CreateProcessInfo(script);
            PowerShellProcessUtilities.CreateAndStartProcess(startInfo, "SCP_create_file_transfer_directory");
        }
    }
}
