/*
 * Defines request models and Nancy modules that expose adapter and FCoE cmdlets as POST endpoints
 * behind authentication. Each route binds the request into a model deriving from MainModel, hands
 * it to Utilities to run a named PowerShell cmdlet, and returns the cmdlet's JSON as text with a
 * JSON content type. Query routes pass a default noun to the Get invoker, while action routes use
 * the Post invoker. Save-to-XML routes generate an identifier, point the model's XML file property
 * at a path built from it, run the cmdlet, add the identifier to the JSON and, when connection
 * info is present, pull the file back from the remote system. Set-from-XML routes do the reverse
 * and push the client's file to the remote system before the cmdlet reads it. Exceptions in any
 * route are turned into JSON by Utilities.CreateExceptionJson.
 */
using System;
using PowerShellCmdletsRestServer;
using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
using Nancy;
using Nancy.Extensions;
using Nancy.Json;
using Nancy.ModelBinding;
using Nancy.Routing;
using Nancy.Security;
using Nancy.Responses;
using Nancy.Authentication.Basic;
using System.Security.Claims;
using System.Security.Principal;
using System.Dynamic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ServiceProcess;

namespace PowerShellCmdletsRestServer {
    /// <summary>
    /// Request model for the adapter query route; Nancy binding fills it from the request before it
    /// is handed whole to the Get invoker.
    /// </summary>
    public class GetCALMERIAAdapter_Model : MainModel
    {
        /// <summary>
        /// Optional handle bound from the request; if the client leaves it out it stays null, and
        /// the model is still passed to the invoker unchanged.
        /// </summary>
        public String AdapterHandle { get; set; }

        public GetCALMERIAAdapter_Model()
        {

        }

    }

    /// <summary>
    /// Request model for the VLAN save route; it inherits the shared request fields, including
    /// Identifier, from MainModel.
    /// </summary>
    public class SaveQLGCVLANConfigToXML_Model : MainModel
    {
        public String AdapterHandle { get; set; }

        public String[] ResultMessage { get; set; }

        /// <summary>
        /// Any value the client sends here is overwritten by the route with a path built from a
        /// freshly generated identifier, so the cmdlet always writes to a server-chosen location.
        /// </summary>
        public String VLANConfigXMLFile { get; set; }

        public SaveQLGCVLANConfigToXML_Model()
        {

        }
    }

    /// <summary>
    /// Request model for the VLAN restore route; the client supplies Identifier (from MainModel),
    /// which names a file returned by an earlier save.
    /// </summary>
    public class SetQLGCVLANConfigFromXML_Model : MainModel
    {
        public String AdapterHandle { get; set; }

        public String ResultMessage { get; set; }

        /// <summary>
        /// Overwritten by the route with the path derived from the client's Identifier before the
        /// cmdlet runs, so a client-supplied path is not used.
        /// </summary>
        public String VLANConfigXMLFile { get; set; }

        public SetQLGCVLANConfigFromXML_Model()
        {

        }
    }

    /// <summary>
    /// Same shape as the VLAN models, but the route fills AdvancedParametersXMLFile instead.
    /// </summary>
    public class SaveCALMERIAAdapterAdvancedParametersToXML_Model : MainModel
    {
        public String AdapterHandle { get; set; }

        public String ResultMessage { get; set; }

        public String AdvancedParametersXMLFile { get; set; }

        public SaveCALMERIAAdapterAdvancedParametersToXML_Model()
        {

        }
    }

    /// <summary>
    /// Restore counterpart of the advanced-parameters save model; its XML path is rebuilt from the
    /// bound Identifier.
    /// </summary>
    public class SetCALMERIAAdapterAdvancedParametersFromXML_Model : MainModel
    {
        public String AdapterHandle { get; set; }

        public String ResultMessage { get; set; }

        public String AdvancedParametersXMLFile { get; set; }

        public SetCALMERIAAdapterAdvancedParametersFromXML_Model()
        {

        }
    }

    /// <summary>
    /// Save model for the SR-IOV route; SRIOVConfigXMLFile is set by the route from a generated
    /// identifier.
    /// </summary>
    public class SaveQLGCSRIOVConfigToXML_Model : MainModel
    {
        public String AdapterHandle { get; set; }

        public String[] ResultMessage { get; set; }

        public String SRIOVConfigXMLFile { get; set; }

        public SaveQLGCSRIOVConfigToXML_Model()
        {

        }
    }

