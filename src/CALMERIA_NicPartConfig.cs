/*
 * Serves NIC partition configuration over authenticated POST routes: a get route, plus save and
 * set routes built around an XML file. Save generates a name, sets NPARConfigXMLFile to a path
 * built from it, runs the cmdlet, and then fetches the file when connection info is present,
 * returning the name as Identifier. Set sends the file named by the request's Identifier first,
 * then points the model at that path and runs the cmdlet. Exceptions go to CreateExceptionJson.
 */
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace PowerShellCmdletsRestServer
{
    public class CALMERIA_NicPartConfig : NancyModule
    {
        private const string DefaultNoun = "CALMERIANicPartConfig";

        public CALMERIA_NicPartConfig()
        {
            // Guards the get, save and set routes alike.
            this.RequiresAuthentication();

            #region get

            // Only this route passes the noun constant; the two action routes use the post helper
            // without one.
            Post("/CALMERIANicPartConfig", _ =>
            {
                try
                {
                    GetCALMERIANicPartConfig_Model model = this.Bind<GetCALMERIANicPartConfig_Model>();
                    PowerShellCmdletOutput output = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-CALMERIANicPartConfig", DefaultNoun);

                    return Response.AsText(output.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });
            #endregion get


			
            #region actions


            #region Save-CALMERIANicPartConfigToXML
                Post("/CALMERIANicPartConfig" + "/SaveCALMERIANicPartConfigToXML", _ =>
                {
                    // Kept outside the try so the catch can forward output that is already
                    // captured; it is null if the failure happens earlier.
                    string jsonOutput = null;

                    try
                    {
                        SaveCALMERIANicPartConfigToXML_Model model = this.Bind<SaveCALMERIANicPartConfigToXML_Model>();
                        // The same name builds the path, keys the later transfer and is returned
                        // to the client as Identifier.
                        string identifier = FileHandler.GenerateFileName();
                        // Overwrites any path the client supplied.
                        model.NPARConfigXMLFile = FileTransferUtilities.CreateRemoteFilePath(model, identifier);

                        // The directory is created before the cmdlet is given a path inside it.
                        if (Utilities.ContainsConnectionInfo(model))
                        {
                            FileTransferUtilities.CreateFileTransferDirectoryOnRemoteSystem(model);
                        }

                        PowerShellCmdletOutput output = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Save-CALMERIANicPartConfigToXML");

                        // Error output passes through without an Identifier. Success turns
                        // {"ResultMessage":"OK"} into {"ResultMessage":"OK","Identifier":"abc"}
                        // with no indentation. Parsing non-object output, or adding a duplicate
                        // Identifier, throws into the catch while jsonOutput is still null.
                        if (!output.ErrorOccurred)
                        {
                            JObject response = JObject.Parse(output.JsonOutput);
                            response.Add("Identifier", identifier);
                            output.JsonOutput = response.ToString(Formatting.None);
                        }

                        // Captured before the transfer, so a transfer exception still carries the
                        // enriched output into CreateExceptionJson.
                        jsonOutput = output.JsonOutput;

                        if (Utilities.ContainsConnectionInfo(model))
                        {
                            // Comes after the cmdlet, which has to produce the file before it can
                            // be fetched.
                            FileTransferUtilities.TransferFileFromRemoteSystem(model, identifier);
                        }

                        return Response.AsText(output.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                    }
                    catch (Exception ex)
                    {
                        return Utilities.CreateExceptionJson(ex, jsonOutput);
                    }
                });
            #endregion Save-CALMERIANicPartConfigToXML

            #region Set-CALMERIANicPartConfigFromXML
                Post("/CALMERIANicPartConfig" + "/SetCALMERIANicPartConfigFromXML", _ =>
                {
                    try
                    {
                        SetCALMERIANicPartConfigFromXML_Model model = this.Bind<SetCALMERIANicPartConfigFromXML_Model>();
                        // Taken from the request; it chooses the file to upload and the path
                        // passed to the cmdlet.
                        string identifier = model.Identifier;

                        if (Utilities.ContainsConnectionInfo(model))
                        {
                            // The directory is made before the upload, and both steps precede the
                            // cmdlet.
                            FileTransferUtilities.CreateFileTransferDirectoryOnRemoteSystem(model);
                            FileTransferUtilities.TransferFileToRemoteSystem(model, identifier);
                        }

                        // Assigned after any upload, replacing any value the client sent.
                        model.NPARConfigXMLFile = FileTransferUtilities.CreateRemoteFilePath(model, identifier);

                        PowerShellCmdletOutput output = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Set-CALMERIANicPartConfigFromXML");

                        return Response.AsText(output.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                    }
                    catch (Exception ex)
                    {
                        return Utilities.CreateExceptionJson(ex);
                    }
                });

            #endregion Set-CALMERIANicPartConfigFromXML

            #endregion actions

        }
    }
}
