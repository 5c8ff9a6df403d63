/*
 * Routes seven iSCSI cmdlets to authenticated POST endpoints under /QLGCiSCSI, and each one binds
 * the request into a dedicated model. The Get route calls the Get helper with the module noun;
 * login, logout, iface file, diagnostic and the two XML routes call the Post helper. The XML
 * routes move files between this system and the remote one. Saving generates a new file name, lets
 * the cmdlet write the XML there, copies it back and returns the name as Identifier. Setting
 * copies the client's file, named by Identifier, to the remote system before the cmdlet reads it.
 * Every route turns exceptions into error JSON.
 */
using System;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;
using Newtonsoft.Json.Linq;

namespace PowerShellCmdletsRestServer
{
    public class GetQLGCiSCSI_Model : MainModel
    {
        public string UniqueId { get; set; }
    }

    /// <summary>
    /// Login parameters bound from the request and passed whole to the Post helper; string fields
    /// the request omits stay null.
    /// </summary>
    public class StartQLGCiSCSILoginToTarget_Model : MainModel
    {
        public string UniqueId { get; set; }
        public string ResultMessage { get; set; }
        public string iSCSITargetPortalHandle { get; set; }
        public string AuthType { get; set; }
        public string ChapUsername { get; set; }
        public string ChapPassword { get; set; }
        public string InitiatorUsername { get; set; }
        public string InitiatorSecret { get; set; }
        public string ifaceFileName { get; set; }
        /// <summary>
        /// These nullable flags keep "not sent" (null) distinct from an explicit false.
        /// </summary>
        public bool? UseHeaderDigest { get; set; }
        public bool? UseDataDigest { get; set; }
        public bool? Persist { get; set; }
        public bool? EnableMPIO { get; set; }
    }

    public class StartQLGCiSCSILogout_Model : MainModel
    {
        public string UniqueId { get; set; }
        public string ResultMessage { get; set; }
        public string iSCSISessionHandle { get; set; }
    }

    /// <summary>
    /// Holds both IPv4 and IPv6 address fields; the route does not check isIPv4 or which fields are
    /// set, and passes the model on as bound.
    /// </summary>
    public class StartCALMERIACreateOrModifyifaceFile_Model : MainModel
    {
        public string UniqueId { get; set; }
        public string ResultMessage { get; set; }
        public string IPCategory { get; set; }
        public string ModifiedState { get; set; }
        public bool? isIPv4 { get; set; }
        public string ifaceFileName { get; set; }
        public string VLANID { get; set; }
        public string MTU { get; set; }
        public string IfaceNum { get; set; }
        public string InitiatorName { get; set; }
        public string IPv4Address { get; set; }
        public string IPv4SubnetMask { get; set; }
        public string IPv4DefaultGateway { get; set; }
        public string IPv6Address { get; set; }
        public string IPv6PrefixLength { get; set; }
    }

    public class StartQLGCiSCSIDiagnostic_Model : MainModel
    {
        public string UniqueId { get; set; }
        public string ResultMessage { get; set; }
        public string IPAddress { get; set; }
        public string ifaceFileName { get; set; }
        public string IPType { get; set; }
        public string DiagStatus { get; set; }
    }

    /// <summary>
    /// The route replaces IscsiFunctionConfigXMLFile with a generated remote path, so a
    /// client-supplied value has no effect.
    /// </summary>
    public class SaveQLGCiSCSIConfigParamsToXML_Model : MainModel
    {
        public string UniqueId { get; set; }
        public string ResultMessage { get; set; }
        public string IscsiFunctionConfigXMLFile { get; set; }
    }

    /// <summary>
    /// IscsiFunctionConfigXMLFile is rebuilt from the request's Identifier before the cmdlet runs,
    /// replacing any client value.
    /// </summary>
    public class SetQLGCiSCSIConfigParamsFromXML_Model : MainModel
    {
        public string UniqueId { get; set; }
        public string ResultMessage { get; set; }
        public string IscsiFunctionConfigXMLFile { get; set; }
    }

    public class CALMERIA_iSCSI : NancyModule
    {
        /// <summary>
        /// Only the /QLGCiSCSI route passes this to the Get helper; the Post routes do not use it.
        /// </summary>
        private const string DefaultNoun = "QLGCiSCSI";

