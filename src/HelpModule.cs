/*
 * Publishes help for a REST server that runs PowerShell cmdlets on behalf of HTTP clients. GET
 * /help returns a fixed JSON catalogue, built once into HelpJson, that lists endpoint urls with
 * their HTTP method and their parameter names and type labels. GET /help/{name} and GET
 * /help/{name1}/{name2} rebuild an endpoint path from the url segments, look it up without regard
 * to case in EndPointCmdletDict to get a cmdlet name, and pass that name to
 * Utilities.InvokePowerShellGetHelpCmdletAndReturnJson, whose string becomes the response body.
 * Both static members are filled during type initialization and only read by the handlers
 * afterwards. Handler exceptions, including lookups of unknown endpoints, are handed to
 * Utilities.CreateExceptionJson to build the reply.
 */
using Nancy;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace PowerShellCmdletsRestServer
{
    /// <summary>
    /// The module keeps no per-instance state: the catalogue text and the endpoint-to-cmdlet table
    /// are static, so creating module instances does not rebuild them. The constructor only
    /// registers the three help routes, whose handlers read those static members.
    /// </summary>
    public class HelpModule : NancyModule
    {
        /// <summary>
        /// The catalogue is built as a Json.NET object tree and serialized once with
        /// Formatting.None, so the stored value is a single compact line with no indentation or
        /// newlines. As a static field initializer it runs during type initialization, before the
        /// static constructor body. Its shape is {"value":[...]}, an array of objects with "type"
        /// (the HTTP method), "url" and, for most entries, a "parameters" object mapping each
        /// parameter name to a type label such as "string", "string[]" or "bool?". The labels are
        /// only text; within this class HelpJson is only returned as a response body and no route
        /// here checks requests against it.
        /// </summary>
        private static readonly string HelpJson = new JObject
        {
            new JProperty("value", new JArray()
            {
                new JObject {
                    // The first entries (/, /ping, /help and /help/{endpoint}) carry only "type"
                    // and "url" and no "parameters" key, so a client reading the catalogue has to
                    // treat "parameters" as optional. Serialized, this entry becomes
                    // {"type":"GET","url":"/"}. The trailing commas after the inner JObject
                    // initializers are legal in C# collection initializers and add nothing to the
                    // output.
                    new JProperty("type", "GET"),
                    new JProperty("url", "/")
                },
                new JObject {
                    new JProperty("type", "GET"),
                    new JProperty("url", "/ping")
                },
                new JObject {
                    new JProperty("type", "GET"),
                    new JProperty("url", "/help")
                },
                new JObject {
                    new JProperty("type", "GET"),
                    new JProperty("url", "/help/{endpoint}")
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAAdapter"),
                    new JProperty("parameters", new JObject {
                        new JProperty("AdapterHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAAdapter/SaveQLGCVLANConfigToXML"),
                    new JProperty("parameters", new JObject {
                        new JProperty("AdapterHandle", "string"),
                        new JProperty("ResultMessage", "string[]"),
                        new JProperty("VLANConfigXMLFile", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAAdapter/SetQLGCVLANConfigFromXML"),
                    new JProperty("parameters", new JObject {
                        new JProperty("AdapterHandle", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("VLANConfigXMLFile", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAAdapter/SaveCALMERIAAdapterAdvancedParametersToXML"),
                    new JProperty("parameters", new JObject {
                        new JProperty("AdapterHandle", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("AdvancedParametersXMLFile", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAAdapter/SetCALMERIAAdapterAdvancedParametersFromXML"),
                    new JProperty("parameters", new JObject {
                        new JProperty("AdapterHandle", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("AdvancedParametersXMLFile", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAAdapter/SaveQLGCSRIOVConfigToXML"),
                    new JProperty("parameters", new JObject {
                        new JProperty("AdapterHandle", "string"),
                        new JProperty("ResultMessage", "string[]"),
                        new JProperty("SRIOVConfigXMLFile", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAAdapter/SetQLGCSRIOVConfigFromXML"),
                    new JProperty("parameters", new JObject {
                        new JProperty("AdapterHandle", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("SRIOVConfigXMLFile", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAAdapterAdvancedParameter"),
                    new JProperty("parameters", new JObject {
                        new JProperty("Name", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCFCoE"),
                    new JProperty("parameters", new JObject {
                        new JProperty("FCoEHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCFCoE/NewQLGCVNPort"),
                    new JProperty("parameters", new JObject {
                        new JProperty("UniqueId", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("WWPN", "string"),
                        new JProperty("WWNN", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCFCoE/RemoveQLGCVNPort"),
                    new JProperty("parameters", new JObject {
                        new JProperty("FCoEHandle", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("WWPN", "string"),
                        new JProperty("WWNN", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCFCoEBootConfigInfo"),
                    new JProperty("parameters", new JObject {
                        new JProperty("FCoEHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCFCoEBootConfigInfo/SaveQLGCFCoEBootConfigToXML"),
                    new JProperty("parameters", new JObject {
                        new JProperty("FCoEHandle", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("FCoEBootConfigXMLFile", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCFCoEBootConfigInfo/SetQLGCFCoEBootConfigFromXML"),
                    new JProperty("parameters", new JObject {
                        new JProperty("FCoEHandle", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("FCoEBootConfigXMLFile", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCFCoEGeneralConfig"),
                    new JProperty("parameters", new JObject {
                        new JProperty("FunctionHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCFCoEGeneralConfig/SaveQLGCFCoEGeneralConfigToXML"),
                    new JProperty("parameters", new JObject {
                        new JProperty("UniqueId", "string"),
                        new JProperty("FunctionHandle", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("FCoEGeneralConfigXMLFile", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCFCoEGeneralConfig/SetQLGCFCoEGeneralConfigFromXML"),
                    new JProperty("parameters", new JObject {
                        new JProperty("UniqueId", "string"),
                        new JProperty("FunctionHandle", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("FCoEGeneralConfigXMLFile", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCFCoELun"),
                    new JProperty("parameters", new JObject {
                        new JProperty("UniqueId", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCFCoEStats"),
                    new JProperty("parameters", new JObject {
                        new JProperty("FunctionHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCFCoETarget"),
                    new JProperty("parameters", new JObject {
                        new JProperty("TargetHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAFirmwareInfo"),
                    new JProperty("parameters", new JObject {
                        new JProperty("AdapterHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAFunction"),
                    new JProperty("parameters", new JObject {
                        new JProperty("UniqueId", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAFunction/StartCALMERIAFuncDiagnostic"),
                    new JProperty("parameters", new JObject {
                        new JProperty("UniqueId", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("DiagTests", "string[]"),
                        new JProperty("BlinkDuration", "string"),
                        new JProperty("Number_of_iterations", "string"),
                        new JProperty("DiagStatus", "string[]"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAFunction/UpdateCALMERIAFirmware"),
                    new JProperty("parameters", new JObject {
                        new JProperty("UniqueId", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("FirmwareType", "string"),
                        new JProperty("Reset", "bool?"),
                        new JProperty("Force", "bool?"),
                        new JProperty("ImageFile", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAFunction/StartCALMERIAGetCustomDiagnosticData"),
                    new JProperty("parameters", new JObject {
                        new JProperty("UniqueId", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("DiagDataFilePath", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAIfaceFileInfo"),
                    new JProperty("parameters", new JObject {
                        new JProperty("Handle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCiSCSI"),
                    new JProperty("parameters", new JObject {
                        new JProperty("UniqueId", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCiSCSI/StartQLGCiSCSILoginToTarget"),
                    new JProperty("parameters", new JObject {
                        new JProperty("UniqueId", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("iSCSITargetPortalHandle", "string"),
                        new JProperty("AuthType", "string"),
                        new JProperty("ChapUsername", "string"),
                        new JProperty("ChapPassword", "string"),
                        new JProperty("InitiatorUsername", "string"),
                        new JProperty("InitiatorSecret", "string"),
                        new JProperty("ifaceFileName", "string"),
                        new JProperty("UseHeaderDigest", "bool?"),
                        new JProperty("UseDataDigest", "bool?"),
                        new JProperty("Persist", "bool?"),
                        new JProperty("EnableMPIO", "bool?"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCiSCSI/StartQLGCiSCSILogout"),
                    new JProperty("parameters", new JObject {
                        new JProperty("UniqueId", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("iSCSISessionHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCiSCSI/StartCALMERIACreateOrModifyifaceFile"),
                    new JProperty("parameters", new JObject {
                        new JProperty("UniqueId", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("IPCategory", "string"),
                        new JProperty("ModifiedState", "string"),
                        new JProperty("isIPv4", "bool?"),
                        new JProperty("ifaceFileName", "string"),
                        new JProperty("VLANID", "string"),
                        new JProperty("MTU", "string"),
                        new JProperty("IfaceNum", "string"),
                        new JProperty("InitiatorName", "string"),
                        new JProperty("IPv4Address", "string"),
                        new JProperty("IPv4SubnetMask", "string"),
                        new JProperty("IPv4DefaultGateway", "string"),
                        new JProperty("IPv6Address", "string"),
                        new JProperty("IPv6PrefixLength", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCiSCSI/StartQLGCiSCSIDiagnostic"),
                    new JProperty("parameters", new JObject {
                        new JProperty("UniqueId", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("IPAddress", "string"),
                        new JProperty("ifaceFileName", "string"),
                        new JProperty("IPType", "string"),
                        new JProperty("DiagStatus", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCiSCSI/SaveQLGCiSCSIConfigParamsToXML"),
                    new JProperty("parameters", new JObject {
                        new JProperty("UniqueId", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("IscsiFunctionConfigXMLFile", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCiSCSI/SetQLGCiSCSIConfigParamsFromXML"),
                    new JProperty("parameters", new JObject {
                        new JProperty("UniqueId", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("IscsiFunctionConfigXMLFile", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCiSCSIBootCfg"),
                    new JProperty("parameters", new JObject {
                        new JProperty("FunctionHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCiSCSIBootCfg/SaveQLGCiSCSIBootConfigToXML"),
                    new JProperty("parameters", new JObject {
                        new JProperty("UniqueId", "string"),
                        new JProperty("FunctionHandle", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("IscsiBootConfigXMLFile", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCiSCSIBootCfg/SetQLGCiSCSIBootConfigFromXML"),
                    new JProperty("parameters", new JObject {
                        new JProperty("UniqueId", "string"),
                        new JProperty("FunctionHandle", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("IscsiBootConfigXMLFile", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCiSCSIConnection"),
                    new JProperty("parameters", new JObject {
                        new JProperty("Handle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCiSCSIIpv4Addresses"),
                    new JProperty("parameters", new JObject {
                        new JProperty("iSCSIHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCiSCSIIpV6Addresses"),
                    new JProperty("parameters", new JObject {
                        new JProperty("iSCSIHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCiSCSILun"),
                    new JProperty("parameters", new JObject {
                        new JProperty("UniqueId", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCiSCSINegotiationInfo"),
                    new JProperty("parameters", new JObject {
                        new JProperty("FunctionHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCiSCSIPortal"),
                    new JProperty("parameters", new JObject {
                        new JProperty("UniqueId", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCiSCSISession"),
                    new JProperty("parameters", new JObject {
                        new JProperty("SessionHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCiSCSITarget"),
                    new JProperty("parameters", new JObject {
                        new JProperty("TargetHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIALicenseInfo"),
                    new JProperty("parameters", new JObject {
                        new JProperty("FunctionHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIALinkDumpInfo"),
                    new JProperty("parameters", new JObject {
                        new JProperty("FunctionHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAManagedLocalHost"),
                    new JProperty("parameters", new JObject {
                        new JProperty("HostHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAManagedLocalHost/ConnectCALMERIAHost"),
                    new JProperty("parameters", new JObject {
                        new JProperty("HostHandle", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("RemoteHost", "string"),
                        new JProperty("LoginUserName", "string"),
                        new JProperty("Password", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAManagedLocalHost/DisconnectCALMERIAHostHandle"),
                    new JProperty("parameters", new JObject {
                        new JProperty("HostHandle", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("RemoteHostHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAManagedLocalHost/DisconnectCALMERIAHost"),
                    new JProperty("parameters", new JObject {
                        new JProperty("HostHandle", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("RemoteHost", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAManagedLocalHost/ResetCALMERIAHost"),
                    new JProperty("parameters", new JObject {
                        new JProperty("HostHandle", "string"),
                        new JProperty("ResultMessage", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAManagedLocalHost/SetCALMERIARemoteAgentPassword"),
                    new JProperty("parameters", new JObject {
                        new JProperty("HostHandle", "string"),
                        new JProperty("RemoteHostHandle", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("SysLoginUserName", "string"),
                        new JProperty("SysPassword", "string"),
                        new JProperty("OldPassword", "string"),
                        new JProperty("NewPassword", "string"),
                        new JProperty("VerifyPassword", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAManagedLocalHost/ResetCALMERIAHandle"),
                    new JProperty("parameters", new JObject {
                        new JProperty("HostHandle", "string"),
                        new JProperty("Handle", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("uRefreshFlags", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAManagedLocalHost/AddQLGCiSNSServer"),
                    new JProperty("parameters", new JObject {
                        new JProperty("HostHandle", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("ISNSServerName", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAManagedLocalHost/RemoveQLGCiSNSServer"),
                    new JProperty("parameters", new JObject {
                        new JProperty("HostHandle", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("ISNSServerName", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAManagedLocalHost/ResetQLGCiSNSServer"),
                    new JProperty("parameters", new JObject {
                        new JProperty("HostHandle", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("ISNSServerName", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAManagedLocalHost/GetQLGCiSNSServers"),
                    new JProperty("parameters", new JObject {
                        new JProperty("HostHandle", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("ISNSServerName", "string[]"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAManagedLocalHost/AddCALMERIADiscoveryPortal"),
                    new JProperty("parameters", new JObject {
                        new JProperty("HostHandle", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("iSCSIHandle", "string"),
                        new JProperty("IPAddress", "string"),
                        new JProperty("PortNumber", "string"),
                        new JProperty("AuthType", "string"),
                        new JProperty("UserName", "string"),
                        new JProperty("Password", "string"),
                        new JProperty("UserIDLinuxOnly", "string"),
                        new JProperty("PasswordLinuxOnly", "string"),
                        new JProperty("ifaceFileName", "string"),
                        new JProperty("Iser", "bool?"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAManagedLocalHost/RemoveCALMERIADiscoveryPortal"),
                    new JProperty("parameters", new JObject {
                        new JProperty("HostHandle", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("DiscoveryPortalHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAManagedLocalHost/AddQLGCiSCSIStaticTarget"),
                    new JProperty("parameters", new JObject {
                        new JProperty("HostHandle", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("TargetName", "string"),
                        new JProperty("TargetAlias", "string"),
                        new JProperty("IPAddress", "string"),
                        new JProperty("IfaceName", "string"),
                        new JProperty("PortNumber", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAManagedLocalHost/RemoveQLGCiSCSIStaticTarget"),
                    new JProperty("parameters", new JObject {
                        new JProperty("HostHandle", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("TargetHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAManagedLocalHost/UpdateCALMERIAAllUsingMBI"),
                    new JProperty("parameters", new JObject {
                        new JProperty("HostHandle", "string"),
                        new JProperty("ImageMBI", "string"),
                        new JProperty("HostAdapter", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAManagedRemoteHost"),
                    new JProperty("parameters", new JObject {
                        new JProperty("HostHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIANdisAdvancedParameter"),
                    new JProperty("parameters", new JObject {
                        new JProperty("Name", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIANdisAdvancedParameter/GetCALMERIAEnumParamValuesDesc"),
                    new JProperty("parameters", new JObject {
                        new JProperty("ndisHandle", "string"),
                        new JProperty("Name", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("Value", "string[]"),
                        new JProperty("ValueDescription", "string[]"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIANdisAdvancedParameter/SaveCALMERIANdisAdvancedParametersToXML"),
                    new JProperty("parameters", new JObject {
                        new JProperty("ndisHandle", "string"),
                        new JProperty("Name", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("NdisAdvancedParametersXMLFile", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIANdisAdvancedParameter/SetCALMERIANdisAdvancedParametersFromXML"),
                    new JProperty("parameters", new JObject {
                        new JProperty("ndisHandle", "string"),
                        new JProperty("Name", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("NdisAdvancedParametersXMLFile", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIANdisStatsInfo"),
                    new JProperty("parameters", new JObject {
                        new JProperty("FunctionHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIANic"),
                    new JProperty("parameters", new JObject {
                        new JProperty("UniqueId", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIANic/StartCALMERIANicDiagnostic"),
                    new JProperty("parameters", new JObject {
                        new JProperty("UniqueId", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("IPAddress", "string"),
                        new JProperty("IPType", "string"),
                        new JProperty("DiagStatus", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIANicParameter"),
                    new JProperty("parameters", new JObject {
                        new JProperty("Name", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIANicParameter/SaveCALMERIANicParametersToXML"),
                    new JProperty("parameters", new JObject {
                        new JProperty("FunctionHandle", "string"),
                        new JProperty("Name", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("FunctionAdvancedParametersXMLFile", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIANicParameter/SetCALMERIANicParametersFromXML"),
                    new JProperty("parameters", new JObject {
                        new JProperty("FunctionHandle", "string"),
                        new JProperty("Name", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("FunctionAdvancedParametersXMLFile", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIANicPartConfig"),
                    new JProperty("parameters", new JObject {
                        new JProperty("FunctionHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIANicPartConfig/SaveCALMERIANicPartConfigToXML"),
                    new JProperty("parameters", new JObject {
                        new JProperty("AdapterHandle", "string"),
                        new JProperty("FunctionHandle", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("NPARConfigXMLFile", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIANicPartConfig/SetCALMERIANicPartConfigFromXML"),
                    new JProperty("parameters", new JObject {
                        new JProperty("AdapterHandle", "string"),
                        new JProperty("FunctionHandle", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("NPARConfigXMLFile", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIANicPartFunctionConfig"),
                    new JProperty("parameters", new JObject {
                        new JProperty("FunctionNumber", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIANicPartPortConfig"),
                    new JProperty("parameters", new JObject {
                        new JProperty("PortNumber", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAParamValueDesc"),
                    new JProperty("parameters", new JObject {
                        new JProperty("Name", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAPhyPort"),
                    new JProperty("parameters", new JObject {
                        new JProperty("UniqueId", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAPhyPortDCBXInfo"),
                    new JProperty("parameters", new JObject {
                        new JProperty("PhyPortHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAPhyPortLLDPConfig"),
                    new JProperty("parameters", new JObject {
                        new JProperty("PhyPortHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAPhyPortLLDPConfig/SetCALMERIAPhyPortLLDPConfig"),
                    new JProperty("parameters", new JObject {
                        new JProperty("PhyPortHandle", "string"),
                        new JProperty("MsgTxInterval", "string"),
                        new JProperty("MsgTxHold", "string"),
                        new JProperty("MsgFastTx", "string"),
                        new JProperty("TxCreditMax", "string"),
                        new JProperty("TxFast", "string"),
                        new JProperty("OverwriteSettings", "bool?"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAPhyPortMBACfg"),
                    new JProperty("parameters", new JObject {
                        new JProperty("UniqueId", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAPhyPortMBACfg/SaveQLGCMBABootConfigToXML"),
                    new JProperty("parameters", new JObject {
                        new JProperty("UniqueId", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("MBABootConfigXMLFile", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAPhyPortMBACfg/SetQLGCMBABootConfigFromXML"),
                    new JProperty("parameters", new JObject {
                        new JProperty("UniqueId", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("MBABootConfigXMLFile", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAPhyPortStats"),
                    new JProperty("parameters", new JObject {
                        new JProperty("PhyPortHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAPortAdvancedParameter"),
                    new JProperty("parameters", new JObject {
                        new JProperty("Name", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAPortAdvancedParameter/SaveCALMERIAPortAdvancedConfigParamsToXML"),
                    new JProperty("parameters", new JObject {
                        new JProperty("PortHandle", "string"),
                        new JProperty("Name", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("PortAdvancedParametersXMLFile", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAPortAdvancedParameter/SetCALMERIAPortAdvancedConfigParamsFromXML"),
                    new JProperty("parameters", new JObject {
                        new JProperty("PortHandle", "string"),
                        new JProperty("Name", "string"),
                        new JProperty("ResultMessage", "string"),
                        new JProperty("PortAdvancedParametersXMLFile", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAPortLLDPInfo"),
                    new JProperty("parameters", new JObject {
                        new JProperty("PhyPortHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAResCfg"),
                    new JProperty("parameters", new JObject {
                        new JProperty("FunctionHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIAResCfg/SetCALMERIAResCfg"),
                    new JProperty("parameters", new JObject {
                        new JProperty("FunctionHandle", "string"),
                        new JProperty("ToeReservedConnections", "string"),
                        new JProperty("IscsiReservedConnections", "string"),
                        new JProperty("IscsiPendingTask", "string"),
                        new JProperty("FcoePendingTask", "string"),
                        new JProperty("FcoePendingTaskSession", "string"),
                        new JProperty("RdmaReservedConnections", "string"),
                        new JProperty("IserReservedConnections", "string"),
                        new JProperty("MemoryConsumption", "string"),
                        new JProperty("MFMode", "string"),
                        new JProperty("StorageEnum", "string"),
                        new JProperty("EnableToeRSS", "bool?"),
                        new JProperty("EnableNDIS", "bool?"),
                        new JProperty("EnableTOEChimney", "bool?"),
                        new JProperty("EnableISCSI", "bool?"),
                        new JProperty("EnableFCOE", "bool?"),
                        new JProperty("EnableRDMA", "bool?"),
                        new JProperty("FirstComeFirstServedDisabled", "bool?"),
                        new JProperty("ConfigToeIpv6", "bool?"),
                        new JProperty("ConfigIscsiIpv6", "bool?"),
                        new JProperty("PreventFCoE", "bool?"),
                        new JProperty("PreventISCSI", "bool?"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCSRIOVSwitchInfo"),
                    new JProperty("parameters", new JObject {
                        new JProperty("FunctionHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCSRIOVSwitchStats"),
                    new JProperty("parameters", new JObject {
                        new JProperty("FunctionHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIASriovVFInfo"),
                    new JProperty("parameters", new JObject {
                        new JProperty("FunctionHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/CALMERIATransceiverInfo"),
                    new JProperty("parameters", new JObject {
                        new JProperty("PhyPortHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCVNPort"),
                    new JProperty("parameters", new JObject {
                        new JProperty("VNPortHandle", "string"),
                    }),
                },
                new JObject {
                    new JProperty("type", "POST"),
                    new JProperty("url", "/QLGCVPDInfo"),
                    new JProperty("parameters", new JObject {
                        new JProperty("AdapterHandle", "string"),
                    }),
                },
            }),
        }.ToString(Formatting.None);

        /// <summary>
        /// Maps an endpoint path, written without its leading slash, to the PowerShell cmdlet name
        /// whose help is returned for it; "QLGCFCoE/NewQLGCVNPort", for example, comes from the
        /// catalogue url "/QLGCFCoE/NewQLGCVNPort". Only the static constructor writes to it, so
        /// the request handlers only read it. A path that is not a key, such as "ping" from the
        /// catalogue's /ping entry, has no help lookup.
        /// </summary>
        private static readonly Dictionary<string, string> EndPointCmdletDict;

        /// <summary>
        /// Runs once, before the type is first used, and fills the lookup table. Dictionary.Add
        /// throws ArgumentException on a duplicate key. Here that also covers two keys that differ
        /// only in case, because of the comparer below. An exception thrown in a static constructor
        /// surfaces as a TypeInitializationException, and the type cannot be used afterwards. A new
        /// entry must therefore be unique ignoring case, not just unique as written.
        /// </summary>
        static HelpModule()
        {
            // The comparer ignores case with invariant-culture rules on both insertion and lookup.
            // A request for /help/calmeriaadapter builds the key "calmeriaadapter", which matches
            // "CALMERIAAdapter" and yields "Get-CALMERIAAdapter". The value returned is always the
            // stored string with its stored casing, never the casing of the request.
            EndPointCmdletDict = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            // A single-segment key is reached through the /help/{name} route. In this entry the
            // value is the key with "Get-" in front: GET /help/CALMERIAAdapter gives the key
            // "CALMERIAAdapter" and the cmdlet name "Get-CALMERIAAdapter". The value is written
            // out literally and is not derived from the key at run time.
            EndPointCmdletDict.Add("CALMERIAAdapter", "Get-CALMERIAAdapter");
            // A two-segment key is reached through /help/{name1}/{name2}. Its second segment is
            // the cmdlet name with the hyphen after the verb removed. GET
            // /help/CALMERIAAdapter/SaveQLGCVLANConfigToXML joins the two captures into
            // "CALMERIAAdapter/SaveQLGCVLANConfigToXML", which gives "Save-QLGCVLANConfigToXML".
            // The first segment is part of the key, so the same second segment under a different
            // first segment does not match.
            EndPointCmdletDict.Add("CALMERIAAdapter/SaveQLGCVLANConfigToXML", "Save-QLGCVLANConfigToXML");
            EndPointCmdletDict.Add("CALMERIAAdapter/SetQLGCVLANConfigFromXML", "Set-QLGCVLANConfigFromXML");
            EndPointCmdletDict.Add("CALMERIAAdapter/SaveCALMERIAAdapterAdvancedParametersToXML", "Save-CALMERIAAdapterAdvancedParametersToXML");
            EndPointCmdletDict.Add("CALMERIAAdapter/SetCALMERIAAdapterAdvancedParametersFromXML", "Set-CALMERIAAdapterAdvancedParametersFromXML");
            EndPointCmdletDict.Add("CALMERIAAdapter/SaveQLGCSRIOVConfigToXML", "Save-QLGCSRIOVConfigToXML");
            EndPointCmdletDict.Add("CALMERIAAdapter/SetQLGCSRIOVConfigFromXML", "Set-QLGCSRIOVConfigFromXML");
            // Although this key starts with the text "CALMERIAAdapter", it is a separate
            // single-segment key and not a sub-path of that group. It is reached only as
            // /help/CALMERIAAdapterAdvancedParameter. A request for
            // /help/CALMERIAAdapter/AdvancedParameter would build a different key, find nothing
            // and end in the exception handler.
            EndPointCmdletDict.Add("CALMERIAAdapterAdvancedParameter", "Get-CALMERIAAdapterAdvancedParameter");
            // Starts the QLGCFCoE group: one Get- entry for the bare path, followed by two-segment
            // entries whose verbs (New, Remove) are split off the second segment. The bare
            // "QLGCFCoE" key and "QLGCFCoE/NewQLGCVNPort" are distinct strings, so they do not
            // collide under the case-insensitive comparer.
            EndPointCmdletDict.Add("QLGCFCoE", "Get-QLGCFCoE");
            // Under the same rule as the XML entries, the New verb is split from "NewQLGCVNPort".
            // The lookup for /help/qlgcfcoe/newqlgcvnport still succeeds because both segments are
            // compared without regard to case after joining.
            EndPointCmdletDict.Add("QLGCFCoE/NewQLGCVNPort", "New-QLGCVNPort");
            EndPointCmdletDict.Add("QLGCFCoE/RemoveQLGCVNPort", "Remove-QLGCVNPort");
            EndPointCmdletDict.Add("QLGCFCoEBootConfigInfo", "Get-QLGCFCoEBootConfigInfo");
            EndPointCmdletDict.Add("QLGCFCoEBootConfigInfo/SaveQLGCFCoEBootConfigToXML", "Save-QLGCFCoEBootConfigToXML");
            EndPointCmdletDict.Add("QLGCFCoEBootConfigInfo/SetQLGCFCoEBootConfigFromXML", "Set-QLGCFCoEBootConfigFromXML");
            EndPointCmdletDict.Add("QLGCFCoEGeneralConfig", "Get-QLGCFCoEGeneralConfig");
            EndPointCmdletDict.Add("QLGCFCoEGeneralConfig/SaveQLGCFCoEGeneralConfigToXML", "Save-QLGCFCoEGeneralConfigToXML");
            EndPointCmdletDict.Add("QLGCFCoEGeneralConfig/SetQLGCFCoEGeneralConfigFromXML", "Set-QLGCFCoEGeneralConfigFromXML");
            EndPointCmdletDict.Add("QLGCFCoELun", "Get-QLGCFCoELun");
            EndPointCmdletDict.Add("QLGCFCoEStats", "Get-QLGCFCoEStats");
            EndPointCmdletDict.Add("QLGCFCoETarget", "Get-QLGCFCoETarget");
            // This key and the "CALMERIAFunction" key below share the leading letters "CALMERIAF"
            // but differ afterwards. Keys are compared as whole strings, not by prefix, so neither
            // can shadow the other.
            EndPointCmdletDict.Add("CALMERIAFirmwareInfo", "Get-CALMERIAFirmwareInfo");
            EndPointCmdletDict.Add("CALMERIAFunction", "Get-CALMERIAFunction");
            // The value's verb is "Start". With the hyphen removed, the verb is the first word of
            // the second segment, as in the other two-segment keys.
            EndPointCmdletDict.Add("CALMERIAFunction/StartCALMERIAFuncDiagnostic", "Start-CALMERIAFuncDiagnostic");
            // GET /help/CALMERIAFunction/UpdateCALMERIAFirmware builds
            // "CALMERIAFunction/UpdateCALMERIAFirmware" and passes "Update-CALMERIAFirmware" on
            // for help. The catalogue's parameter list for this url, such as the "bool?" labels
            // for Reset and Force, is not consulted in that lookup.
            EndPointCmdletDict.Add("CALMERIAFunction/UpdateCALMERIAFirmware", "Update-CALMERIAFirmware");
            EndPointCmdletDict.Add("CALMERIAFunction/StartCALMERIAGetCustomDiagnosticData", "Start-CALMERIAGetCustomDiagnosticData");
            EndPointCmdletDict.Add("CALMERIAIfaceFileInfo", "Get-CALMERIAIfaceFileInfo");
            // Starts the QLGCiSCSI group. The lowercase "i" inside the key does not matter for
            // lookup because of the comparer, but the cmdlet name handed to PowerShell keeps the
            // casing stored in the value.
            EndPointCmdletDict.Add("QLGCiSCSI", "Get-QLGCiSCSI");
            EndPointCmdletDict.Add("QLGCiSCSI/StartQLGCiSCSILoginToTarget", "Start-QLGCiSCSILoginToTarget");
            EndPointCmdletDict.Add("QLGCiSCSI/StartQLGCiSCSILogout", "Start-QLGCiSCSILogout");
            // The second segment here begins with "StartCALMERIA" while the first segment is
            // "QLGCiSCSI". The key is just the two literal segments joined, so the two prefixes do
            // not have to agree.
            EndPointCmdletDict.Add("QLGCiSCSI/StartCALMERIACreateOrModifyifaceFile", "Start-CALMERIACreateOrModifyifaceFile");
            EndPointCmdletDict.Add("QLGCiSCSI/StartQLGCiSCSIDiagnostic", "Start-QLGCiSCSIDiagnostic");
            EndPointCmdletDict.Add("QLGCiSCSI/SaveQLGCiSCSIConfigParamsToXML", "Save-QLGCiSCSIConfigParamsToXML");
            EndPointCmdletDict.Add("QLGCiSCSI/SetQLGCiSCSIConfigParamsFromXML", "Set-QLGCiSCSIConfigParamsFromXML");
            EndPointCmdletDict.Add("QLGCiSCSIBootCfg", "Get-QLGCiSCSIBootCfg");
            EndPointCmdletDict.Add("QLGCiSCSIBootCfg/SaveQLGCiSCSIBootConfigToXML", "Save-QLGCiSCSIBootConfigToXML");
            EndPointCmdletDict.Add("QLGCiSCSIBootCfg/SetQLGCiSCSIBootConfigFromXML", "Set-QLGCiSCSIBootConfigFromXML");
            EndPointCmdletDict.Add("QLGCiSCSIConnection", "Get-QLGCiSCSIConnection");
            // This key and the next differ in the case of "v"/"V" as well as in the digit. Because
            // the digit differs, they remain distinct under the case-insensitive comparer. Two
            // keys differing only in case would make Add throw during type initialization.
            EndPointCmdletDict.Add("QLGCiSCSIIpv4Addresses", "Get-QLGCiSCSIIpv4Addresses");
            // A request for /help/qlgcisciipv6addresses matches this key despite the different
            // case and returns the stored "Get-QLGCiSCSIIpV6Addresses" unchanged.
            EndPointCmdletDict.Add("QLGCiSCSIIpV6Addresses", "Get-QLGCiSCSIIpV6Addresses");
            EndPointCmdletDict.Add("QLGCiSCSILun", "Get-QLGCiSCSILun");
            EndPointCmdletDict.Add("QLGCiSCSINegotiationInfo", "Get-QLGCiSCSINegotiationInfo");
            EndPointCmdletDict.Add("QLGCiSCSIPortal", "Get-QLGCiSCSIPortal");
            EndPointCmdletDict.Add("QLGCiSCSISession", "Get-QLGCiSCSISession");
            EndPointCmdletDict.Add("QLGCiSCSITarget", "Get-QLGCiSCSITarget");
            EndPointCmdletDict.Add("CALMERIALicenseInfo", "Get-CALMERIALicenseInfo");
            EndPointCmdletDict.Add("CALMERIALinkDumpInfo", "Get-CALMERIALinkDumpInfo");
            // Starts the largest group, one Get- entry followed by two-segment entries under
            // "CALMERIAManagedLocalHost" with verbs Connect, Disconnect, Reset, Set, Add, Remove,
            // Get and Update. Every one of them is reached only through the two-capture route.
            EndPointCmdletDict.Add("CALMERIAManagedLocalHost", "Get-CALMERIAManagedLocalHost");
            EndPointCmdletDict.Add("CALMERIAManagedLocalHost/ConnectCALMERIAHost", "Connect-CALMERIAHost");
            // "DisconnectCALMERIAHostHandle" and the next key's "DisconnectCALMERIAHost" share a
            // prefix but are different whole strings. The dictionary matches exact keys (ignoring
            // case), so /help/CALMERIAManagedLocalHost/DisconnectCALMERIAHost returns
            // "Disconnect-CALMERIAHost", not this entry.
            EndPointCmdletDict.Add("CALMERIAManagedLocalHost/DisconnectCALMERIAHostHandle", "Disconnect-CALMERIAHostHandle");
            EndPointCmdletDict.Add("CALMERIAManagedLocalHost/DisconnectCALMERIAHost", "Disconnect-CALMERIAHost");
            EndPointCmdletDict.Add("CALMERIAManagedLocalHost/ResetCALMERIAHost", "Reset-CALMERIAHost");
            EndPointCmdletDict.Add("CALMERIAManagedLocalHost/SetCALMERIARemoteAgentPassword", "Set-CALMERIARemoteAgentPassword");
            EndPointCmdletDict.Add("CALMERIAManagedLocalHost/ResetCALMERIAHandle", "Reset-CALMERIAHandle");
            EndPointCmdletDict.Add("CALMERIAManagedLocalHost/AddQLGCiSNSServer", "Add-QLGCiSNSServer");
            EndPointCmdletDict.Add("CALMERIAManagedLocalHost/RemoveQLGCiSNSServer", "Remove-QLGCiSNSServer");
            EndPointCmdletDict.Add("CALMERIAManagedLocalHost/ResetQLGCiSNSServer", "Reset-QLGCiSNSServer");
            // This two-segment key has a Get verb. GET
            // /help/CALMERIAManagedLocalHost/GetQLGCiSNSServers resolves to "Get-QLGCiSNSServers",
            // so a Get- value does not always mean a single-segment key.
            EndPointCmdletDict.Add("CALMERIAManagedLocalHost/GetQLGCiSNSServers", "Get-QLGCiSNSServers");
            EndPointCmdletDict.Add("CALMERIAManagedLocalHost/AddCALMERIADiscoveryPortal", "Add-CALMERIADiscoveryPortal");
            EndPointCmdletDict.Add("CALMERIAManagedLocalHost/RemoveCALMERIADiscoveryPortal", "Remove-CALMERIADiscoveryPortal");
            EndPointCmdletDict.Add("CALMERIAManagedLocalHost/AddQLGCiSCSIStaticTarget", "Add-QLGCiSCSIStaticTarget");
            EndPointCmdletDict.Add("CALMERIAManagedLocalHost/RemoveQLGCiSCSIStaticTarget", "Remove-QLGCiSCSIStaticTarget");
            // The last entry of the CALMERIAManagedLocalHost group. Its catalogue entry has no
            // ResultMessage parameter, but that has no effect here because the table holds only
            // cmdlet names.
            EndPointCmdletDict.Add("CALMERIAManagedLocalHost/UpdateCALMERIAAllUsingMBI", "Update-CALMERIAAllUsingMBI");
            // Despite the shared "CALMERIAManaged" prefix, this is a separate single-segment key
            // from the CALMERIAManagedLocalHost group, reached as /help/CALMERIAManagedRemoteHost.
            EndPointCmdletDict.Add("CALMERIAManagedRemoteHost", "Get-CALMERIAManagedRemoteHost");
            EndPointCmdletDict.Add("CALMERIANdisAdvancedParameter", "Get-CALMERIANdisAdvancedParameter");
            // Another two-segment key whose verb is Get:
            // "CALMERIANdisAdvancedParameter/GetCALMERIAEnumParamValuesDesc" gives
            // "Get-CALMERIAEnumParamValuesDesc". The first segment names the group and is not part
            // of the cmdlet name.
            EndPointCmdletDict.Add("CALMERIANdisAdvancedParameter/GetCALMERIAEnumParamValuesDesc", "Get-CALMERIAEnumParamValuesDesc");
            EndPointCmdletDict.Add("CALMERIANdisAdvancedParameter/SaveCALMERIANdisAdvancedParametersToXML", "Save-CALMERIANdisAdvancedParametersToXML");
            EndPointCmdletDict.Add("CALMERIANdisAdvancedParameter/SetCALMERIANdisAdvancedParametersFromXML", "Set-CALMERIANdisAdvancedParametersFromXML");
            EndPointCmdletDict.Add("CALMERIANdisStatsInfo", "Get-CALMERIANdisStatsInfo");
            // A short single-segment key. "CALMERIANicParameter", "CALMERIANicPartConfig" and the
            // others that start with "CALMERIANic" are separate keys, because lookup compares
            // whole strings.
            EndPointCmdletDict.Add("CALMERIANic", "Get-CALMERIANic");
            EndPointCmdletDict.Add("CALMERIANic/StartCALMERIANicDiagnostic", "Start-CALMERIANicDiagnostic");
            EndPointCmdletDict.Add("CALMERIANicParameter", "Get-CALMERIANicParameter");
            EndPointCmdletDict.Add("CALMERIANicParameter/SaveCALMERIANicParametersToXML", "Save-CALMERIANicParametersToXML");
            EndPointCmdletDict.Add("CALMERIANicParameter/SetCALMERIANicParametersFromXML", "Set-CALMERIANicParametersFromXML");
            EndPointCmdletDict.Add("CALMERIANicPartConfig", "Get-CALMERIANicPartConfig");
            EndPointCmdletDict.Add("CALMERIANicPartConfig/SaveCALMERIANicPartConfigToXML", "Save-CALMERIANicPartConfigToXML");
            EndPointCmdletDict.Add("CALMERIANicPartConfig/SetCALMERIANicPartConfigFromXML", "Set-CALMERIANicPartConfigFromXML");
            // This and the next entry are single-segment keys that look like sub-areas of
            // CALMERIANicPartConfig. Because their text has no slash, they are reached through
            // /help/{name}, not through the two-capture route.
            EndPointCmdletDict.Add("CALMERIANicPartFunctionConfig", "Get-CALMERIANicPartFunctionConfig");
            EndPointCmdletDict.Add("CALMERIANicPartPortConfig", "Get-CALMERIANicPartPortConfig");
            EndPointCmdletDict.Add("CALMERIAParamValueDesc", "Get-CALMERIAParamValueDesc");
            // Starts the physical-port entries. Only "CALMERIAPhyPortLLDPConfig" and
            // "CALMERIAPhyPortMBACfg" have two-segment keys beneath them; the remaining entries
            // are single-segment Get- entries.
            EndPointCmdletDict.Add("CALMERIAPhyPort", "Get-CALMERIAPhyPort");
            EndPointCmdletDict.Add("CALMERIAPhyPortDCBXInfo", "Get-CALMERIAPhyPortDCBXInfo");
            EndPointCmdletDict.Add("CALMERIAPhyPortLLDPConfig", "Get-CALMERIAPhyPortLLDPConfig");
            // The verb Set is split off the second segment, and the rest of that segment repeats
            // the first segment's text. Lookup still needs both captures:
            // /help/SetCALMERIAPhyPortLLDPConfig alone builds a key that is not present.
            EndPointCmdletDict.Add("CALMERIAPhyPortLLDPConfig/SetCALMERIAPhyPortLLDPConfig", "Set-CALMERIAPhyPortLLDPConfig");
            EndPointCmdletDict.Add("CALMERIAPhyPortMBACfg", "Get-CALMERIAPhyPortMBACfg");
            EndPointCmdletDict.Add("CALMERIAPhyPortMBACfg/SaveQLGCMBABootConfigToXML", "Save-QLGCMBABootConfigToXML");
            EndPointCmdletDict.Add("CALMERIAPhyPortMBACfg/SetQLGCMBABootConfigFromXML", "Set-QLGCMBABootConfigFromXML");
            EndPointCmdletDict.Add("CALMERIAPhyPortStats", "Get-CALMERIAPhyPortStats");
            EndPointCmdletDict.Add("CALMERIAPortAdvancedParameter", "Get-CALMERIAPortAdvancedParameter");
            EndPointCmdletDict.Add("CALMERIAPortAdvancedParameter/SaveCALMERIAPortAdvancedConfigParamsToXML", "Save-CALMERIAPortAdvancedConfigParamsToXML");
            EndPointCmdletDict.Add("CALMERIAPortAdvancedParameter/SetCALMERIAPortAdvancedConfigParamsFromXML", "Set-CALMERIAPortAdvancedConfigParamsFromXML");
            EndPointCmdletDict.Add("CALMERIAPortLLDPInfo", "Get-CALMERIAPortLLDPInfo");
            // "CALMERIAResCfg" has one two-segment child, below. The catalogue gives that child
            // the longest parameter list, but this table stores only the cmdlet name, so its size
            // does not affect the lookup.
            EndPointCmdletDict.Add("CALMERIAResCfg", "Get-CALMERIAResCfg");
            // GET /help/calmeriarescfg/setcalmeriarescfg joins to
            // "calmeriarescfg/setcalmeriarescfg", matches this key and passes "Set-CALMERIAResCfg"
            // to the PowerShell help helper.
            EndPointCmdletDict.Add("CALMERIAResCfg/SetCALMERIAResCfg", "Set-CALMERIAResCfg");
            EndPointCmdletDict.Add("QLGCSRIOVSwitchInfo", "Get-QLGCSRIOVSwitchInfo");
            EndPointCmdletDict.Add("QLGCSRIOVSwitchStats", "Get-QLGCSRIOVSwitchStats");
            EndPointCmdletDict.Add("CALMERIASriovVFInfo", "Get-CALMERIASriovVFInfo");
            EndPointCmdletDict.Add("CALMERIATransceiverInfo", "Get-CALMERIATransceiverInfo");
            // The last entries are single-segment Get- keys. Appending an entry needs a key unique
            // ignoring case, written without a leading slash, with a slash only between the two
            // segments.
            EndPointCmdletDict.Add("QLGCVNPort", "Get-QLGCVNPort");
            EndPointCmdletDict.Add("QLGCVPDInfo", "Get-QLGCVPDInfo");
        }

        /// <summary>
        /// Each instance registers the same three GET routes. The route bodies read only static
        /// data, so they behave the same whichever instance handles the request.
        /// </summary>
        public HelpModule()
        {
            // Serves the whole catalogue. The body is the precomputed HelpJson string, so the
            // route does no JSON work per request and every call returns identical text.
            Get("/help", _ =>
            {
                // The try covers building the response. An exception from Response.AsText or
                // WithHeader is passed to Utilities.CreateExceptionJson instead of leaving the
                // handler.
                try
                {
                    // AsText sends the string as the body; WithHeader adds a Content-Type header
                    // naming JSON in UTF-8, so clients are told the text is JSON.
                    return Response.AsText(HelpJson)
                        .WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex)
                {
                    // The error reply is whatever Utilities.CreateExceptionJson builds from the
                    // caught exception. The handler returns it directly, with no header added
                    // here.
                    return Utilities.CreateExceptionJson(ex);
                }
            });

            // The {name} capture matches one path segment, so this route handles keys without a
            // slash. Two-segment paths go to the route below.
            Get("/help/{name}", e =>
            {
                // The try covers the lookup, the PowerShell help call and building the response,
                // so a failure in any of these steps goes to the same catch.
                try
                {
                    // e is Nancy's dynamic capture set; the cast converts the captured value to a
                    // string key. The indexer throws KeyNotFoundException when the segment is not
                    // a key, for example GET /help/ping. That exception goes to the catch below
                    // rather than returning an empty body.
                    string cmdlet = EndPointCmdletDict[(string)e.name];

                    // The cmdlet name from the table, for example "Get-QLGCFCoE" for
                    // /help/QLGCFCoE, is the only input to the helper. The string it returns is
                    // sent unchanged as the body.
                    string result = Utilities.InvokePowerShellGetHelpCmdletAndReturnJson(cmdlet);
                    // The same header pairing as the catalogue route: the result string is sent as
                    // text and labelled JSON in UTF-8.
                    return Response.AsText(result)
                        .WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex)
                {
                    // Unknown endpoints and helper failures both reach this catch and get the same
                    // kind of reply from Utilities.CreateExceptionJson.
                    return Utilities.CreateExceptionJson(ex);
                }
            });

            // Handles paths with exactly two segments after /help. Each capture holds one segment,
            // so a three-segment path such as /help/a/b/c matches neither this route nor
            // /help/{name}.
            Get("/help/{name1}/{name2}", e =>
            {
                // As in the single-segment route, the try covers the key build, the lookup, the
                // help call and the response.
                try
                {
                    // The two captures are joined with "/" to rebuild the key as stored. For
                    // example, /help/QLGCiSCSI/StartQLGCiSCSILogout gives
                    // "QLGCiSCSI/StartQLGCiSCSILogout" and "Start-QLGCiSCSILogout". A
                    // single-segment key such as "QLGCiSCSI" cannot be reached here, because the
                    // joined string always contains a slash.
                    string cmdlet = EndPointCmdletDict[(string)e.name1 + "/" + (string)e.name2];

                    // After the lookup this route behaves like /help/{name}: the looked-up cmdlet
                    // name goes to the help helper, and its returned string becomes the body.
                    string result = Utilities.InvokePowerShellGetHelpCmdletAndReturnJson(cmdlet);
                    // The body is sent as text and labelled JSON in UTF-8, in the same way as the
                    // other two routes.
                    return Response.AsText(result)
                        .WithHeader("Content-Type", "application/json; charset=utf-8");
                }
                catch (Exception ex)
                {
                    // Reached when the joined two-segment key is not in the table, or when the
                    // help helper or the response setup throws.
                    return Utilities.CreateExceptionJson(ex);
                }
            });
        }
    }
}