    /// <summary>
    /// Restore model for the SR-IOV route; SRIOVConfigXMLFile is rebuilt from the bound Identifier
    /// before the cmdlet runs.
    /// </summary>
    public class SetQLGCSRIOVConfigFromXML_Model : MainModel
    {
        public String AdapterHandle { get; set; }

        public String ResultMessage { get; set; }

        public String SRIOVConfigXMLFile { get; set; }

        public SetQLGCSRIOVConfigFromXML_Model()
        {

        }
    }

    /// <summary>
    /// Groups the adapter query and its six XML save and restore routes under one module, so the
    /// authentication check below covers all of them.
    /// </summary>
    public class CALMERIA_Adapter : NancyModule
    {
        /// <summary>
        /// Passed only to the Get invoker; the Save and Set routes below call the Post invoker,
        /// which takes no noun.
        /// </summary>
        private const String DefaultNoun = "CALMERIAAdapter";

        public CALMERIA_Adapter() : base()
        {
            // In Nancy this adds a before-hook to the module, so an unauthenticated request to any
            // route registered below is rejected before its handler runs.
            this.RequiresAuthentication();

            // Queries use POST rather than GET so the bound model, including any connection fields
            // from MainModel, can travel in the request body.
            Post("/CALMERIAAdapter", _ => {
                try {
                    // Binding happens inside the try, so a body that cannot be bound ends in the
                    // catch and is returned as exception JSON instead of escaping the route.
                    var Params = this.Bind<GetCALMERIAAdapter_Model>();
                    PowerShellCmdletOutput OutputFromPowerShell = Utilities.InvokePowerShellGetCmdletAndReturnJson(
                        Params,
                        "Get-CALMERIAAdapter",
                        DefaultNoun
                    );
                    // For some reason Nancy will encode/escape incorrectly, so we should use TEXT rather than JSON
                    return this.Response.AsText(OutputFromPowerShell.JsonOutput)
                        .WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex) {
                    // The cmdlet output is not available here, so only the exception itself is
                    // turned into JSON.
                    return Utilities.CreateExceptionJson(ex);
                }
            });

            // Order matters: the file path must be set before the cmdlet runs, because the cmdlet
            // writes to it, and the file can only be fetched from the remote system after the
            // cmdlet has written it.
            Post("/CALMERIAAdapter/SaveQLGCVLANConfigToXML", _ => {
                // Declared outside the try so the catch can include whatever cmdlet output was
                // already captured; it stays null if the failure comes before that point.
                string ResultMessage = null;
                try
                {
                    var Params = this.Bind<SaveQLGCVLANConfigToXML_Model>();
                    // A new name per request keeps concurrent saves from writing to the same file,
                    // and the same value is returned to the client so it can identify the file
                    // later.
                    String Identifier = FileHandler.GenerateFileName();
                    // The path is built even when no connection info is present, so the cmdlet
                    // always receives a file location.
                    Params.VLANConfigXMLFile = FileTransferUtilities.CreateRemoteFilePath(Params, Identifier);
                    // Only requests that carry connection info for a remote system need the
                    // transfer directory; for a local call this step and the later download are
                    // skipped.
                    if (Utilities.ContainsConnectionInfo(Params))
                    {
                        FileTransferUtilities.CreateFileTransferDirectoryOnRemoteSystem(Params);
                    }
                    // Runs the cmdlet with the whole model, including the path just assigned;
                    // failures reported by the cmdlet come back through ErrorOccurred and do not
                    // throw.
                    PowerShellCmdletOutput OutputFromPowerShell = Utilities.InvokePowerShellPostCmdletAndReturnJson(
                        Params,
                        "Save-QLGCVLANConfigToXML"
                    );

                    // Only successful output is rewritten, so error JSON from the invoker reaches
                    // the client unchanged and without an Identifier.
                    if (!OutputFromPowerShell.ErrorOccurred)
                    {
                        // JObject.Parse throws if the output is not a single JSON object (for
                        // example, an array); that exception lands in the catch while
                        // ResultMessage is still null.
                        JObject Result = JObject.Parse(OutputFromPowerShell.JsonOutput);
                        // For example, output {"Status":"OK"} with identifier "abc" becomes
                        // {"Status":"OK","Identifier":"abc"}; if the cmdlet output already had an
                        // Identifier key, JObject.Add would throw and the catch would run.
                        Result.Add("Identifier", Identifier);
                        OutputFromPowerShell.JsonOutput = Result.ToString(Newtonsoft.Json.Formatting.None);
                    }
                    // Captured before the download so that, if the transfer throws, the catch
                    // still returns the cmdlet's result together with the error.
                    ResultMessage = OutputFromPowerShell.JsonOutput;

                    // Pulls the file the cmdlet wrote on the remote system back to this server
                    // under the same identifier, so a later Set request can push it out again.
                    if (Utilities.ContainsConnectionInfo(Params))
                    {
                        FileTransferUtilities.TransferFileFromRemoteSystem(
                            Params, Identifier
                        );
                    }

                    // The same JSON that was stored in ResultMessage is returned, including the
                    // added Identifier when the cmdlet succeeded.
                    return this.Response.AsText(OutputFromPowerShell.JsonOutput)
                        .WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex)
                {
                    // Passing ResultMessage lets a failure after the cmdlet ran, such as a failed
                    // file transfer, still report the cmdlet's output.
                    return Utilities.CreateExceptionJson(ex, ResultMessage);
                }
            });
            
            // Reverse of the save route: the file named by the client's Identifier is pushed to
            // the remote system first, then the path is set, and only then can the cmdlet read it.
            Post("/CALMERIAAdapter/SetQLGCVLANConfigFromXML", _ => {
                try
                {
                    var Params = this.Bind<SetQLGCVLANConfigFromXML_Model>();
                    // Identifier comes from the request body via MainModel; it is expected to be a
                    // value returned by an earlier save call.
                    var identifier = Params.Identifier;
                    // Without connection info the file is not transferred, and the cmdlet reads
                    // from the path built below on this system.
                    if (Utilities.ContainsConnectionInfo(Params))
                    {
                        FileTransferUtilities.CreateFileTransferDirectoryOnRemoteSystem(Params);
                        // The directory must exist before the upload, which is why it is created
                        // on the line above.
                        FileTransferUtilities.TransferFileToRemoteSystem(Params, identifier);
                    }
                    // Built from the same identifier used for the upload, so the cmdlet reads the
                    // file that was just transferred.
                    Params.VLANConfigXMLFile = FileTransferUtilities.CreateRemoteFilePath(Params, identifier);

                    // Unlike the save route, the output is returned unchanged and no Identifier is
                    // added.
                    PowerShellCmdletOutput OutputFromPowerShell = Utilities.InvokePowerShellPostCmdletAndReturnJson(
                        Params,
                        "Set-QLGCVLANConfigFromXML"
                    );
                    return this.Response.AsText(OutputFromPowerShell.JsonOutput)
                        .WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex)
                {
                    // No cmdlet output is kept in this route, so only the exception is reported.
                    return Utilities.CreateExceptionJson(ex);
                }
            });
            
            // Follows the same generate, run, tag and download order as the VLAN save route, but
            // for advanced parameters.
            Post("/CALMERIAAdapter/SaveCALMERIAAdapterAdvancedParametersToXML", _ => {
                string ResultMessage = null;
                try
                {
                    var Params = this.Bind<SaveCALMERIAAdapterAdvancedParametersToXML_Model>();
                    String Identifier = FileHandler.GenerateFileName();
                    // The generated identifier determines both the file path and the Identifier
                    // field added to the response.
                    Params.AdvancedParametersXMLFile = FileTransferUtilities.CreateRemoteFilePath(Params, Identifier);
                    if (Utilities.ContainsConnectionInfo(Params))
                    {
                        FileTransferUtilities.CreateFileTransferDirectoryOnRemoteSystem(Params);
                    }
                    // If the cmdlet reports an error, the output skips the parse step below and is
                    // returned as is.
                    PowerShellCmdletOutput OutputFromPowerShell = Utilities.InvokePowerShellPostCmdletAndReturnJson(
                        Params,
                        "Save-CALMERIAAdapterAdvancedParametersToXML"
                    );

                    if (!OutputFromPowerShell.ErrorOccurred)
                    {
                        JObject Result = JObject.Parse(OutputFromPowerShell.JsonOutput);
                        Result.Add("Identifier", Identifier);
                        OutputFromPowerShell.JsonOutput = Result.ToString(Newtonsoft.Json.Formatting.None);
                    }
                    // Stored before the download, so the catch can still return this output if the
                    // transfer fails.
                    ResultMessage = OutputFromPowerShell.JsonOutput;

                    if (Utilities.ContainsConnectionInfo(Params))
                    {
                        FileTransferUtilities.TransferFileFromRemoteSystem(
                            Params, Identifier
                        );
                    }

                    return this.Response.AsText(OutputFromPowerShell.JsonOutput)
                        .WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex, ResultMessage);
                }
            });
            
