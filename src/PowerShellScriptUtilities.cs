/*
 * Builds PowerShell script text for other code to run. One method defines $Cred from a user name
 * and password. Another adds the configured cmdlet folder to PSModulePath. A third turns a cmdlet
 * name and the non-null properties of a model object into a call line. Each user name, password
 * and parameter value passes through EscapeSingleQuotedContent before it is placed inside single
 * quotes.
 */
using System;
using System.Collections;
using System.Linq;
using System.Management.Automation.Language;
using System.Security.Principal;

namespace PowerShellCmdletsRestServer
{
    public class PowerShellScriptUtilities
    {

        public static string CreateScriptWithCredObject(string username, string password)
        {
            string script = "";

            script += "$u = '" + EscapeSingleQuotedContent(username) + "';";
            script += "\n$pw = '" + EscapeSingleQuotedContent(password) + "';";
            script += "\n$secStr = New-Object -TypeName System.Security.SecureString;";
            // AppendChar takes one char, so the password is copied into the SecureString character
            // by character; $secStr then becomes the PSCredential password.
            script += "\n$pw.ToCharArray() | ForEach-Object {$secStr.AppendChar($_)};";
            script += "\n$Cred = New-Object -TypeName System.Management.Automation.PSCredential -ArgumentList $u, $secStr;";

            return script;
        }

        public static string CreateSciptWithPSModulePath()
        {
            string script = "";
            // When CMDLETS_PATH is null the result is an empty string, so callers can always
            // prepend it.
            if (EntryPoint.CMDLETS_PATH != null)
            {
                // Contains is a substring test on the whole path list, so repeated runs in one
                // session append the folder only once.
                script += "\nif (-not $env:PSModulePath.Contains('" + EntryPoint.CMDLETS_PATH + "')) { $env:PSModulePath += ';" + EntryPoint.CMDLETS_PATH + "'; }";
            }

            return script;
        }

        public static string CreateScriptWithCmdletAndParameters(
                                    string cmdlet,
                                    MainModel model,
                                    bool useCimSession)
        {
            string script = CreateSciptWithPSModulePath();
            // With useCimSession the call passes -CimSession $Session, so a $Session variable must
            // already exist in the session that runs this script.
            script += useCimSession ? "\n" + cmdlet + " -CimSession $Session " : "\n" + cmdlet + " ";

            // add parameters
            var properties = model.GetType().GetProperties();
            foreach (var prop in properties)
            {
                // Properties are read from the runtime type, and only those not declared on
                // MainModel itself become parameters; properties whose value is null are left out
                // entirely.
                if (prop.DeclaringType != null && prop.DeclaringType.Name == nameof(MainModel))
                {
                    // Do not add main model parameters as cmdlet parameters.
                    continue;
                }
                var value = prop.GetValue(model);
                if (value != null)
                {
                    // cmdlet parameters that are arrays need to have the array values appended as
                    // individual parameter values following the parameter itself, and the array
                    // values are quoted one by one like any other value.
                    if (value.GetType().Name.Contains("[]"))
                    {
                        script += "-" + prop.Name + " ";
                        string[] valArr = ((IEnumerable)value).Cast<object>()
                                                              .Select(x => x.ToString()).ToArray();
                        foreach (var val in valArr)
                        {
                            script += $"'{EscapeSingleQuotedContent(val)}' ";
                        }
                    }
                    else if (value.GetType().Name.Contains("Boolean"))
                    {
                        // Booleans become $true or $false rather than quoted text; a nullable bool
                        // that has a value boxes to Boolean and lands here too.
                        bool bArg = (bool) value;
                        string strArg = bArg ? "$true" : "$false";
                        script += $"-{prop.Name} {strArg} ";
                    }
                    else
                    {
                        // Every other value is sent as its quoted ToString text, so a Name of it's
                        // becomes -Name 'it''s'.
                        script += $"-{prop.Name} '{EscapeSingleQuotedContent(value.ToString())}' ";
                    }
                }
            }

            return script;
        }

        internal static string EscapeSingleQuotedContent(string value)
        {
            // Null passes through unchanged; otherwise each single quote is doubled so the text
            // can sit inside a single-quoted PowerShell string.
            return value == null ? null : CodeGeneration.EscapeSingleQuotedStringContent(value);
        }
    }
}
