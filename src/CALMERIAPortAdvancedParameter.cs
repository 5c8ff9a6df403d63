/*
 * Serves three authenticated POST routes for advanced port parameters: a read, an export to an XML
 * file and an import from one. The export generates an identifier, builds the cmdlet's output path
 * from it and appends it to the JSON reply. With connection info it creates the remote directory
 * before the cmdlet runs and pulls the file back afterward. The import reads the identifier from
 * the request, pushes the file to the remote system when connection info is present, and then
 * builds the cmdlet's input path from that identifier.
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
    /// This is the request body for the read route, and PortHandle and Name reach the Get cmdlet
    /// inside the model without any check here.
    /// </summary>
    public class GetCALMERIAPortAdvancedParameter_Model : MainModel
    {
        public string PortHandle { get; set; }

        public string Name { get; set; }
    }

    public class SaveCALMERIAPortAdvancedConfigParamsToXML_Model : MainModel
    {
        public string PortHandle { get; set; }

        public string Name { get; set; }
        public string ResultMessage { get; set; }
        /// <summary>
        /// The export route overwrites this with a path built from the generated identifier, so any
        /// client value is discarded.
        /// </summary>
        public string PortAdvancedParametersXMLFile { get; set; }
    }

    public class SetCALMERIAPortAdvancedConfigParamsFromXML_Model : MainModel
    {
        public string PortHandle { get; set; }

        public string Name { get; set; }
        public string ResultMessage { get; set; }
        /// <summary>
        /// The import route overwrites this from the request's Identifier once any transfer to the
        /// remote system is done.
        /// </summary>
        public string PortAdvancedParametersXMLFile { get; set; }
    }

    public class CALMERIA_PortAdvancedParameter : Nancy.NancyModule
    {
        private const string DefaultNoun = "CALMERIAPortAdvancedParameter";

        public CALMERIA_PortAdvancedParameter()
        {
            this.RequiresAuthentication();

            // Endpoint for "/CALMERIAPortAdvancedParameter".
            Post("/CALMERIAPortAdvancedParameter", _ =>
            {
                try
                {
                    GetCALMERIAPortAdvancedParameter_Model model = this.Bind<GetCALMERIAPortAdvancedParameter_Model>();
                    PowerShellCmdletOutput psOutput = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-CALMERIAPortAdvancedParameter", DefaultNoun);
                    return this.Response.AsText(psOutput.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });

            // Endpoint for "/CALMERIAPortAdvancedParameter/SaveCALMERIAPortAdvancedConfigParamsToXML".
            Post("/CALMERIAPortAdvancedParameter/SaveCALMERIAPortAdvancedConfigParamsToXML", _ =>
            {
                // It is kept outside the try so the catch can attach the cmdlet output if a later
                // step throws.
                string resultMessageJsonString = null;
                try
                {
                    SaveCALMERIAPortAdvancedConfigParamsToXML_Model model = this.Bind<SaveCALMERIAPortAdvancedConfigParamsToXML_Model>();
                    // A new identifier is made for each export. It names the file, keys the pull
                    // from the remote system and is returned to the caller.
                    string identifier = FileHandler.GenerateFileName();
                    model.PortAdvancedParametersXMLFile = FileTransferUtilities.CreateRemoteFilePath(model, identifier);
                    if (Utilities.ContainsConnectionInfo(model))
                    {
                        FileTransferUtilities.CreateFileTransferDirectoryOnRemoteSystem(model);
                    }
                    PowerShellCmdletOutput psOutput = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Save-CALMERIAPortAdvancedConfigParamsToXML");
                    // The identifier is merged in only when the cmdlet reported no error. A reply
                    // that is not a JSON object, or one that already has an Identifier key, makes
                    // Parse or Add throw into the catch, with no captured output.
                    if (!psOutput.ErrorOccurred)
                    {
                        JObject result = JObject.Parse(psOutput.JsonOutput);
                        result.Add("Identifier", identifier);
                        psOutput.JsonOutput = result.ToString(Formatting.None);
                    }
                    // This is assigned before the transfer, so a failure while pulling the file
                    // back still sends the cmdlet's JSON into CreateExceptionJson.
                    resultMessageJsonString = psOutput.JsonOutput;
                    if (Utilities.ContainsConnectionInfo(model))
                    {
                        // This runs only when connection info is present. Without it, no file is
                        // pulled back and only the JSON reply is returned.
                        FileTransferUtilities.TransferFileFromRemoteSystem(model, identifier);
                    }
                    return this.Response.AsText(psOutput.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex, resultMessageJsonString);
                }
            });

            // Endpoint for "/CALMERIAPortAdvancedParameter/SetCALMERIAPortAdvancedConfigParamsFromXML".
            Post("/CALMERIAPortAdvancedParameter/SetCALMERIAPortAdvancedConfigParamsFromXML", _ =>
            {
                try
                {
                    SetCALMERIAPortAdvancedConfigParamsFromXML_Model model = this.Bind<SetCALMERIAPortAdvancedConfigParamsFromXML_Model>();
                    // The transfer and the cmdlet's file path both depend on this value, which
                    // mirrors how the export derived them from its own identifier.
                    string identifier = model.Identifier;
                    if (Utilities.ContainsConnectionInfo(model))
                    {
                        FileTransferUtilities.CreateFileTransferDirectoryOnRemoteSystem(model);
                        FileTransferUtilities.TransferFileToRemoteSystem(model, identifier);
                    }
                    // The path is assigned after the optional transfer and in both cases, so the
                    // cmdlet receives a path built exactly as the export built its output path.
                    model.PortAdvancedParametersXMLFile = FileTransferUtilities.CreateRemoteFilePath(model, identifier);
                    PowerShellCmdletOutput psOutput = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Set-CALMERIAPortAdvancedConfigParamsFromXML");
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