            // Same upload-then-run order as the VLAN restore route, applied to the
            // advanced-parameters file.
            Post("/CALMERIAAdapter/SetCALMERIAAdapterAdvancedParametersFromXML", _ => {
                try
                {
                    var Params = this.Bind<SetCALMERIAAdapterAdvancedParametersFromXML_Model>();
                    var identifier = Params.Identifier;
                    if (Utilities.ContainsConnectionInfo(Params))
                    {
                        FileTransferUtilities.CreateFileTransferDirectoryOnRemoteSystem(Params);
                        FileTransferUtilities.TransferFileToRemoteSystem(Params, identifier);
                    }
                    // The path must match the identifier used for the upload, or the cmdlet would
                    // look for a different file.
                    Params.AdvancedParametersXMLFile = FileTransferUtilities.CreateRemoteFilePath(Params, identifier);

                    PowerShellCmdletOutput OutputFromPowerShell = Utilities.InvokePowerShellPostCmdletAndReturnJson(
                        Params,
                        "Set-CALMERIAAdapterAdvancedParametersFromXML"
                    );
                    return this.Response.AsText(OutputFromPowerShell.JsonOutput)
                        .WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });
            
            // SR-IOV save route; the order of steps is the same as the other save routes, since
            // the download needs the file the cmdlet writes.
            Post("/CALMERIAAdapter/SaveQLGCSRIOVConfigToXML", _ => {
                string ResultMessage = null;
                try
                {
                    var Params = this.Bind<SaveQLGCSRIOVConfigToXML_Model>();
                    String Identifier = FileHandler.GenerateFileName();
                    // The path is assigned before the cmdlet call because the cmdlet writes the
                    // SR-IOV configuration to it.
                    Params.SRIOVConfigXMLFile = FileTransferUtilities.CreateRemoteFilePath(Params, Identifier);
                    if (Utilities.ContainsConnectionInfo(Params))
                    {
                        FileTransferUtilities.CreateFileTransferDirectoryOnRemoteSystem(Params);
                    }
                    PowerShellCmdletOutput OutputFromPowerShell = Utilities.InvokePowerShellPostCmdletAndReturnJson(
                        Params,
                        "Save-QLGCSRIOVConfigToXML"
                    );

                    if (!OutputFromPowerShell.ErrorOccurred)
                    {
                        JObject Result = JObject.Parse(OutputFromPowerShell.JsonOutput);
                        Result.Add("Identifier", Identifier);
                        OutputFromPowerShell.JsonOutput = Result.ToString(Newtonsoft.Json.Formatting.None);
                    }
                    // Holds the tagged output so that a download failure still returns it through
                    // the catch.
                    ResultMessage = OutputFromPowerShell.JsonOutput;

                    if (Utilities.ContainsConnectionInfo(Params))
                    {
                        FileTransferUtilities.TransferFileFromRemoteSystem(
                            Params, Identifier
                        );
                    }

                    return this.Response.AsText(OutputFromPowerShell.JsonOutput)
                        .WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex, ResultMessage);
                }
            });
            
