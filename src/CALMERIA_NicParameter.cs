/*
 * Serves NIC parameters over authenticated POST routes: a get route, plus save and set routes that
 * move an XML file. Save generates a name, sets FunctionAdvancedParametersXMLFile to a path built
 * from it, runs the cmdlet, and then fetches the file when connection info is present, returning
 * the name as Identifier. Set sends the file named by the request's Identifier first, then points
 * the model at that path and runs the cmdlet. Exceptions go to CreateExceptionJson.
 */
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace PowerShellCmdletsRestServer
{
    public class CALMERIA_NicParameter : NancyModule
    {
        private const string DefaultNoun = "CALMERIANicParameter";

        public CALMERIA_NicParameter()
        {
            // A single call guards all three routes against requests that are not authenticated.
            this.RequiresAuthentication();

            #region get

            // The get route passes the noun constant to the get helper; the action routes use the
            // post helper without one.
            Post("/CALMERIANicParameter", _ =>
            {
                try
                {
                    GetCALMERIANicParameter_Model model = this.Bind<GetCALMERIANicParameter_Model>();
                    PowerShellCmdletOutput output = Utilities.InvokePowerShellGetCmdletAndReturnJson(model, "Get-CALMERIANicParameter", DefaultNoun);

                    return Response.AsText(output.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex)
                {
                    return Utilities.CreateExceptionJson(ex);
                }
            });
            #endregion get


			
            #region actions


            #region Save-CALMERIANicParametersToXML
                Post("/CALMERIANicParameter" + "/SaveCALMERIANicParametersToXML", _ =>
                {
                    // Lives outside the try so the catch can include output already captured; it
                    // remains null if binding, path building or the cmdlet call fails first.
                    string jsonOutput = null;

                    try
                    {
                        SaveCALMERIANicParametersToXML_Model model = this.Bind<SaveCALMERIANicParametersToXML_Model>();
                        // The one name serves as the file path, the transfer key and the
                        // Identifier returned to the client.
                        string identifier = FileHandler.GenerateFileName();
                        // Replaces any client-sent path before the cmdlet runs.
                        model.FunctionAdvancedParametersXMLFile = FileTransferUtilities.CreateRemoteFilePath(model, identifier);

                        // The remote directory has to be created before the cmdlet is invoked with
                        // a path inside it.
                        if (Utilities.ContainsConnectionInfo(model))
                        {
                            FileTransferUtilities.CreateFileTransferDirectoryOnRemoteSystem(model);
                        }

                        PowerShellCmdletOutput output = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Save-CALMERIANicParametersToXML");

                        // A failed result is returned as produced, without an Identifier. A
                        // successful object such as {"ResultMessage":"OK"} becomes
                        // {"ResultMessage":"OK","Identifier":"abc"}. Non-object output, or an
                        // Identifier property already present, throws here and reaches the catch
                        // with jsonOutput still null.
                        if (!output.ErrorOccurred)
                        {
                            JObject response = JObject.Parse(output.JsonOutput);
                            response.Add("Identifier", identifier);
                            output.JsonOutput = response.ToString(Formatting.None);
                        }

                        // Stored before the transfer, so a transfer failure still passes the
                        // enriched output to CreateExceptionJson.
                        jsonOutput = output.JsonOutput;

                        if (Utilities.ContainsConnectionInfo(model))
                        {
                            // Follows the cmdlet, because the file is fetched only after the
                            // cmdlet has run.
                            FileTransferUtilities.TransferFileFromRemoteSystem(model, identifier);
                        }

                        return Response.AsText(output.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                    }
                    catch (Exception ex)
                    {
                        return Utilities.CreateExceptionJson(ex, jsonOutput);
                    }
                });
            #endregion Save-CALMERIANicParametersToXML

            #region Set-CALMERIANicParametersFromXML
                Post("/CALMERIANicParameter" + "/SetCALMERIANicParametersFromXML", _ =>
                {
                    try
                    {
                        SetCALMERIANicParametersFromXML_Model model = this.Bind<SetCALMERIANicParametersFromXML_Model>();
                        // Taken from the request; it selects the file to send and the path handed
                        // to the cmdlet.
                        string identifier = model.Identifier;

                        if (Utilities.ContainsConnectionInfo(model))
                        {
                            // The directory is made first so the file has somewhere to land, and
                            // both steps come before the cmdlet call.
                            FileTransferUtilities.CreateFileTransferDirectoryOnRemoteSystem(model);
                            FileTransferUtilities.TransferFileToRemoteSystem(model, identifier);
                        }

                        // Assigned after any upload and overwriting any client value, so the
                        // cmdlet sees the identifier-derived path.
                        model.FunctionAdvancedParametersXMLFile = FileTransferUtilities.CreateRemoteFilePath(model, identifier);

                        PowerShellCmdletOutput output = Utilities.InvokePowerShellPostCmdletAndReturnJson(model, "Set-CALMERIANicParametersFromXML");

                        return Response.AsText(output.JsonOutput).WithHeader("Content-Type", "application/json; charset=utf-8");
                    }
                    catch (Exception ex)
                    {
                        return Utilities.CreateExceptionJson(ex);
                    }
                });

            #endregion Set-CALMERIANicParametersFromXML

            #endregion actions

        }
    }
}