        public CALMERIA_iSCSI()
        {
            // Applies to all seven routes registered below; an unauthenticated request gets 401
            // before any model is bound.
            this.RequiresAuthentication();

            Post("/QLGCiSCSI", _ =>
            {
                #region HTTP Post method for Get-QLGCiSCSI cmdlet

                try
                {
                    var model = this.Bind<GetQLGCiSCSI_Model>();

                    PowerShellCmdletOutput output = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-QLGCiSCSI", DefaultNoun);
                    return Response.AsText(output.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception e)
                {
                    return Utilities.CreateExceptionJson(e);
                }

                #endregion
            });

            // Like the other Post-helper routes, this one does no checking of its own, so
            // validation of the bound fields is left to the cmdlet.
            Post("/QLGCiSCSI/StartQLGCiSCSILoginToTarget", _ =>
            {
                #region HTTP Post method for Start-QLGCiSCSILoginToTarget cmdlet

                try
                {
                    var model = this.Bind<StartQLGCiSCSILoginToTarget_Model>();
                    PowerShellCmdletOutput output = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Start-QLGCiSCSILoginToTarget");
                    return Response.AsText(output.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception e)
                {
                    return Utilities.CreateExceptionJson(e);
                }

                #endregion
            });

            Post("/QLGCiSCSI/StartQLGCiSCSILogout", _ =>
            {
                #region HTTP Post method for Start-QLGCiSCSILogout cmdlet

                try
                {
                    var model = this.Bind<StartQLGCiSCSILogout_Model>();
                    PowerShellCmdletOutput output = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Start-QLGCiSCSILogout");
                    return Response.AsText(output.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception e)
                {
                    return Utilities.CreateExceptionJson(e);
                }

                #endregion
            });

            Post("/QLGCiSCSI/StartCALMERIACreateOrModifyifaceFile", _ =>
            {
                #region HTTP Post method for Start-CALMERIACreateOrModifyifaceFile cmdlet

                try
                {
                    var model = this.Bind<StartCALMERIACreateOrModifyifaceFile_Model>();
                    PowerShellCmdletOutput output = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Start-CALMERIACreateOrModifyifaceFile");
                    return Response.AsText(output.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception e)
                {
                    return Utilities.CreateExceptionJson(e);
                }

                #endregion
            });

            Post("/QLGCiSCSI/StartQLGCiSCSIDiagnostic", _ =>
            {
                #region HTTP Post method for Start-QLGCiSCSIDiagnostic cmdlet

                try
                {
                    var model = this.Bind<StartQLGCiSCSIDiagnostic_Model>();
                    PowerShellCmdletOutput output = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Start-QLGCiSCSIDiagnostic");
                    return Response.AsText(output.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception e)
                {
                    return Utilities.CreateExceptionJson(e);
                }

                #endregion
            });

            Post("/QLGCiSCSI/SaveQLGCiSCSIConfigParamsToXML", _ =>
            {
                #region HTTP Post method for Save-QLGCiSCSIConfigParamsToXML cmdlet

                // Stays null until the cmdlet output, with the Identifier added, is ready, so the
                // catch logs output only for failures after that point.
                string outputToLog = null;

                try
                {
                    var model = this.Bind<SaveQLGCiSCSIConfigParamsToXML_Model>();

                    // Get the output file path generated on the remote system. 
                    // NOTE: The file is not created on the remote system at this time
                    // but will be created to hold the XML data after the cmdlet completes.
                    string fileIdentifier = FileHandler.GenerateFileName();
                    // A new name is generated for each request. The path must be on the model
                    // before the cmdlet call, because the cmdlet writes the XML to it.
                    model.IscsiFunctionConfigXMLFile = FileTransferUtilities.CreateRemoteFilePath(model, fileIdentifier);

                    // The remote directory must exist before the cmdlet writes the file; without
                    // connection details this step is skipped.
                    if (Utilities.ContainsConnectionInfo(model))
                    {
                        // Create a directory (if it doesn't already exist) on the
                        // remote system to place the file into.
                        FileTransferUtilities.CreateFileTransferDirectoryOnRemoteSystem(model);
                    }

                    PowerShellCmdletOutput output = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Save-QLGCiSCSIConfigParamsToXML");

                    // Add the file name identifier to the output of the cmdlet
                    if (!output.ErrorOccurred)
                    {
                        // Skipped when the cmdlet reported an error, so an error response carries
                        // no Identifier. Parse requires a JSON object and Add rejects a duplicate
                        // Identifier key; either failure goes to the catch with outputToLog still
                        // null.
                        JObject jsonObject = JObject.Parse(output.JsonOutput);
                        jsonObject.Add("Identifier", fileIdentifier);
                        output.JsonOutput = jsonObject.ToString(Newtonsoft.Json.Formatting.None);
                    }

                    // Set the output to be logged
                    outputToLog = output.JsonOutput;

                    // The copy back runs after outputToLog is set, so a transfer failure reports
                    // both the exception and the cmdlet's JSON.
                    if (Utilities.ContainsConnectionInfo(model))
                    {
                        // Transfer file identified by the file name from the remote system
                        // to this system as a file
                        FileTransferUtilities.TransferFileFromRemoteSystem(model, fileIdentifier);
                    }

                    // The XML file itself is not in the body; the response holds only the cmdlet
                    // JSON with the generated Identifier.
                    return Response.AsText(output.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception e)
                {
                    return Utilities.CreateExceptionJson(e, outputToLog);
                }

                #endregion
            });

            Post("/QLGCiSCSI/SetQLGCiSCSIConfigParamsFromXML", _ =>
            {
                #region HTTP Post method for Set-QLGCiSCSIConfigParamsFromXML cmdlet

                try
                {
                    var model = this.Bind<SetQLGCiSCSIConfigParamsFromXML_Model>();
                    // Identifier is read before the transfer because it names the client's file
                    // for both the copy and the remote path.
                    string identifier = model.Identifier;

                    // Directory creation must come before the transfer so the file has somewhere
                    // to land; both steps are skipped without connection details.
                    if (Utilities.ContainsConnectionInfo(model))
                    {
                        // Create a directory (if it doesn't already exist) on the
                        // remote system to place the file into.
                        FileTransferUtilities.CreateFileTransferDirectoryOnRemoteSystem(model);

                        // Transfer file over to remote system
                        FileTransferUtilities.TransferFileToRemoteSystem(model, identifier);
                    }

                    // Built after the optional transfer and in either branch, so the cmdlet always
                    // gets the remote path derived from Identifier.
                    model.IscsiFunctionConfigXMLFile = FileTransferUtilities.CreateRemoteFilePath(model, identifier);
    
                    PowerShellCmdletOutput output = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Set-QLGCiSCSIConfigParamsFromXML");
                    return Response.AsText(output.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception e)
                {
                    // Unlike the save route, no partial output is passed here, since nothing is
                    // recorded before the cmdlet call.
                    return Utilities.CreateExceptionJson(e);
                }

                #endregion
            });
        }
    }
}