            // SR-IOV restore route; the client's file is uploaded before the cmdlet runs so that
            // it is present when the cmdlet reads it.
            Post("/CALMERIAAdapter/SetQLGCSRIOVConfigFromXML", _ => {
                try
                {
                    var Params = this.Bind<SetQLGCSRIOVConfigFromXML_Model>();
                    var identifier = Params.Identifier;
                    if (Utilities.ContainsConnectionInfo(Params))
                    {
                        FileTransferUtilities.CreateFileTransferDirectoryOnRemoteSystem(Params);
                        FileTransferUtilities.TransferFileToRemoteSystem(Params, identifier);
                    }
                    // Rebuilt from the bound Identifier, replacing any path the client sent.
                    Params.SRIOVConfigXMLFile = FileTransferUtilities.CreateRemoteFilePath(Params, identifier);

                    PowerShellCmdletOutput OutputFromPowerShell = Utilities.InvokePowerShellPostCmdletAndReturnJson(
                        Params,
                        "Set-QLGCSRIOVConfigFromXML"
                    );
                    return this.Response.AsText(OutputFromPowerShell.JsonOutput)
                        .WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });
            
        }
    }

    /// <summary>
    /// Request model for the advanced-parameter query; Name and AdapterHandle are bound from the
    /// request and forwarded in the model.
    /// </summary>
    public class GetCALMERIAAdapterAdvancedParameter_Model : MainModel
    {
        public String AdapterHandle { get; set; }

