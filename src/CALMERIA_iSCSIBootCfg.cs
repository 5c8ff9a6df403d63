using System;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;
using Newtonsoft.Json.Linq;

namespace PowerShellCmdletsRestServer
{
    public class GetQLGCiSCSIBootCfg_Model : MainModel
    {
        public string UniqueId { get; set; }
        /// <summary>
        /// Bound by name; an omitted FunctionHandle stays null and is passed on unchecked.
        /// </summary>
        public string FunctionHandle { get; set; }
    }

    public class SaveQLGCiSCSIBootConfigToXML_Model : MainModel
    {
        public string UniqueId { get; set; }
        public string FunctionHandle { get; set; }
        public string ResultMessage { get; set; }
        /// <summary>
        /// Overwritten by the route with a path built from a freshly generated name; a client value
        /// is never used.
        /// </summary>
        public string IscsiBootConfigXMLFile { get; set; }
    }

    public class SetQLGCiSCSIBootConfigFromXML_Model : MainModel
    {
        public string UniqueId { get; set; }
        public string FunctionHandle { get; set; }
        public string ResultMessage { get; set; }
        /// <summary>
        /// Overwritten by the route with a path derived from the request's Identifier.
        /// </summary>
        public string IscsiBootConfigXMLFile { get; set; }
    }

    public class CALMERIA_iSCSIBootCfg : NancyModule
    {
        private const string DefaultNoun = "QLGCiSCSIBootCfg";

        public CALMERIA_iSCSIBootCfg()
        {
            this.RequiresAuthentication();

            Post("/QLGCiSCSIBootCfg", _ =>
            {
                #region HTTP Post method for Get-QLGCiSCSIBootCfg cmdlet

                try
                {
                    var model = this.Bind<GetQLGCiSCSIBootCfg_Model>();

                    PowerShellCmdletOutput output = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-QLGCiSCSIBootCfg", DefaultNoun);
                    return Response.AsText(output.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception e)
                {
                    return Utilities.CreateExceptionJson(e);
                }

                #endregion
            });

            Post("/QLGCiSCSIBootCfg/SaveQLGCiSCSIBootConfigToXML", _ =>
            {
                #region HTTP Post method for Save-QLGCiSCSIBootConfigToXML cmdlet

                // Outside the try so the catch can include cmdlet output captured before a later
                // step threw.
                string outputToLog = null;

                try
                {
                    var model = this.Bind<SaveQLGCiSCSIBootConfigToXML_Model>();

                    // Get the output file path generated on the remote system. 
                    // NOTE: The file is not created on the remote system at this time
                    // but will be created to hold the XML data after the cmdlet completes.
                    string fileIdentifier = FileHandler.GenerateFileName();
                    // Fixed before the cmdlet runs, since the cmdlet writes the boot configuration
                    // XML to this path.
                    model.IscsiBootConfigXMLFile = FileTransferUtilities.CreateRemoteFilePath(model, fileIdentifier);

                    if (Utilities.ContainsConnectionInfo(model))
                    {
                        // Create a directory (if it doesn't already exist) on the
                        // remote system to place the file into.
                        FileTransferUtilities.CreateFileTransferDirectoryOnRemoteSystem(model);
                    }

                    PowerShellCmdletOutput output = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Save-QLGCiSCSIBootConfigToXML");

                    // Add the file name identifier to the output of the cmdlet
                    if (!output.ErrorOccurred)
                    {
                        // Only on success; throws if the output is not a JSON object or already
                        // contains "Identifier", leaving outputToLog null in the catch.
                        JObject jsonObject = JObject.Parse(output.JsonOutput);
                        jsonObject.Add("Identifier", fileIdentifier);
                        output.JsonOutput = jsonObject.ToString(Newtonsoft.Json.Formatting.None);
                    }

                    // Set the output to be logged
                    outputToLog = output.JsonOutput;

                    // Runs after the cmdlet, since the file only exists once the cmdlet has
                    // written it.
                    if (Utilities.ContainsConnectionInfo(model))
                    {
                        // Transfer file identified by the file name from the remote system
                        // to this system as a file
                        FileTransferUtilities.TransferFileFromRemoteSystem(model, fileIdentifier);
                    }

                    return Response.AsText(output.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception e)
                {
                    return Utilities.CreateExceptionJson(e, outputToLog);
                }

                #endregion
            });

            Post("/QLGCiSCSIBootCfg/SetQLGCiSCSIBootConfigFromXML", _ =>
            {
                #region HTTP Post method for Set-QLGCiSCSIBootConfigFromXML cmdlet

                try
                {
                    var model = this.Bind<SetQLGCiSCSIBootConfigFromXML_Model>();
                    // Names the XML file already on this server, used for both the upload and the
                    // remote path.
                    string identifier = model.Identifier;

                    // The upload must finish before the cmdlet reads the file on the remote
                    // system.
                    if (Utilities.ContainsConnectionInfo(model))
                    {
                        // Create a directory (if it doesn't already exist) on the
                        // remote system to place the file into.
                        FileTransferUtilities.CreateFileTransferDirectoryOnRemoteSystem(model);

                        // Transfer file over to remote system
                        FileTransferUtilities.TransferFileToRemoteSystem(model, identifier);
                    }

                    // Replaces any client value and is computed even without connection info, so
                    // the path always follows Identifier.
                    model.IscsiBootConfigXMLFile = FileTransferUtilities.CreateRemoteFilePath(model, identifier);
    
                    PowerShellCmdletOutput output = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Set-QLGCiSCSIBootConfigFromXML");
                    return Response.AsText(output.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception e)
                {
                    return Utilities.CreateExceptionJson(e);
                }

                #endregion
            });
        }
    }
}
