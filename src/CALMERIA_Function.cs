/*
 * Routes five CALMERIA function cmdlets to authenticated POST endpoints, and each one binds the
 * request into its own model and returns the cmdlet's JSON or an exception JSON. The Get route
 * uses the Get helper with the module noun, and the others use the Post helper. Firmware update
 * works on an uploaded image: when connection details are present it first copies the file named
 * by the request's Identifier to the remote system, then points ImageFile at that remote path.
 * Custom diagnostic data flows the other way: a fresh file name is generated, the cmdlet writes
 * there, and the file is copied back.
 */
using System;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;
using Newtonsoft.Json.Linq;

namespace PowerShellCmdletsRestServer
{
    public class GetCALMERIAFunction_Model : MainModel
    {
        public string UniqueId { get; set; }
    }

    /// <summary>
    /// Bound from the request body and passed whole to the Post helper; any property the request
    /// omits stays null.
    /// </summary>
    public class StartCALMERIAFuncDiagnostic_Model : MainModel
    {
        public string UniqueId { get; set; }
        public string ResultMessage { get; set; }
        public string[] DiagTests { get; set; }
        public string BlinkDuration { get; set; }
        public string Number_of_iterations { get; set; }
        public string[] DiagStatus { get; set; }
    }

    public class UpdateCALMERIAFirmware_Model : MainModel
    {
        public string UniqueId { get; set; }
        public string ResultMessage { get; set; }
        public string FirmwareType { get; set; }
        /// <summary>
        /// Nullable, so an omitted switch stays null and can be told apart from an explicit false.
        /// </summary>
        public bool? Reset { get; set; }
        public bool? Force { get; set; }
        /// <summary>
        /// The route overwrites whatever the client sends here with a path built from the request's
        /// Identifier.
        /// </summary>
        public string ImageFile { get; set; }
    }

    public class StartCALMERIAGetCustomDiagnosticData_Model : MainModel
    {
        public string UniqueId { get; set; }
        public string ResultMessage { get; set; }
        public string DiagDataFilePath { get; set; }
    }

    public class CALMERIA_Function : NancyModule
    {
        private const string DefaultNoun = "CALMERIAFunction";

        public CALMERIA_Function()
        {
            this.RequiresAuthentication();

            Post("/CALMERIAFunction", _ =>
            {
                #region HTTP Post method for Get-CALMERIAFunction cmdlet

                try
                {
                    var model = this.Bind<GetCALMERIAFunction_Model>();

                    PowerShellCmdletOutput output = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-CALMERIAFunction", DefaultNoun);
                    return Response.AsText(output.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception e)
                {
                    return Utilities.CreateExceptionJson(e);
                }

                #endregion
            });

            Post("/CALMERIAFunction/StartCALMERIAFuncDiagnostic", _ =>
            {
                #region HTTP Post method for Start-CALMERIAFuncDiagnostic cmdlet

                try
                {
                    var model = this.Bind<StartCALMERIAFuncDiagnostic_Model>();
                    PowerShellCmdletOutput output = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Start-CALMERIAFuncDiagnostic");
                    return Response.AsText(output.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception e)
                {
                    return Utilities.CreateExceptionJson(e);
                }

                #endregion
            });

            Post("/CALMERIAFunction/UpdateCALMERIAFirmware", _ =>
            {
                #region HTTP Post method for Update-CALMERIAFirmware cmdlet

                try
                {
                    var model = this.Bind<UpdateCALMERIAFirmware_Model>();
                    // Identifier comes from MainModel and names the uploaded image; it drives both
                    // the transfer and the remote path below.
                    string identifier = model.Identifier;

                    // Without connection details nothing is copied, but the path below is still
                    // built from the same identifier.
                    if (Utilities.ContainsConnectionInfo(model))
                    {
                        // Create a directory (if it doesn't already exist) on the
                        // remote system to place the file into.
                        FileTransferUtilities.CreateFileTransferDirectoryOnRemoteSystem(model);

                        // Transfer file over to remote system
                        FileTransferUtilities.TransferFileToRemoteSystem(model, identifier);
                    }

                    // Set after the transfer and regardless of the branch above, so the cmdlet
                    // always receives the remote location rather than the client's value.
                    model.ImageFile = FileTransferUtilities.CreateRemoteFilePath(model, identifier);
    
                    PowerShellCmdletOutput output = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Update-CALMERIAFirmware");
                    return Response.AsText(output.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception e)
                {
                    return Utilities.CreateExceptionJson(e);
                }

                #endregion
            });

            Post("/CALMERIAFunction/StartCALMERIAGetCustomDiagnosticData", _ =>
            {
                #region HTTP Post method for Start-CALMERIAGetCustomDiagnosticData cmdlet

                // Declared outside the try so the catch can include any cmdlet output already
                // produced; it stays null if the failure happens before the cmdlet returns.
                string outputToLog = null;

                try
                {
                    var model = this.Bind<StartCALMERIAGetCustomDiagnosticData_Model>();

                    // Get the output file path generated on the remote system. 
                    // NOTE: The file is not created on the remote system at this time
                    // but will be created to hold the diag data after the cmdlet completes.
                    string fileIdentifier = FileHandler.GenerateFileName();
                    // The path must be on the model before the cmdlet runs, because the cmdlet
                    // receives the model and the file is created there afterwards.
                    model.DiagDataFilePath = FileTransferUtilities.CreateRemoteFilePath(model, fileIdentifier);

                    if (Utilities.ContainsConnectionInfo(model))
                    {
                        // Create a directory (if it doesn't already exist) on the
                        // remote system to place the file into.
                        FileTransferUtilities.CreateFileTransferDirectoryOnRemoteSystem(model);
                    }

                    PowerShellCmdletOutput output = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Start-CALMERIAGetCustomDiagnosticData");

                    // Add the file name identifier to the output of the cmdlet
                    if (!output.ErrorOccurred)
                    {
                        // Runs only on success. Parse throws if the output is not a JSON object,
                        // and Add throws if it already has an Identifier property; in either case
                        // the catch reports that exception.
                        JObject jsonObject = JObject.Parse(output.JsonOutput);
                        jsonObject.Add("Identifier", fileIdentifier);
                        output.JsonOutput = jsonObject.ToString(Newtonsoft.Json.Formatting.None);
                    }

                    // Set the output to be logged
                    outputToLog = output.JsonOutput;

                    // The copy back happens after the output is recorded for logging, so a failed
                    // transfer still reports the cmdlet's result alongside the exception.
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
        }
    }
}
