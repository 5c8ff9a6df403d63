/*
 * Serves Get-CALMERIANdisAdvancedParameter and three related cmdlets over authenticated POST
 * routes, each of which binds the body into its own model and runs the cmdlet through Utilities.
 * The save route generates a file name, points the model at a path built from it, runs the cmdlet,
 * and then fetches the file with TransferFileFromRemoteSystem, returning the name as Identifier.
 * The set route goes the other way: it sends the file named by the client's Identifier with
 * TransferFileToRemoteSystem first, and then runs the cmdlet on that path. All four routes hand
 * exceptions to CreateExceptionJson.
 */
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace PowerShellCmdletsRestServer
{
    public class CALMERIA_NdisAdvancedParameter : NancyModule
    {
        private const string DefaultNoun = "CALMERIANdisAdvancedParameter";

        public CALMERIA_NdisAdvancedParameter()
        {
            // Registered once for the module, so all four routes below reject requests that are
            // not authenticated before their handlers run.
            this.RequiresAuthentication();

            #region get

            // The get route is also a POST that takes its filter values from the body; unlike the
            // action routes, it passes the noun constant to the get helper.
            Post("/CALMERIANdisAdvancedParameter", _ =>
            {
                try
                {
                    GetCALMERIANdisAdvancedParameter_Model model = this.Bind<GetCALMERIANdisAdvancedParameter_Model>();
                    PowerShellCmdletOutput output = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-CALMERIANdisAdvancedParameter", DefaultNoun);

                    return Response.AsText(output.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });
            #endregion get

            #region actions


            #region Get-CALMERIAEnumParamValuesDesc
                // Resolves to /CALMERIANdisAdvancedParameter/GetCALMERIAEnumParamValuesDesc and
                // uses the post helper with no noun; the cmdlet JSON is returned unchanged.
                Post("/CALMERIANdisAdvancedParameter" + "/GetCALMERIAEnumParamValuesDesc", _ =>
                {
                    try
                    {
                        GetCALMERIAEnumParamValuesDesc_Model model = this.Bind<GetCALMERIAEnumParamValuesDesc_Model>();

			            PowerShellCmdletOutput output = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Get-CALMERIAEnumParamValuesDesc");

                        return Response.AsText(output.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                    }
                    catch (Exception ex)
                    {
                        return Utilities.CreateExceptionJson(ex);
                    }
                });
            #endregion Get-CALMERIAEnumParamValuesDesc

            #region Save-CALMERIANdisAdvancedParametersToXML
                Post("/CALMERIANdisAdvancedParameter" + "/SaveCALMERIANdisAdvancedParametersToXML", _ =>
                {
                    // Declared outside the try so the catch can pass on any cmdlet output already
                    // captured; it stays null if the failure comes before the cmdlet output is
                    // stored.
                    string jsonOutput = null;

                    try
                    {
                        SaveCALMERIANdisAdvancedParametersToXML_Model model = this.Bind<SaveCALMERIANdisAdvancedParametersToXML_Model>();
                        // The generated name is used three times: to build the path, to fetch the
                        // file afterwards and as the Identifier returned to the client.
                        string identifier = FileHandler.GenerateFileName();
                        // Overwrites any path the client sent, so the cmdlet is given the path
                        // derived from the generated identifier.
                        model.NdisAdvancedParametersXMLFile = FileTransferUtilities.CreateRemoteFilePath(model, identifier);

                        // With connection info, the remote transfer directory is created before
                        // the cmdlet is invoked with that path.
                        if (Utilities.ContainsConnectionInfo(model))
                        {
                            FileTransferUtilities.CreateFileTransferDirectoryOnRemoteSystem(model);
                        }

                        PowerShellCmdletOutput output = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Save-CALMERIANdisAdvancedParametersToXML");

                        // Only successful output gets the Identifier, and error output passes
                        // through as is. For example, {"ResultMessage":"OK"} becomes
                        // {"ResultMessage":"OK","Identifier":"abc"} on one line, because
                        // Formatting.None drops indentation. JObject.Parse throws if the output is
                        // not a JSON object, and Add throws if an Identifier property already
                        // exists; either way control lands in the catch with jsonOutput still
                        // null.
                        if (!output.ErrorOccurred)
                        {
                            JObject response = JObject.Parse(output.JsonOutput);
                            response.Add("Identifier", identifier);
                            output.JsonOutput = response.ToString(Formatting.None);
                        }

                        // Captured before the transfer, so if TransferFileFromRemoteSystem throws,
                        // the catch still has the cmdlet output, including the added Identifier.
                        jsonOutput = output.JsonOutput;

                        if (Utilities.ContainsConnectionInfo(model))
                        {
                            // Runs after the cmdlet, because the file only exists once the cmdlet
                            // has written it.
                            FileTransferUtilities.TransferFileFromRemoteSystem(model, identifier);
                        }

                        return Response.AsText(output.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                    }
                    catch (Exception ex)
                    {
                        // Receives the captured output, or null when the failure came before it
                        // was stored.
                        return Utilities.CreateExceptionJson(ex, jsonOutput);
                    }
                });
            #endregion Save-CALMERIANdisAdvancedParametersToXML

            #region Set-CALMERIANdisAdvancedParametersFromXML
                Post("/CALMERIANdisAdvancedParameter" + "/SetCALMERIANdisAdvancedParametersFromXML", _ =>
                {
                    try
                    {
                        SetCALMERIANdisAdvancedParametersFromXML_Model model = this.Bind<SetCALMERIANdisAdvancedParametersFromXML_Model>();
                        // Comes from the request and names both the file to send and the path
                        // given to the cmdlet.
                        string identifier = model.Identifier;

                        // The directory is created before the file is sent into it, and both steps
                        // finish before the cmdlet is invoked.
                        if (Utilities.ContainsConnectionInfo(model))
                        {
                            FileTransferUtilities.CreateFileTransferDirectoryOnRemoteSystem(model);
                            FileTransferUtilities.TransferFileToRemoteSystem(model, identifier);
                        }

                        // Set after any upload and overwriting a path the client sent, so the
                        // cmdlet gets the path derived from the identifier.
                        model.NdisAdvancedParametersXMLFile = FileTransferUtilities.CreateRemoteFilePath(model, identifier);

                        PowerShellCmdletOutput output = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Set-CALMERIANdisAdvancedParametersFromXML");

                        return Response.AsText(output.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                    }
                    catch (Exception ex)
                    {
                        return Utilities.CreateExceptionJson(ex);
                    }
                });

            #endregion Set-CALMERIANdisAdvancedParametersFromXML

            #endregion actions

        }
    }
}