        public String Name { get; set; }

        public GetCALMERIAAdapterAdvancedParameter_Model()
        {

        }

    }

    /// <summary>
    /// Module with a single query route; it has its own authentication requirement because Nancy
    /// applies it per module.
    /// </summary>
    public class CALMERIA_AdapterAdvancedParameter : NancyModule
    {
        /// <summary>
        /// Handed to the Get invoker together with the cmdlet name for the single query route.
        /// </summary>
        private const String DefaultNoun = "CALMERIAAdapterAdvancedParameter";

        public CALMERIA_AdapterAdvancedParameter() : base()
        {
            this.RequiresAuthentication();

            // The module has no Save or Set routes, so no files are involved; the result is the
            // cmdlet's JSON as text.
            Post("/CALMERIAAdapterAdvancedParameter", _ => {
                try {
                    var Params = this.Bind<GetCALMERIAAdapterAdvancedParameter_Model>();
                    PowerShellCmdletOutput OutputFromPowerShell = Utilities.InvokePowerShellGetCmdletAndReturnJson(
                        Params,
                        "Get-CALMERIAAdapterAdvancedParameter",
                        DefaultNoun
                    );
                    // For some reason Nancy will encode/escape incorrectly, so we should use TEXT rather than JSON
                    return this.Response.AsText(OutputFromPowerShell.JsonOutput)
                        .WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex) {
                    // Binding and invocation errors both end here and come back as exception JSON.
                    return Utilities.CreateExceptionJson(ex);
                }
            });

        }
    }

    /// <summary>
    /// Request model for the FCoE query; it carries only an optional handle on top of the MainModel
    /// fields.
    /// </summary>
    public class GetQLGCFCoE_Model : MainModel
    {
        public String FCoEHandle { get; set; }

        public GetQLGCFCoE_Model()
        {

        }

    }

    /// <summary>
    /// Model for creating a virtual port; UniqueId, WWPN and WWNN are bound from the request and
    /// forwarded unchanged to the cmdlet through the model.
    /// </summary>
    public class NewQLGCVNPort_Model : MainModel
    {
        public String UniqueId { get; set; }

        public String ResultMessage { get; set; }

        public String WWPN { get; set; }

        public String WWNN { get; set; }

        public NewQLGCVNPort_Model()
        {

        }
    }

    /// <summary>
    /// Model for removing a virtual port; it differs from the create model in carrying FCoEHandle
    /// instead of UniqueId.
    /// </summary>
    public class RemoveQLGCVNPort_Model : MainModel
    {
        public String FCoEHandle { get; set; }

        public String ResultMessage { get; set; }

        public String WWPN { get; set; }

        public String WWNN { get; set; }

        public RemoveQLGCVNPort_Model()
        {

        }
    }

    /// <summary>
    /// Puts the FCoE query and the virtual-port create and remove actions behind one authentication
    /// check.
    /// </summary>
    public class CALMERIA_FCoE : NancyModule
    {
        /// <summary>
        /// Used only by the query route; the two port actions call the Post invoker without a noun.
        /// </summary>
        private const String DefaultNoun = "QLGCFCoE";

