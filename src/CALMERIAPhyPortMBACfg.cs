/*
 * Serves three authenticated POST routes for MBA boot configuration: a read, an export to an XML
 * file and an import from one. The export names a fresh file, gives the cmdlet a path built from
 * that identifier and adds the identifier to the JSON reply. When the request carries connection
 * info, it prepares the remote directory before the cmdlet runs and pulls the file back afterward.
 * The import takes the identifier from the request, pushes the file to the remote system when
 * connection info is present, and then builds the cmdlet's path from the same identifier.
 */
using System;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PowerShellCmdletsRestServer
{
    /// <summary>
    /// This is the request body for the read route, and UniqueId reaches the Get cmdlet inside the
    /// bound model without being checked here.
    /// </summary>
    public class GetCALMERIAPhyPortMBACfg_Model : MainModel
    {
        public string UniqueId { get; set; }
    }
    public class SaveQLGCMBABootConfigToXML_Model : MainModel
    {
        public string UniqueId { get; set; }
        public string ResultMessage { get; set; }
        /// <summary>
        /// The export route overwrites this with a path built from the generated identifier, so a
        /// value sent by the client is discarded.
        /// </summary>
        public string MBABootConfigXMLFile { get; set; }
    }

    public class SetQLGCMBABootConfigFromXML_Model : MainModel
    {
        public string UniqueId { get; set; }
        public string ResultMessage { get; set; }
        /// <summary>
        /// The import route overwrites this with a path built from the request's Identifier, after
        /// any transfer to the remote system.
        /// </summary>
        public string MBABootConfigXMLFile { get; set; }
    }

    public class CALMERIA_PhyPortMBACfg : Nancy.NancyModule
    {
        private const string DefaultNoun = "CALMERIAPhyPortMBACfg";

        public CALMERIA_PhyPortMBACfg()
        {
            this.RequiresAuthentication();

            // Endpoint for "/CALMERIAPhyPortMBACfg".
            Post("/CALMERIAPhyPortMBACfg", _ =>
            {
                try
                {
                    GetCALMERIAPhyPortMBACfg_Model model = this.Bind<GetCALMERIAPhyPortMBACfg_Model>();
                    PowerShellCmdletOutput psOutput = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-CALMERIAPhyPortMBACfg", DefaultNoun);
                    return this.Response.AsText(psOutput.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });

            // Endpoint for "/CALMERIAPhyPortMBACfg/SaveQLGCMBABootConfigToXML".
            Post("/CALMERIAPhyPortMBACfg/SaveQLGCMBABootConfigToXML", _ =>
            {
                // It is declared outside the try so the catch can include whatever cmdlet output
                // had been captured before a failure.
                string resultMessageJsonString = null;
                try
                {
                    SaveQLGCMBABootConfigToXML_Model model = this.Bind<SaveQLGCMBABootConfigToXML_Model>();
                    // A new name is made on each call, and it keys both the cmdlet's output path
                    // and the later pull from the remote system.
                    string identifier = FileHandler.GenerateFileName();
                    model.MBABootConfigXMLFile = FileTransferUtilities.CreateRemoteFilePath(model, identifier);
                    // The directory is created before the cmdlet runs, so the cmdlet has a place
                    // to write its file.
                    if (Utilities.ContainsConnectionInfo(model))
                    {
                        FileTransferUtilities.CreateFileTransferDirectoryOnRemoteSystem(model);
                    }
                    PowerShellCmdletOutput psOutput = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Save-QLGCMBABootConfigToXML");
                    if (!psOutput.ErrorOccurred)
                    {
                        // This runs only on success. The output must parse as a JSON object, and
                        // JObject.Add throws if an Identifier key already exists. Either failure
                        // reaches the catch while resultMessageJsonString is still null.
                        JObject result = JObject.Parse(psOutput.JsonOutput);
                        result.Add("Identifier", identifier);
                        psOutput.JsonOutput = result.ToString(Formatting.None);
                    }
                    // This is captured before the transfer, so if pulling the file back throws,
                    // the catch still reports the cmdlet's result.
                    resultMessageJsonString = psOutput.JsonOutput;
                    if (Utilities.ContainsConnectionInfo(model))
                    {
                        FileTransferUtilities.TransferFileFromRemoteSystem(model, identifier);
                    }
                    return this.Response.AsText(psOutput.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex, resultMessageJsonString);
                }
            });

            // Endpoint for "/CALMERIAPhyPortMBACfg/SetQLGCMBABootConfigFromXML".
            Post("/CALMERIAPhyPortMBACfg/SetQLGCMBABootConfigFromXML", _ =>
            {
                try
                {
                    SetQLGCMBABootConfigFromXML_Model model = this.Bind<SetQLGCMBABootConfigFromXML_Model>();
                    // The transfer and the cmdlet's file path are both derived from this value,
                    // just as the export derived them from its generated identifier.
                    string identifier = model.Identifier;
                    if (Utilities.ContainsConnectionInfo(model))
                    {
                        FileTransferUtilities.CreateFileTransferDirectoryOnRemoteSystem(model);
                        FileTransferUtilities.TransferFileToRemoteSystem(model, identifier);
                    }
                    // This is set after any transfer and whether or not connection info was given,
                    // so the cmdlet gets a path built the same way as the export's output path.
                    model.MBABootConfigXMLFile = FileTransferUtilities.CreateRemoteFilePath(model, identifier);
                    PowerShellCmdletOutput psOutput = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Set-QLGCMBABootConfigFromXML");
                    return this.Response.AsText(psOutput.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });
        }
    }
}
