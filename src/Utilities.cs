/*
 * Turns PowerShell results into JSON strings for the REST server, and hosts two Nancy modules for
 * file download and upload. InvokePowerShellCmdletAndReturnJson picks a connection class by
 * MachineType and invokes its PowerShell. It then hands the results to CreateJson for GET calls or
 * to CreateReturnJson for POST calls. Failures become error JSON, taken from the error stream by
 * ExtractErrorOutput or from the exception by CreateExceptionJson. Get-Help runs in-process and is
 * shaped by CreateHelpJson. Both modules require an authenticated user.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Collections.Generic;
using System.Linq;

using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;
using Newtonsoft.Json.Linq;

namespace PowerShellCmdletsRestServer
{
    public static class Utilities
    {
        /// <summary>
        /// Help data may hold either one PSObject or a PSObject[]; both come back as an array, so a
        /// single item becomes a one-element array, and any other type throws InvalidCastException.
        /// </summary>
        public static PSObject[] ConvertObjectToPsObjectArray(object obj)
        {
            PSObject[] searchItems = null;
            if (obj.GetType().Name == "PSObject[]")
            {
                searchItems = (PSObject[]) obj;
            }
            else
            {
                searchItems = new PSObject[] { (PSObject) obj };
            }
            return searchItems;
        }

        public static string CreateHelpJson(Collection<PSObject> psObjects)
        {
            // A null or empty result yields {"Error":{"Message":...}} instead of the value array.
            if (psObjects == null || psObjects.Count == 0)
            {
                JObject rootObj = new JObject();
                JObject innerObj = new JObject();
                rootObj.Add("Error", innerObj);
                innerObj.Add("Message", "No help information found; confirm that path to CALMERIA modules is set in PSModulePath.");
                return rootObj.ToString(Newtonsoft.Json.Formatting.None);
            }

            // Desired JSON top-level structure
            var helpMembers = new OrderedDictionary(StringComparer.InvariantCultureIgnoreCase);
            helpMembers.Add("Name", "");
            helpMembers.Add("Synopsis", "");
            helpMembers.Add("Syntax", "");
            helpMembers.Add("Description", "");
            helpMembers.Add("Examples", "");     // each example has title, code, remarks
            helpMembers.Add("RelatedLinks", "");

            // Fill in most values, but convert from PSObject values into simple types
            foreach (var psObj in psObjects)
            {
                // Every result object is walked, and a later object overwrites values set by an
                // earlier one, so the output always holds one merged entry; members outside the
                // six keys are ignored.
                foreach (var member in psObj.Members)
                {
                    if (helpMembers.Contains(member.Name))
                    {
                        try
                        {
                            if (member.Name.ToLower() == "description")
                            {
                                // Description is an array; only the Text of its first element is
                                // kept, and later elements are dropped.
                                PSObject[] searchItems = (PSObject[]) member.Value;
                                object descriptionVal = searchItems[0].Members["Text"].Value;
                                helpMembers[member.Name] = descriptionVal;
                            }
                            else if (member.Name.ToLower() == "syntax")
                            {
                                object syntaxItemsObj = ((PSObject) member.Value).Members["syntaxItem"].Value;
                                var syntaxFullCollection = ConvertObjectToPsObjectArray(syntaxItemsObj);
                                string formattedSyntax = "";
                                for (int i = 0; i < syntaxFullCollection.Length; ++i)
                                {
                                    var syntax = syntaxFullCollection[i];
                                    // Syntax variants are separated by a blank line; name Get-Item
                                    // with Path (parameterValue string) and Force (none) gives
                                    // "Get-Item [-Path <string>] [-Force] [<CommonParameters>]".
                                    formattedSyntax += (i == 0) ? "" : "\n\n";
                                    formattedSyntax += syntax.Members["name"].Value.ToString();
                                    object paramsObj = syntax.Members["parameter"].Value;
                                    var paramsFullCollection = ConvertObjectToPsObjectArray(paramsObj);
                                    foreach (var param in paramsFullCollection)
                                    {
                                        string name = param.Members["name"].Value.ToString();
                                        // A parameter without a parameterValue member is printed
                                        // without a <value> placeholder.
                                        if (param.Members["parameterValue"] == null)
                                        {
                                            formattedSyntax += " [-" + name + "]";
                                        }
                                        else
                                        {
                                            string pvalue = param.Members["parameterValue"].Value.ToString();
                                            formattedSyntax += " [-" + name + " <" + pvalue + ">]";
                                        }
                                    }
                                    formattedSyntax += " [<CommonParameters>]";
                                }
                                helpMembers[member.Name] = formattedSyntax;
                            }
                            else if (member.Name.ToLower() == "examples")
                            {
                                object examplesObj = ((PSObject) member.Value).Members["example"].Value;
                                var exampleSearchItems = ConvertObjectToPsObjectArray(examplesObj);
                                List<string> exampleList = new List<string>();
                                foreach (var example in exampleSearchItems)
                                {
                                    string exampleStr = "";
                                    string eTitle = example.Members["title"].Value.ToString().Trim();
                                    string eCode = example.Members["code"].Value.ToString().Trim();
                                    exampleStr += eTitle;
                                    // Each example is built as its title, a blank line, its code,
                                    // then each remark's text after another blank line; the whole
                                    // string is trimmed at the end.
                                    exampleStr += "\n\n" + eCode;
                                    // add remarks
                                    PSObject[] remarkSearchItems = (PSObject[]) example.Members["remarks"].Value;
                                    foreach (var remark in remarkSearchItems)
                                    {
                                        object remarkTextVal = remark.Members["text"].Value;
                                        exampleStr += $"\n\n{remarkTextVal}";
                                    }
                                    exampleList.Add(exampleStr.Trim());
                                }
                                helpMembers[member.Name] = exampleList;
                            }
                            else if (member.Name.ToLower() == "relatedlinks")
                            {
                                PSMemberInfoCollection<PSMemberInfo> members = ((PSObject) member.Value).Members;
                                // navigationLink is optional; when it is absent, RelatedLinks
                                // keeps its empty-string default.
                                if (members["navigationLink"] != null)    // optional
                                {
                                    var linksMembers = ConvertObjectToPsObjectArray(members["navigationLink"].Value);
                                    // Each link becomes "linkText uri", one per line; the trim
                                    // means a link with empty text is just its uri.
                                    helpMembers[member.Name] = string.Join("\n", linksMembers.Select(link =>
                                        (link.Members["linkText"].Value.ToString() + " " + link.Members["uri"].Value.ToString()).Trim()));
                                }
                            }
                            else
                            {
                                helpMembers[member.Name] = member.Value.ToString();
                            }
                        }
                        catch (Exception)
                        {
                            // A failure while reading one member, such as a missing sub-member or
                            // an unexpected type, replaces only that value with "???", so the rest
                            // of the help still comes back.
                            helpMembers[member.Name] = "???";
                        }
                    }
                }
            }

        // Create and return top-level object
        JObject obj = new JObject();
            // Output shape is {"value":[{...}]}, with exactly one object holding the six keys.
            obj.Add("value", new JArray());
            JArray values = (JArray) obj["value"];
            JObject topLevelObj = new JObject();
            values.Add(topLevelObj);
            // Fill in metadata properties
            foreach (DictionaryEntry helpMember in helpMembers)
            {
                string key = (string) helpMember.Key;
                // Upper-cases the key's first letter, so "relatedLinks" is written as
                // "RelatedLinks".
                key = Char.ToUpper(key[0]) + key.Substring(1);
                object value = helpMember.Value;
                // Only the Examples branch stores a List<string>; it becomes a JSON array, while
                // every other entry is cast to string and trimmed.
                if (value.GetType().Name.Contains("List"))
                {
                    JArray jarray = new JArray();
                    foreach (string str in (List<string>) value)
                    {
                        jarray.Add(str);
                    }
                    topLevelObj.Add(new JProperty(key, jarray));
                }
                else
                {
                    topLevelObj.Add(new JProperty(key, ((string) value).Trim()));
                }
            }
            return obj.ToString(Newtonsoft.Json.Formatting.None);
        }

        public static string CreateJson(
                            string defaultNoun,
                            Collection<PSObject> psObjects)
        {
            // Produces {"value":[...]} with one JSON object per result, each property written as
            // text, an array of text, or null.
            JObject obj = new JObject();
            JArray values = new JArray();
            obj.Add(new JProperty("value", values));

            foreach (var psObj in psObjects)
            {
                JObject properties = new JObject();
                values.Add(properties);

                foreach (var member in psObj.Members)
                {
                    // Only true properties are emitted, and any property whose name contains "Cim"
                    // is dropped.
                    if (member.MemberType == PSMemberTypes.Property &&
                        !member.Name.Contains("Cim"))
                    {
                        // Enum translations are keyed by noun and property name: defaultNoun
                        // "Disk" with property "Status" looks up "Disk.Status", then maps the raw
                        // value's text to display text.
                        bool isEnum = PowerShellEnumDefinitions.EnumsDict.ContainsKey(defaultNoun + "." + member.Name);
                        // Arrays are recognised by the declared type name containing "[]", not by
                        // inspecting the runtime value.
                        bool isArray = member.TypeNameOfValue != null && member.TypeNameOfValue.Contains("[]");
                        if (member.Value == null)
                        {
                            properties.Add(new JProperty(member.Name, null));
                        }
                        else if (isArray)
                        {
                            JArray memberValues = new JArray();
                            properties.Add(member.Name, memberValues);

                            string[] memberArr = ((IEnumerable) member.Value).Cast<object>()
                                                                                        .Select(x => x.ToString()).ToArray();
                            foreach (var m in memberArr)
                            {
                                var v = m;
                                if (isEnum)
                                {
                                    var hasEnumVal = PowerShellEnumDefinitions.EnumsDict[defaultNoun + "." + member.Name].ContainsKey(m);
                                    if (hasEnumVal)
                                    {
                                        v = PowerShellEnumDefinitions.EnumsDict[defaultNoun + "." + member.Name][m];
                                    }
                                    else
                                    {
                                        // An unmapped enum element is logged as a warning and
                                        // emitted as "???" instead of its raw text; the scalar
                                        // branch below follows the same rule.
                                        EntryPoint.logger.write($"WARNING: Could not find value for " +
                                            "PowerShellEnumDefinitions.EnumsDict[\"" + defaultNoun +
                                            "." + member.Name + "\"].[\"" + m + "\"]",
                                            System.Diagnostics.EventLogEntryType.Warning);
                                        v = "???";
                                    }
                                }
                                memberValues.Add(v);
                            }
                        }
                        else if (isEnum)
                        {
                            var hasEnumVal = PowerShellEnumDefinitions.EnumsDict[defaultNoun + "." + member.Name].ContainsKey(member.Value.ToString());
                            string val = "???";
                            if (hasEnumVal)
                            {
                                val = PowerShellEnumDefinitions.EnumsDict[defaultNoun + "." + member.Name][member.Value.ToString()];
                            }
                            else
                            {
                                EntryPoint.logger.write($"WARNING: Could not find value for " +
                                    "PowerShellEnumDefinitions.EnumsDict[\"" + defaultNoun +
                                    "." + member.Name + "\"].[\"" + member.Value +
                                    "\"]", System.Diagnostics.EventLogEntryType.Warning);
                            }
                            properties.Add(new JProperty(member.Name, val));
                        }
                        else
                        {
                            // Any other value, numbers and booleans included, is written as its
                            // ToString text.
                            properties.Add(new JProperty(
                                member.Name, member.Value.ToString()));
                        }
                    }
                }
            }
            return obj.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Builds one flat object from a POST result, keeping only members named in
        /// returnJsonAllowedMembers.
        /// </summary>
        public static string CreateReturnJson(PSObject psObject)
        {
            JObject obj = new JObject();

            foreach (var returnVal in psObject.Members)
            {
                if (returnJsonAllowedMembers.Contains(returnVal.Name))
                {
                    bool isArray = returnVal.TypeNameOfValue != null && returnVal.TypeNameOfValue.Contains("[]");
                    if (isArray)
                    {
                        JArray array = new JArray();
                        obj.Add(returnVal.Name, array);
                        string[] valArr = null;
                        // An array value may arrive wrapped in a PSObject, so its BaseObject is
                        // enumerated instead; in both cases each element is written as text.
                        if (returnVal.Value.GetType().Name == nameof(PSObject))
                        {
                            valArr = ((IEnumerable) ((PSObject) returnVal.Value).BaseObject).Cast<object>().Select(x => x.ToString()).ToArray();
                        }
                        else
                        {
                            valArr = ((IEnumerable) returnVal.Value).Cast<object>()
                                                                    .Select(x => x.ToString()).ToArray();
                        }
                        foreach (var val in valArr)
                        {
                            array.Add(val);
                        }
                    }
                    else
                    {
                        // A null scalar becomes JSON null through the null-conditional.
                        string valStr = returnVal.Value?.ToString();
                        obj.Add(returnVal.Name, valStr);
                    }
                }
            }
            // When no allowed member was present, the object's own ToString text is returned as
            // {"ResultMessage":"..."}.
            if (obj.Count == 0)
            {
                // Couldn't find any return value object; return ToString
                obj.Add("ResultMessage", psObject.ToString());
            }
            return obj.ToString(Newtonsoft.Json.Formatting.None);
        }

        public static string CreateExceptionJson(Exception e)
        {
            return CreateExceptionJson(e, null);
        }

        /// <summary>
        /// Builds {"Error":{"Type":...,"Message":...}}, adding IntermediateMessage only when it is
        /// non-null; Type is the exception class name without its namespace.
        /// </summary>
        public static string CreateExceptionJson(Exception e, string intermediateMessage)
        {
            JObject obj = new JObject();
            JObject innerObj = new JObject();
            obj.Add("Error", innerObj);
            innerObj.Add("Type", e.GetType().Name);
            innerObj.Add("Message", GetExceptionMessage(e));
            if (intermediateMessage != null)
            {
                innerObj.Add("IntermediateMessage", intermediateMessage);
            }
            return obj.ToString(Newtonsoft.Json.Formatting.None);
        }

        public static string GetExceptionMessage(Exception e)
        {
            // Flattens the message to one line: carriage returns are removed and line feeds become
            // spaces, so "a\r\nb" becomes "a b".
            return e.Message.Replace("\r", "").Replace("\n", " ");
        }

        /// <summary>
        /// True when ConnInfo exists and at least one of its five fields is set; a null model or a
        /// null ConnInfo gives false.
        /// </summary>
        public static bool ContainsConnectionInfo(MainModel mainModel)
        {
            if (mainModel?.ConnInfo == null)
            {
                return false;
            }
            var connInfo = mainModel.ConnInfo;
            return (connInfo.MachineName != null || connInfo.UserName != null ||
                    connInfo.Password != null || connInfo.Base64 != null ||
                    connInfo.MachineType != null);
        }


        public static string InvokePowerShellGetHelpCmdletAndReturnJson(string cmdlet)
        {
            string cmdOutput = "";
            try
            {
                string script = PowerShellScriptUtilities.CreateSciptWithPSModulePath();
                // The cmdlet name is escaped and single-quoted, so it reaches Get-Help as a
                // literal; the module-path prefix lets help for modules in CMDLETS_PATH be found.
                script += $"\nGet-Help -Name '{PowerShellScriptUtilities.EscapeSingleQuotedContent(cmdlet)}';";
                // The in-process PowerShell is disposed when the try block ends; any exception,
                // including one from CreateHelpJson, becomes error JSON.
                using var powerShell = PowerShell.Create();
                powerShell.AddScript(script);
                Collection<PSObject> results = powerShell.Invoke();
                cmdOutput = CreateHelpJson(results);
            }
            catch (Exception e)
            {
                cmdOutput = CreateExceptionJson(e);
            }

            return cmdOutput;
        }

        public static PowerShellCmdletOutput InvokePowerShellGetCmdletAndReturnJson(
                                                MainModel model,
                                                string cmdlet,
                                                string defaultNoun)
        {
            return InvokePowerShellCmdletAndReturnJson(model, cmdlet, defaultNoun, isGet: true);
        }

        public static PowerShellCmdletOutput InvokePowerShellPostCmdletAndReturnJson(
                                                MainModel model,
                                                string cmdlet)
        {
            return InvokePowerShellCmdletAndReturnJson(model, cmdlet, null, isGet: false);
        }

        /// <summary>
        /// Member names copied into POST responses by CreateReturnJson; matching is case-sensitive.
        /// </summary>
        private static readonly List<string> returnJsonAllowedMembers = new List<string>() {
                "ResultMessage", "DiagStatus", "ReturnValue", "ISNSServerName", "Value", "ValueDescription"
        };

        private static PowerShellCmdletOutput InvokePowerShellCmdletAndReturnJson(
                                                MainModel model,
                                                string cmdlet,
                                                string defaultNoun,
                                                bool isGet)
        {
            string cmdOutput = "";
            bool errorOccurred = false;
            PowerShellConnectionInfo connInfo = null;

            try
            {
                if (model == null)
                {
                    throw new RuntimeException("Model is null!");
                }

                // MachineType is compared in lower case; a missing ConnInfo or an empty
                // MachineType falls back to the Windows connection, and "vmware", "vmware_esxi"
                // and "linux" all use the CIM-session connection.
                if (model.ConnInfo == null || String.IsNullOrEmpty(model.ConnInfo.MachineType))
                {
                    connInfo = new WindowsPowerShellConnectionInfo(model, cmdlet);
                }
                else if (model.ConnInfo.MachineType.ToLower() == "windows")
                {
                    connInfo = new WindowsPowerShellConnectionInfo(model, cmdlet);
                }
                else if (model.ConnInfo.MachineType.ToLower() == "vmware" ||
                            model.ConnInfo.MachineType.ToLower() == "vmware_esxi")
                {
                    connInfo = new CimSessionPowerShellConnectionInfo(model, cmdlet);
                }
                else if (model.ConnInfo.MachineType.ToLower() == "linux")
                {
                    connInfo = new CimSessionPowerShellConnectionInfo(model, cmdlet);
                }
                else
                {
                    throw new RuntimeException("Unknown MachineType!");
                }

                // The chosen connection object, built from the model and cmdlet, supplies the
                // PowerShell instance and the Runspace closed below.
                Collection<PSObject> results = connInfo.PowerShell.Invoke();

                // Errors, a null result and an empty result are all turned into an exception, so
                // the catch builds the error JSON and a run that succeeds with no output is
                // reported as an error.
                if (connInfo.PowerShell.HadErrors || results == null || results.Count == 0)
                {
                    throw new RuntimeException("Invoking PowerShell cmdlet returned no output or had errors.");
                }

                if (isGet)
                {
                    cmdOutput = CreateJson(defaultNoun, results);
                }
                else
                {
                    // POST calls report only the first result object; any further objects are
                    // ignored.
                    cmdOutput = CreateReturnJson(results[0]);
                }
            }
            catch (Exception e)
            {
                errorOccurred = true;
                string errOut = null;
                // If the constructor threw, connInfo is still null and the exception text is used;
                // otherwise the PowerShell error stream is preferred whenever it holds records.
                if (connInfo?.PowerShell != null)
                {
                    errOut = ExtractErrorOutput(connInfo.PowerShell);
                }

                if (errOut != null)
                {
                    cmdOutput = errOut;
                }
                else
                {
                    cmdOutput = CreateExceptionJson(e);
                }
            }

            // Reached after both the success path and the catch, so the runspace is closed
            // whenever a connection object was created.
            connInfo?.Runspace?.Close();

            // ErrorOccurred tells the caller whether JsonOutput holds data or error JSON.
            return new PowerShellCmdletOutput() { ErrorOccurred = errorOccurred, JsonOutput = cmdOutput };
        }

        /// <summary>
        /// Collects the error stream as {"Errors":[...]}, each record giving Message, CategoryInfo
        /// and FullyQualifiedErrorId when present; it returns null when there are no records or
        /// reading fails, which sends the caller to CreateExceptionJson.
        /// </summary>
        public static string ExtractErrorOutput(PowerShell powerShell)
        {
            try
            {
                JObject rootObj = new JObject();
                JArray errorArr = new JArray();
                rootObj.Add("Errors", errorArr);
                var errorStream = powerShell.Streams.Error;
                foreach (var error in errorStream)
                {
                    JObject errorObj = new JObject();
                    errorArr.Add(errorObj);
                    if (error.Exception?.Message != null)
                    {
                        errorObj.Add("Message", error.Exception.Message);
                    }
                    if (error.CategoryInfo != null)
                    {
                        errorObj.Add("CategoryInfo", error.CategoryInfo.ToString());
                    }
                    if (error.FullyQualifiedErrorId != null)
                    {
                        errorObj.Add("FullyQualifiedErrorId", error.FullyQualifiedErrorId);
                    }
                }

                if (errorArr.Count == 0)
                {
                    return null;
                }
                return rootObj.ToString(Newtonsoft.Json.Formatting.None);
            }
            catch (Exception e)
            {
                EntryPoint.logger.write($"Exception thrown in ExtractErrorOutput!  {e.GetType()} : {e.Message}");
            }
            return null;
        }
    }

    public class FileDownloadRequest_Model
    {
        public string Identifier { get; set; }
    }

    public class FileDownloadModule : Nancy.NancyModule
    {
        public FileDownloadModule()
        {
            // Every route in this module needs an authenticated user; Nancy rejects other requests
            // before the handler runs.
            this.RequiresAuthentication();

            Post<Response>("/download", _ =>
            {
                try
                {
                    FileDownloadRequest_Model model = this.Bind<FileDownloadRequest_Model>();

                    // The client-supplied Identifier is mapped to a file path by
                    // FileHandler.GetTargetFile.
                    var targetFile = FileHandler.GetTargetFile(model.Identifier);

                    var file = new System.IO.FileStream(targetFile, System.IO.FileMode.Open, System.IO.FileAccess.Read);

                    // The open stream is handed to the response through the lambda, and the MIME
                    // type is chosen from the Identifier's extension.
                    var response = new Nancy.Responses.StreamResponse(() => file,
                                                    Nancy.MimeTypes.GetMimeType(model.Identifier));

                    // AsAttachment adds a Content-Disposition header, so clients save the body
                    // under the Identifier as its file name.
                    return response.AsAttachment(model.Identifier);
                }
                catch (Exception e)
                {
                    // Failures come back as the exception JSON string, which Nancy converts
                    // implicitly to a Response.
                    return Utilities.CreateExceptionJson(e);
                }
            });
        }
    }

    public class FileUploadRequest_Model
    {
        public Nancy.HttpFile File { get; set; }
    }

    public class FileUploadResult
    {
        public string Identifier { get; set; }
    }

    public class FileUploadModule : Nancy.NancyModule
    {
        /// <summary>
        /// Supplied through the constructor and used by the upload route to store incoming files.
        /// </summary>
        private readonly FileHandler fileHandler;

        public FileUploadModule(FileHandler fileHandler)
        {
            this.RequiresAuthentication();
            this.fileHandler = fileHandler;

            Post<Response>("/upload", async _ =>
            {
                try
                {
                    FileUploadRequest_Model request = this.Bind<FileUploadRequest_Model>();

                    var result = await fileHandler.HandleUpload(request.File.Name, request.File.Value);

                    // The extension check ignores case; for an archive, the stored zip is found as
                    // Identifier plus ".zip" and extracted into a folder named by the bare
                    // Identifier.
                    if (request.File.Name.ToLower().EndsWith(".zip"))
                    {
                        // unzip
                        string zipFile = result.Identifier;
                        string zippedFileFullPath = FileHandler.GetTargetFile(zipFile + ".zip");
                        string unzippedFilesFullPath = FileHandler.GetTargetFile(zipFile);
                        // ExtractToDirectory throws if a file it would write already exists, which
                        // ends in the catch below.
                        System.IO.Compression.ZipFile.ExtractToDirectory(zippedFileFullPath, unzippedFilesFullPath);
                    }

                    var resultAsString = Newtonsoft.Json.JsonConvert.SerializeObject(result);

                    // The serialized result is sent as text with an explicit JSON content type
                    // instead of Nancy's plain-text default.
                    return this.Response.AsText(resultAsString).WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception e)
                {
                    return Utilities.CreateExceptionJson(e);
                }
            });
        }
    }
}