        public CALMERIA_FCoE() : base()
        {
            this.RequiresAuthentication();

            Post("/QLGCFCoE", _ => {
                try {
                    var Params = this.Bind<GetQLGCFCoE_Model>();
                    PowerShellCmdletOutput OutputFromPowerShell = Utilities.InvokePowerShellGetCmdletAndReturnJson(
                        Params,
                        "Get-QLGCFCoE",
                        DefaultNoun
                    );
                    // For some reason Nancy will encode/escape incorrectly, so we should use TEXT rather than JSON
                    return this.Response.AsText(OutputFromPowerShell.JsonOutput)
                        .WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex) {
                    return Utilities.CreateExceptionJson(ex);
                }
            });

            // No file handling is needed here, so the route is just bind, invoke and return.
            Post("/QLGCFCoE/NewQLGCVNPort", _ => {
                try
                {
                    var Params = this.Bind<NewQLGCVNPort_Model>();
                    // A failure reported by the cmdlet comes back in the output JSON rather than
                    // as an exception, so it is returned as a normal response.
                    PowerShellCmdletOutput OutputFromPowerShell = Utilities.InvokePowerShellPostCmdletAndReturnJson(
                        Params,
                        "New-QLGCVNPort"
                    );
                    return this.Response.AsText(OutputFromPowerShell.JsonOutput)
                        .WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });

            // Mirrors the create route, running the remove cmdlet with the bound model.
            Post("/QLGCFCoE/RemoveQLGCVNPort", _ => {
                try
                {
                    var Params = this.Bind<RemoveQLGCVNPort_Model>();
                    PowerShellCmdletOutput OutputFromPowerShell = Utilities.InvokePowerShellPostCmdletAndReturnJson(
                        Params,
                        "Remove-QLGCVNPort"
                    );
                    return this.Response.AsText(OutputFromPowerShell.JsonOutput)
                        .WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });
        }
    }

    /// <summary>
    /// Request model for the boot configuration query; only the handle is added to the MainModel
    /// fields.
    /// </summary>
    public class GetQLGCFCoEBootConfigInfo_Model : MainModel
    {
        public String FCoEHandle { get; set; }

        public GetQLGCFCoEBootConfigInfo_Model()
        {

        }

    }

    /// <summary>
    /// Save model for the boot configuration; the route overwrites FCoEBootConfigXMLFile with a
    /// path built from a new identifier.
    /// </summary>
    public class SaveQLGCFCoEBootConfigToXML_Model : MainModel
    {
        public String FCoEHandle { get; set; }

        public String ResultMessage { get; set; }

        public String FCoEBootConfigXMLFile { get; set; }

        public SaveQLGCFCoEBootConfigToXML_Model()
        {

        }
    }

    /// <summary>
    /// Restore model for the boot configuration; FCoEBootConfigXMLFile is derived from the bound
    /// Identifier.
    /// </summary>
    public class SetQLGCFCoEBootConfigFromXML_Model : MainModel
    {
        public String FCoEHandle { get; set; }

        public String ResultMessage { get; set; }

        public String FCoEBootConfigXMLFile { get; set; }

        public SetQLGCFCoEBootConfigFromXML_Model()
        {

        }
    }

    /// <summary>
    /// Boot configuration module, with one query and a save and restore pair that follow the same
    /// file-transfer order as the adapter module.
    /// </summary>
    public class CALMERIA_FCoEBootConfigInfo : NancyModule
    {
        private const String DefaultNoun = "QLGCFCoEBootConfigInfo";

        public CALMERIA_FCoEBootConfigInfo() : base()
        {
            this.RequiresAuthentication();

            Post("/QLGCFCoEBootConfigInfo", _ => {
                try {
                    var Params = this.Bind<GetQLGCFCoEBootConfigInfo_Model>();
                    PowerShellCmdletOutput OutputFromPowerShell = Utilities.InvokePowerShellGetCmdletAndReturnJson(
                        Params,
                        "Get-QLGCFCoEBootConfigInfo",
                        DefaultNoun
                    );
                    // For some reason Nancy will encode/escape incorrectly, so we should use TEXT rather than JSON
                    return this.Response.AsText(OutputFromPowerShell.JsonOutput)
                        .WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex) {
                    return Utilities.CreateExceptionJson(ex);
                }
            });

            // The path is set, the remote directory is created when needed, the cmdlet runs, the
            // identifier is added, and then the file is downloaded, in that order.
            Post("/QLGCFCoEBootConfigInfo/SaveQLGCFCoEBootConfigToXML", _ => {
                string ResultMessage = null;
                try
                {
                    var Params = this.Bind<SaveQLGCFCoEBootConfigToXML_Model>();
                    String Identifier = FileHandler.GenerateFileName();
                    Params.FCoEBootConfigXMLFile = FileTransferUtilities.CreateRemoteFilePath(Params, Identifier);
                    if (Utilities.ContainsConnectionInfo(Params))
                    {
                        FileTransferUtilities.CreateFileTransferDirectoryOnRemoteSystem(Params);
                    }
                    PowerShellCmdletOutput OutputFromPowerShell = Utilities.InvokePowerShellPostCmdletAndReturnJson(
                        Params,
                        "Save-QLGCFCoEBootConfigToXML"
                    );

                    if (!OutputFromPowerShell.ErrorOccurred)
                    {
                        JObject Result = JObject.Parse(OutputFromPowerShell.JsonOutput);
                        Result.Add("Identifier", Identifier);
                        OutputFromPowerShell.JsonOutput = Result.ToString(Newtonsoft.Json.Formatting.None);
                    }
                    // Kept before the download so that a transfer failure still returns the tagged
                    // cmdlet output.
                    ResultMessage = OutputFromPowerShell.JsonOutput;

                    if (Utilities.ContainsConnectionInfo(Params))
                    {
                        FileTransferUtilities.TransferFileFromRemoteSystem(
                            Params, Identifier
                        );
                    }

                    return this.Response.AsText(OutputFromPowerShell.JsonOutput)
                        .WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex, ResultMessage);
                }
            });
            
            // The file is uploaded before the cmdlet reads it; with no connection info the cmdlet
            // uses the local path built from the identifier.
            Post("/QLGCFCoEBootConfigInfo/SetQLGCFCoEBootConfigFromXML", _ => {
                try
                {
                    var Params = this.Bind<SetQLGCFCoEBootConfigFromXML_Model>();
                    var identifier = Params.Identifier;
                    if (Utilities.ContainsConnectionInfo(Params))
                    {
                        FileTransferUtilities.CreateFileTransferDirectoryOnRemoteSystem(Params);
                        FileTransferUtilities.TransferFileToRemoteSystem(Params, identifier);
                    }
                    Params.FCoEBootConfigXMLFile = FileTransferUtilities.CreateRemoteFilePath(Params, identifier);

                    PowerShellCmdletOutput OutputFromPowerShell = Utilities.InvokePowerShellPostCmdletAndReturnJson(
                        Params,
                        "Set-QLGCFCoEBootConfigFromXML"
                    );
                    return this.Response.AsText(OutputFromPowerShell.JsonOutput)
                        .WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });
            
        }
    }

    /// <summary>
    /// Request model for the general configuration query; it carries both UniqueId and
    /// FunctionHandle.
    /// </summary>
    public class GetQLGCFCoEGeneralConfig_Model : MainModel
    {
        public String UniqueId { get; set; }

        public String FunctionHandle { get; set; }

        public GetQLGCFCoEGeneralConfig_Model()
        {

        }

    }

    /// <summary>
    /// Save model for the general configuration; the route overwrites FCoEGeneralConfigXMLFile from
    /// a generated identifier.
    /// </summary>
    public class SaveQLGCFCoEGeneralConfigToXML_Model : MainModel
    {
        public String UniqueId { get; set; }

        public String FunctionHandle { get; set; }

        public String ResultMessage { get; set; }

        public String FCoEGeneralConfigXMLFile { get; set; }

        public SaveQLGCFCoEGeneralConfigToXML_Model()
        {

        }
    }

    /// <summary>
    /// Restore model for the general configuration; FCoEGeneralConfigXMLFile is rebuilt from the
    /// client's Identifier.
    /// </summary>
    public class SetQLGCFCoEGeneralConfigFromXML_Model : MainModel
    {
        public String UniqueId { get; set; }

        public String FunctionHandle { get; set; }

        public String ResultMessage { get; set; }

        public String FCoEGeneralConfigXMLFile { get; set; }

        public SetQLGCFCoEGeneralConfigFromXML_Model()
        {

        }
    }

    /// <summary>
    /// General configuration module, with the same query plus save and restore layout as the boot
    /// configuration module.
    /// </summary>
    public class CALMERIA_FCoEGeneralConfig : NancyModule
    {
        private const String DefaultNoun = "QLGCFCoEGeneralConfig";

        public CALMERIA_FCoEGeneralConfig() : base()
        {
            this.RequiresAuthentication();

            // Query route; the noun above is passed to the Get invoker together with the cmdlet
            // name.
            Post("/QLGCFCoEGeneralConfig", _ => {
                try {
                    var Params = this.Bind<GetQLGCFCoEGeneralConfig_Model>();
                    PowerShellCmdletOutput OutputFromPowerShell = Utilities.InvokePowerShellGetCmdletAndReturnJson(
                        Params,
                        "Get-QLGCFCoEGeneralConfig",
                        DefaultNoun
                    );
                    // For some reason Nancy will encode/escape incorrectly, so we should use TEXT rather than JSON
                    return this.Response.AsText(OutputFromPowerShell.JsonOutput)
                        .WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex) {
                    return Utilities.CreateExceptionJson(ex);
                }
            });

            // On success the response gains an Identifier field that a later restore request must
            // send back to find this file.
            Post("/QLGCFCoEGeneralConfig/SaveQLGCFCoEGeneralConfigToXML", _ => {
                string ResultMessage = null;
                try
                {
                    var Params = this.Bind<SaveQLGCFCoEGeneralConfigToXML_Model>();
                    String Identifier = FileHandler.GenerateFileName();
                    Params.FCoEGeneralConfigXMLFile = FileTransferUtilities.CreateRemoteFilePath(Params, Identifier);
                    if (Utilities.ContainsConnectionInfo(Params))
                    {
                        FileTransferUtilities.CreateFileTransferDirectoryOnRemoteSystem(Params);
                    }
                    PowerShellCmdletOutput OutputFromPowerShell = Utilities.InvokePowerShellPostCmdletAndReturnJson(
                        Params,
                        "Save-QLGCFCoEGeneralConfigToXML"
                    );

                    if (!OutputFromPowerShell.ErrorOccurred)
                    {
                        JObject Result = JObject.Parse(OutputFromPowerShell.JsonOutput);
                        Result.Add("Identifier", Identifier);
                        OutputFromPowerShell.JsonOutput = Result.ToString(Newtonsoft.Json.Formatting.None);
                    }
                    ResultMessage = OutputFromPowerShell.JsonOutput;

                    if (Utilities.ContainsConnectionInfo(Params))
                    {
                        FileTransferUtilities.TransferFileFromRemoteSystem(
                            Params, Identifier
                        );
                    }

                    return this.Response.AsText(OutputFromPowerShell.JsonOutput)
                        .WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex, ResultMessage);
                }
            });
            
            // Reads the file named by the client's Identifier, uploading it first when the request
            // targets a remote system.
            Post("/QLGCFCoEGeneralConfig/SetQLGCFCoEGeneralConfigFromXML", _ => {
                try
                {
                    var Params = this.Bind<SetQLGCFCoEGeneralConfigFromXML_Model>();
                    var identifier = Params.Identifier;
                    if (Utilities.ContainsConnectionInfo(Params))
                    {
                        FileTransferUtilities.CreateFileTransferDirectoryOnRemoteSystem(Params);
                        FileTransferUtilities.TransferFileToRemoteSystem(Params, identifier);
                    }
                    Params.FCoEGeneralConfigXMLFile = FileTransferUtilities.CreateRemoteFilePath(Params, identifier);

                    PowerShellCmdletOutput OutputFromPowerShell = Utilities.InvokePowerShellPostCmdletAndReturnJson(
                        Params,
                        "Set-QLGCFCoEGeneralConfigFromXML"
                    );
                    return this.Response.AsText(OutputFromPowerShell.JsonOutput)
                        .WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });
            
        }
    }

    /// <summary>
    /// Request model for the LUN query; only UniqueId is added to the MainModel fields.
    /// </summary>
    public class GetQLGCFCoELun_Model : MainModel
    {
        public String UniqueId { get; set; }

        public GetQLGCFCoELun_Model()
        {

        }

    }

    /// <summary>
    /// Module with a single query route and no file handling.
    /// </summary>
    public class CALMERIA_FCoELun : NancyModule
    {
        private const String DefaultNoun = "QLGCFCoELun";

        public CALMERIA_FCoELun() : base()
        {
            this.RequiresAuthentication();

            // As with the other query routes, output is returned as text with a JSON content type,
            // and any exception becomes exception JSON.
            Post("/QLGCFCoELun", _ => {
                try {
                    var Params = this.Bind<GetQLGCFCoELun_Model>();
                    PowerShellCmdletOutput OutputFromPowerShell = Utilities.InvokePowerShellGetCmdletAndReturnJson(
                        Params,
                        "Get-QLGCFCoELun",
                        DefaultNoun
                    );
                    // For some reason Nancy will encode/escape incorrectly, so we should use TEXT rather than JSON
                    return this.Response.AsText(OutputFromPowerShell.JsonOutput)
                        .WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex) {
                    return Utilities.CreateExceptionJson(ex);
                }
            });

        }
    }

    /// <summary>
    /// Request model carrying both an FCoE handle and a function handle, bound from the request on
    /// top of the MainModel fields.
    /// </summary>
    public class GetQLGCFCoEStats_Model : MainModel
    {
        public String FCoEHandle { get; set; }

        public String FunctionHandle { get; set; }

        public GetQLGCFCoEStats_Model()
        {

        }

    }
}
