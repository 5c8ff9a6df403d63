<#
    Stand-in for the vendor's CALMERIAProvider module: the CALMERIA*/QLGC* cmdlets that manage the
    CALMERIA NICs through the management agent. These machines have neither the NIC nor the agent, so
    the cmdlets answer from a device inventory (inventory.json beside this file): the state starts as a
    copy of it in the file named by $env:CALMERIA_PROVIDER_STATE (default: calmeria-provider-state.json
    in the temp folder), and the cmdlets that change something change that file.
    Each cmdlet is made from the table below: name | kind | target noun[:saved properties] | parameters | synopsis.
    A parameter ending in [] takes several values, one ending in ? is a bool.
#>

$script:SeedFile = Join-Path $PSScriptRoot 'inventory.json'
$script:Seed = Get-Content -Raw -LiteralPath $script:SeedFile | ConvertFrom-Json
$script:StateFile = if ($env:CALMERIA_PROVIDER_STATE) { $env:CALMERIA_PROVIDER_STATE } else { Join-Path ([IO.Path]::GetTempPath()) 'calmeria-provider-state.json' }

$script:CmdletTable = @'
Get-CALMERIAAdapter | Get | CALMERIAAdapter | AdapterHandle | Gets the CALMERIA adapters of the host.
Get-CALMERIAAdapterAdvancedParameter | Get | CALMERIAAdapterAdvancedParameter | AdapterHandle Name | Gets the advanced parameters of an adapter.
Get-CALMERIAFirmwareInfo | Get | CALMERIAFirmwareInfo | AdapterHandle | Gets the firmware versions of an adapter and its last update.
Get-CALMERIAFunction | Get | CALMERIAFunction | UniqueId | Gets the PCI functions of the adapters.
Get-CALMERIAIfaceFileInfo | Get | CALMERIAIfaceFileInfo | Handle | Gets the iSCSI iface files.
Get-CALMERIALicenseInfo | Get | CALMERIALicenseInfo | FunctionHandle | Gets the licences of a function.
Get-CALMERIALinkDumpInfo | Get | CALMERIALinkDumpInfo | FunctionHandle | Gets the link dump state of a function.
Get-CALMERIAManagedLocalHost | Get | CALMERIAManagedLocalHost | HostHandle | Gets the local host that the agent manages.
Get-CALMERIAManagedRemoteHost | Get | CALMERIAManagedRemoteHost | HostHandle | Gets the remote hosts that a host manages.
Get-CALMERIANdisAdvancedParameter | Get | CALMERIANdisAdvancedParameter | ndisHandle Name | Gets the NDIS advanced parameters of a NIC.
Get-CALMERIANdisStatsInfo | Get | CALMERIANdisStatsInfo | FunctionHandle | Gets the NDIS statistics of a function.
Get-CALMERIANic | Get | CALMERIANic | UniqueId | Gets the NICs of the host.
Get-CALMERIANicParameter | Get | CALMERIANicParameter | FunctionHandle Name | Gets the parameters of a NIC function.
Get-CALMERIANicPartConfig | Get | CALMERIANicPartConfig | AdapterHandle FunctionHandle | Gets the NIC partitioning (NPAR) configuration.
Get-CALMERIANicPartFunctionConfig | Get | CALMERIANicPartFunctionConfig | AdapterHandle FunctionHandle PortNumber FunctionNumber | Gets the NPAR configuration of the functions.
Get-CALMERIANicPartPortConfig | Get | CALMERIANicPartPortConfig | AdapterHandle FunctionHandle PortNumber | Gets the NPAR configuration of the ports.
Get-CALMERIAParamValueDesc | Get | CALMERIAParamValueDesc | FunctionHandle Name | Gets the values that a function parameter takes, with their descriptions.
Get-CALMERIAPhyPort | Get | CALMERIAPhyPort | UniqueId | Gets the physical ports with their link status and speed.
Get-CALMERIAPhyPortDCBXInfo | Get | CALMERIAPhyPortDCBXInfo | PhyPortHandle | Gets the DCBX state of a physical port.
Get-CALMERIAPhyPortLLDPConfig | Get | CALMERIAPhyPortLLDPConfig | PhyPortHandle | Gets the LLDP configuration of a physical port.
Get-CALMERIAPhyPortMBACfg | Get | CALMERIAPhyPortMBACfg | UniqueId | Gets the MBA boot configuration of a physical port.
Get-CALMERIAPhyPortStats | Get | CALMERIAPhyPortStats | PhyPortHandle | Gets the statistics of a physical port.
Get-CALMERIAPortAdvancedParameter | Get | CALMERIAPortAdvancedParameter | PortHandle Name | Gets the advanced parameters of a port.
Get-CALMERIAPortLLDPInfo | Get | CALMERIAPortLLDPInfo | PhyPortHandle | Gets what LLDP learnt of the link partner of a port.
Get-CALMERIAResCfg | Get | CALMERIAResCfg | FunctionHandle | Gets the resource configuration of a function.
Get-CALMERIASriovVFInfo | Get | CALMERIASriovVFInfo | FunctionHandle | Gets the SR-IOV virtual functions of a function.
Get-CALMERIATransceiverInfo | Get | CALMERIATransceiverInfo | PhyPortHandle | Gets the transceiver of a physical port.
Get-QLGCFCoE | Get | QLGCFCoE | FCoEHandle | Gets the FCoE functions.
Get-QLGCFCoEBootConfigInfo | Get | QLGCFCoEBootConfigInfo | FCoEHandle | Gets the FCoE boot configuration.
Get-QLGCFCoEGeneralConfig | Get | QLGCFCoEGeneralConfig | UniqueId FunctionHandle | Gets the general FCoE configuration of a function.
Get-QLGCFCoELun | Get | QLGCFCoELun | UniqueId | Gets the FCoE LUNs.
Get-QLGCFCoEStats | Get | QLGCFCoEStats | FCoEHandle FunctionHandle | Gets the FCoE statistics.
Get-QLGCFCoETarget | Get | QLGCFCoETarget | TargetHandle | Gets the FCoE targets.
Get-QLGCiSCSI | Get | QLGCiSCSI | UniqueId | Gets the iSCSI functions and their configuration.
Get-QLGCiSCSIBootCfg | Get | QLGCiSCSIBootCfg | UniqueId FunctionHandle | Gets the iSCSI boot configuration.
Get-QLGCiSCSIConnection | Get | QLGCiSCSIConnection | Handle | Gets the iSCSI connections.
Get-QLGCiSCSIIpv4Addresses | Get | QLGCiSCSIIpv4Addresses | iSCSIHandle | Gets the IPv4 addresses of an iSCSI function.
Get-QLGCiSCSIIpV6Addresses | Get | QLGCiSCSIIpV6Addresses | iSCSIHandle | Gets the IPv6 addresses of an iSCSI function.
Get-QLGCiSCSILun | Get | QLGCiSCSILun | UniqueId | Gets the iSCSI LUNs.
Get-QLGCiSCSINegotiationInfo | Get | QLGCiSCSINegotiationInfo | UniqueId FunctionHandle | Gets the negotiated iSCSI parameters.
Get-QLGCiSCSIPortal | Get | QLGCiSCSIPortal | UniqueId | Gets the iSCSI discovery portals.
Get-QLGCiSCSISession | Get | QLGCiSCSISession | SessionHandle | Gets the iSCSI sessions and their state.
Get-QLGCiSCSITarget | Get | QLGCiSCSITarget | TargetHandle | Gets the iSCSI targets.
Get-QLGCSRIOVSwitchInfo | Get | QLGCSRIOVSwitchInfo | FunctionHandle | Gets the SR-IOV switch of a function.
Get-QLGCSRIOVSwitchStats | Get | QLGCSRIOVSwitchStats | FunctionHandle | Gets the SR-IOV switch statistics of a function.
Get-QLGCVNPort | Get | QLGCVNPort | VNPortHandle | Gets the FCoE virtual N_Ports.
Get-QLGCVPDInfo | Get | QLGCVPDInfo | AdapterHandle | Gets the vital product data of an adapter.
Save-QLGCVLANConfigToXML | Save | CALMERIAFunction:UniqueId,AdapterHandle,VLANID,VLANPriority | AdapterHandle ResultMessage[] VLANConfigXMLFile | Saves the VLAN configuration of an adapter's functions to an XML file.
Set-QLGCVLANConfigFromXML | SetXml | CALMERIAFunction | AdapterHandle ResultMessage VLANConfigXMLFile | Applies a VLAN configuration from an XML file.
Save-CALMERIAAdapterAdvancedParametersToXML | Save | CALMERIAAdapterAdvancedParameter | AdapterHandle ResultMessage AdvancedParametersXMLFile | Saves the advanced parameters of an adapter to an XML file.
Set-CALMERIAAdapterAdvancedParametersFromXML | SetXml | CALMERIAAdapterAdvancedParameter | AdapterHandle ResultMessage AdvancedParametersXMLFile | Applies adapter advanced parameters from an XML file.
Save-QLGCSRIOVConfigToXML | Save | QLGCSRIOVSwitchInfo | AdapterHandle ResultMessage[] SRIOVConfigXMLFile | Saves the SR-IOV configuration of an adapter to an XML file.
Set-QLGCSRIOVConfigFromXML | SetXml | QLGCSRIOVSwitchInfo | AdapterHandle ResultMessage SRIOVConfigXMLFile | Applies an SR-IOV configuration from an XML file.
Save-QLGCFCoEBootConfigToXML | Save | QLGCFCoEBootConfigInfo | FCoEHandle ResultMessage FCoEBootConfigXMLFile | Saves the FCoE boot configuration to an XML file.
Set-QLGCFCoEBootConfigFromXML | SetXml | QLGCFCoEBootConfigInfo | FCoEHandle ResultMessage FCoEBootConfigXMLFile | Applies an FCoE boot configuration from an XML file.
Save-QLGCFCoEGeneralConfigToXML | Save | QLGCFCoEGeneralConfig | UniqueId FunctionHandle ResultMessage FCoEGeneralConfigXMLFile | Saves the general FCoE configuration to an XML file.
Set-QLGCFCoEGeneralConfigFromXML | SetXml | QLGCFCoEGeneralConfig | UniqueId FunctionHandle ResultMessage FCoEGeneralConfigXMLFile | Applies a general FCoE configuration from an XML file.
Save-QLGCiSCSIConfigParamsToXML | Save | QLGCiSCSI | UniqueId ResultMessage IscsiFunctionConfigXMLFile | Saves the iSCSI configuration of a function to an XML file.
Set-QLGCiSCSIConfigParamsFromXML | SetXml | QLGCiSCSI | UniqueId ResultMessage IscsiFunctionConfigXMLFile | Applies an iSCSI configuration from an XML file.
Save-QLGCiSCSIBootConfigToXML | Save | QLGCiSCSIBootCfg | UniqueId FunctionHandle ResultMessage IscsiBootConfigXMLFile | Saves the iSCSI boot configuration to an XML file.
Set-QLGCiSCSIBootConfigFromXML | SetXml | QLGCiSCSIBootCfg | UniqueId FunctionHandle ResultMessage IscsiBootConfigXMLFile | Applies an iSCSI boot configuration from an XML file.
Save-CALMERIANdisAdvancedParametersToXML | Save | CALMERIANdisAdvancedParameter:ParameterHandle,ndisHandle,Name,Value | ndisHandle Name ResultMessage NdisAdvancedParametersXMLFile | Saves the NDIS advanced parameters to an XML file.
Set-CALMERIANdisAdvancedParametersFromXML | SetXml | CALMERIANdisAdvancedParameter | ndisHandle Name ResultMessage NdisAdvancedParametersXMLFile | Applies NDIS advanced parameters from an XML file.
Save-CALMERIANicParametersToXML | Save | CALMERIANicParameter | FunctionHandle Name ResultMessage FunctionAdvancedParametersXMLFile | Saves the parameters of a NIC function to an XML file.
Set-CALMERIANicParametersFromXML | SetXml | CALMERIANicParameter | FunctionHandle Name ResultMessage FunctionAdvancedParametersXMLFile | Applies NIC function parameters from an XML file.
Save-CALMERIANicPartConfigToXML | Save | CALMERIANicPartConfig | AdapterHandle FunctionHandle ResultMessage NPARConfigXMLFile | Saves the NPAR configuration to an XML file.
Set-CALMERIANicPartConfigFromXML | SetXml | CALMERIANicPartConfig | AdapterHandle FunctionHandle ResultMessage NPARConfigXMLFile | Applies an NPAR configuration from an XML file.
Save-QLGCMBABootConfigToXML | Save | CALMERIAPhyPortMBACfg | UniqueId ResultMessage MBABootConfigXMLFile | Saves the MBA boot configuration of a port to an XML file.
Set-QLGCMBABootConfigFromXML | SetXml | CALMERIAPhyPortMBACfg | UniqueId ResultMessage MBABootConfigXMLFile | Applies an MBA boot configuration from an XML file.
Save-CALMERIAPortAdvancedConfigParamsToXML | Save | CALMERIAPortAdvancedParameter | PortHandle Name ResultMessage PortAdvancedParametersXMLFile | Saves the advanced parameters of a port to an XML file.
Set-CALMERIAPortAdvancedConfigParamsFromXML | SetXml | CALMERIAPortAdvancedParameter | PortHandle Name ResultMessage PortAdvancedParametersXMLFile | Applies port advanced parameters from an XML file.
Set-CALMERIAPhyPortLLDPConfig | Set | CALMERIAPhyPortLLDPConfig | PhyPortHandle MsgTxInterval MsgTxHold MsgFastTx TxCreditMax TxFast OverwriteSettings? | Changes the LLDP configuration of a physical port.
Set-CALMERIAResCfg | Set | CALMERIAResCfg | FunctionHandle ToeReservedConnections IscsiReservedConnections IscsiPendingTask FcoePendingTask FcoePendingTaskSession RdmaReservedConnections IserReservedConnections MemoryConsumption MFMode StorageEnum EnableToeRSS? EnableNDIS? EnableTOEChimney? EnableISCSI? EnableFCOE? EnableRDMA? FirstComeFirstServedDisabled? ConfigToeIpv6? ConfigIscsiIpv6? PreventFCoE? PreventISCSI? | Changes the resource configuration of a function.
New-QLGCVNPort | Add | QLGCVNPort | UniqueId ResultMessage WWPN WWNN | Creates an FCoE virtual N_Port.
Connect-CALMERIAHost | Add | CALMERIAManagedRemoteHost | HostHandle ResultMessage RemoteHost LoginUserName Password | Connects a remote host to the management of a host.
Add-QLGCiSNSServer | Add | QLGCiSNSServer | HostHandle ResultMessage ISNSServerName | Adds an iSNS server to a host.
Add-CALMERIADiscoveryPortal | Add | QLGCiSCSIPortal | HostHandle ResultMessage iSCSIHandle IPAddress PortNumber AuthType UserName Password UserIDLinuxOnly PasswordLinuxOnly ifaceFileName Iser? | Adds an iSCSI discovery portal.
Add-QLGCiSCSIStaticTarget | Add | QLGCiSCSITarget | HostHandle ResultMessage TargetName TargetAlias IPAddress IfaceName PortNumber | Adds a static iSCSI target.
Remove-QLGCVNPort | Remove | QLGCVNPort | FCoEHandle ResultMessage WWPN WWNN | Removes an FCoE virtual N_Port.
Disconnect-CALMERIAHostHandle | Remove | CALMERIAManagedRemoteHost | HostHandle ResultMessage RemoteHostHandle | Disconnects a managed remote host given by its handle.
Disconnect-CALMERIAHost | Remove | CALMERIAManagedRemoteHost | HostHandle ResultMessage RemoteHost | Disconnects a managed remote host given by its name.
Remove-QLGCiSNSServer | Remove | QLGCiSNSServer | HostHandle ResultMessage ISNSServerName | Removes an iSNS server from a host.
Remove-CALMERIADiscoveryPortal | Remove | QLGCiSCSIPortal | HostHandle ResultMessage DiscoveryPortalHandle | Removes an iSCSI discovery portal.
Remove-QLGCiSCSIStaticTarget | Remove | QLGCiSCSITarget | HostHandle ResultMessage TargetHandle | Removes a static iSCSI target.
Reset-QLGCiSNSServer | ResetISNS | QLGCiSNSServer | HostHandle ResultMessage ISNSServerName | Removes all iSNS servers of a host.
Get-QLGCiSNSServers | GetISNS | QLGCiSNSServer | HostHandle ResultMessage ISNSServerName[] | Gets the names of the iSNS servers of a host.
Reset-CALMERIAHost | ResetHost | CALMERIAManagedLocalHost | HostHandle ResultMessage | Resets the management agent's view of a host.
Reset-CALMERIAHandle | ResetHandle | CALMERIAManagedLocalHost | HostHandle Handle ResultMessage uRefreshFlags | Refreshes the object behind a handle.
Set-CALMERIARemoteAgentPassword | AgentPassword | CALMERIAManagedRemoteHost | HostHandle RemoteHostHandle ResultMessage SysLoginUserName SysPassword OldPassword NewPassword VerifyPassword | Changes the password of the agent on a managed remote host.
Update-CALMERIAFirmware | UpdateFirmware | CALMERIAFirmwareInfo | UniqueId ResultMessage FirmwareType Reset? Force? ImageFile | Updates the firmware of a function's adapter from an image file.
Update-CALMERIAAllUsingMBI | UpdateMBI | CALMERIAFirmwareInfo | HostHandle ImageMBI HostAdapter | Updates all firmware of the host's adapters from a multi-boot image (MBI).
Start-CALMERIAFuncDiagnostic | FuncDiagnostic | CALMERIAFunction | UniqueId ResultMessage DiagTests[] BlinkDuration Number_of_iterations DiagStatus[] | Runs diagnostic tests on a function.
Start-CALMERIAGetCustomDiagnosticData | DiagnosticData | CALMERIAFunction | UniqueId ResultMessage DiagDataFilePath | Writes the diagnostic data of a function to a file.
Start-CALMERIANicDiagnostic | PingDiagnostic | CALMERIANic | UniqueId ResultMessage IPAddress IPType DiagStatus | Runs the connectivity diagnostic of a NIC to an address.
Start-QLGCiSCSIDiagnostic | PingDiagnostic | QLGCiSCSI | UniqueId ResultMessage IPAddress ifaceFileName IPType DiagStatus | Runs the connectivity diagnostic of an iSCSI function to an address.
Start-QLGCiSCSILoginToTarget | Login | QLGCiSCSISession | UniqueId ResultMessage iSCSITargetPortalHandle AuthType ChapUsername ChapPassword InitiatorUsername InitiatorSecret ifaceFileName UseHeaderDigest? UseDataDigest? Persist? EnableMPIO? | Logs an iSCSI function in to a target portal.
Start-QLGCiSCSILogout | Logout | QLGCiSCSISession | UniqueId ResultMessage iSCSISessionHandle | Logs an iSCSI session out.
Start-CALMERIACreateOrModifyifaceFile | IfaceFile | CALMERIAIfaceFileInfo | UniqueId ResultMessage IPCategory ModifiedState isIPv4? ifaceFileName VLANID MTU IfaceNum InitiatorName IPv4Address IPv4SubnetMask IPv4DefaultGateway IPv6Address IPv6PrefixLength | Creates or changes an iSCSI iface file.
Get-CALMERIAEnumParamValuesDesc | EnumValues | CALMERIANdisAdvancedParameter | ndisHandle Name ResultMessage Value[] ValueDescription[] | Gets the values of an enumerated NDIS parameter with their descriptions.
'@

$script:DiagTestNames = 'Registers', 'Memory', 'Interrupt', 'LoopbackMAC', 'LoopbackPHY', 'LED', 'NVRAM'

#region state

function Read-CALMERIAState
{
    if (-not (Test-Path -LiteralPath $script:StateFile))
    {
        Copy-Item -LiteralPath $script:SeedFile -Destination $script:StateFile
    }
    Get-Content -Raw -LiteralPath $script:StateFile | ConvertFrom-Json
}

function Write-CALMERIAState($State)
{
    $State | ConvertTo-Json -Depth 8 | Set-Content -LiteralPath $script:StateFile
}

function Test-Match($Object, [hashtable]$Filter)
{
    foreach ($name in $Filter.Keys)
    {
        if (@($Object.$name) -notcontains $Filter[$name]) { return $false }
    }
    $true
}

function Find-CALMERIAObject($State, [string]$Noun, [hashtable]$Filter)
{
    @($State.$Noun | Where-Object { Test-Match $_ $Filter })
}

# The parameters given that name properties of the noun's objects.
function Get-PropertyFilter($State, [string]$Noun, $Bound, [string[]]$Except = @())
{
    $names = @($State.$Noun | Select-Object -First 1 | ForEach-Object { $_.PSObject.Properties.Name })
    $filter = @{}
    foreach ($name in $Bound.Keys)
    {
        if ($names -contains $name -and $Except -notcontains $name) { $filter[$name] = [string]$Bound[$name] }
    }
    $filter
}

# True when some object of the state has a property of that name with that value.
function Test-Reference($State, [string]$Name, [string]$Value)
{
    foreach ($noun in $State.PSObject.Properties)
    {
        if (@($noun.Value | Where-Object { $_.$Name -eq $Value }).Count -gt 0) { return $true }
    }
    $false
}

# Requests run in runspaces of their own in one process: one cmdlet (or module import) at a time
# reads and writes the state, and makes the types and the help.
function Invoke-Locked([scriptblock]$Script)
{
    [System.Threading.Monitor]::Enter([AppDomain]::CurrentDomain)
    try { & $Script } finally { [System.Threading.Monitor]::Exit([AppDomain]::CurrentDomain) }
}

function New-Handle([string]$Prefix)
{
    '{0}_{1}' -f $Prefix, [guid]::NewGuid().ToString('N').Substring(0, 8)
}

function Write-CALMERIAError([string]$Message, [string]$Category = 'ObjectNotFound')
{
    $exception = New-Object System.ArgumentException $Message
    $record = New-Object System.Management.Automation.ErrorRecord $exception, 'CALMERIAProvider', $Category, $null
    Write-Error -ErrorRecord $record
}

#endregion

#region typed objects

function ConvertTo-CALMERIAObject([string]$Noun, $Object, $CimSession)
{
    $typed = New-Object "CALMERIAProvider.$Noun"
    foreach ($property in $Object.PSObject.Properties)
    {
        $typed.($property.Name) = if ($property.Value -is [array]) { [string[]]$property.Value } else { [string]$property.Value }
    }
    if ($CimSession) { $typed.PSComputerName = $CimSession.ComputerName }
    $typed
}

#endregion

#region XML files

function Save-CALMERIAXml([string]$Noun, [object[]]$Objects, [string]$Path)
{
    $document = New-Object System.Xml.XmlDocument
    $root = $document.AppendChild($document.CreateElement($Noun))
    foreach ($object in $Objects)
    {
        $item = $root.AppendChild($document.CreateElement('Item'))
        foreach ($property in $object.PSObject.Properties)
        {
            $item.AppendChild($document.CreateElement($property.Name)).InnerText = @($property.Value) -join ','
        }
    }
    $document.Save($Path)
}

# Applies the items of the file to the objects they name by their first property; writes an error
# and changes nothing when the file is missing, not XML, of another noun or names unknown things.
function Set-CALMERIAFromXml($State, [string]$Noun, [object[]]$Objects, [string]$Path)
{
    if (-not (Test-Path -LiteralPath $Path -PathType Leaf))
    {
        Write-CALMERIAError "Cannot find the XML file '$Path'."
        return
    }
    try
    {
        $document = New-Object System.Xml.XmlDocument
        $document.Load($Path)
    }
    catch
    {
        Write-CALMERIAError "The file '$Path' is not a valid XML file: $($_.Exception.Message)" 'InvalidData'
        return
    }
    if ($document.DocumentElement.Name -ne $Noun)
    {
        Write-CALMERIAError "The file '$Path' holds no $Noun configuration." 'InvalidData'
        return
    }
    $changes = foreach ($item in $document.DocumentElement.SelectNodes('Item'))
    {
        $key = $item.FirstChild
        $target = $Objects | Where-Object { $key -and $_.($key.Name) -eq $key.InnerText } | Select-Object -First 1
        if (-not $target)
        {
            Write-CALMERIAError "No $Noun object has $($key.Name) '$($key.InnerText)'."
            return
        }
        foreach ($element in $item.ChildNodes)
        {
            if ($target.PSObject.Properties.Name -notcontains $element.Name)
            {
                Write-CALMERIAError "$Noun objects have no property '$($element.Name)'." 'InvalidData'
                return
            }
            $value = if ($target.($element.Name) -is [array]) { @($element.InnerText -split ',' | Where-Object { $_ }) } else { $element.InnerText }
            , @($target, $element.Name, $value)
        }
    }
    foreach ($change in $changes) { $change[0].($change[1]) = $change[2] }
    Write-CALMERIAState $State
    [pscustomobject]@{ ResultMessage = "Applied $(@($document.DocumentElement.SelectNodes('Item')).Count) $Noun object(s) from '$Path'." }
}

#endregion

#region input checks

function Test-CALMERIAInput($Bound)
{
    if ($Bound.ContainsKey('IPAddress') -and -not [ipaddress]::TryParse([string]$Bound['IPAddress'], [ref]$null))
    {
        Write-CALMERIAError "'$($Bound['IPAddress'])' is not a valid IP address." 'InvalidArgument'
        return $false
    }
    foreach ($name in 'WWPN', 'WWNN')
    {
        if ($Bound.ContainsKey($name) -and [string]$Bound[$name] -notmatch '^([0-9A-Fa-f]{2}:){7}[0-9A-Fa-f]{2}$')
        {
            Write-CALMERIAError "'$($Bound[$name])' is not a valid $name." 'InvalidArgument'
            return $false
        }
    }
    $true
}

function Test-DiagnosticAddress([string]$IPAddress, [string]$IPType)
{
    $families = @{ IPv4 = 'InterNetwork'; IPv6 = 'InterNetworkV6' }
    $address = $null
    if (-not $families.ContainsKey($IPType))
    {
        Write-CALMERIAError "IPType must be IPv4 or IPv6, not '$IPType'." 'InvalidArgument'
        return $false
    }
    if (-not [ipaddress]::TryParse($IPAddress, [ref]$address) -or [string]$address.AddressFamily -ne $families[$IPType])
    {
        Write-CALMERIAError "'$IPAddress' is not a valid $IPType address." 'InvalidArgument'
        return $false
    }
    $true
}

function Find-Required($State, [string]$Noun, [hashtable]$Filter)
{
    $found = Find-CALMERIAObject $State $Noun $Filter
    if ($found.Count -eq 0)
    {
        Write-CALMERIAError "No $Noun object matches $(($Filter.Keys | ForEach-Object { "$_ '$($Filter[$_])'" }) -join ', ')."
    }
    $found
}

function Read-ImageFile([string]$Path)
{
    if (-not $Path -or -not (Test-Path -LiteralPath $Path -PathType Leaf))
    {
        Write-CALMERIAError "Cannot find the image file '$Path'."
        return $null
    }
    Get-Item -LiteralPath $Path
}

function Set-UpdateRecord($FirmwareInfo, [string]$Type, $Image)
{
    $FirmwareInfo.LastUpdateType = $Type
    $FirmwareInfo.LastUpdateImage = $Image.Name
    $FirmwareInfo.LastUpdateImageSize = [string]$Image.Length
    $FirmwareInfo.LastUpdateImageSHA256 = (Get-FileHash -LiteralPath $Image.FullName -Algorithm SHA256).Hash
}

#endregion

function Invoke-CALMERIACmdlet([string]$Name, $Bound)
{
    $spec = $script:Cmdlets[$Name]
    $noun = $spec.Noun
    $session = $Bound['CimSession']
    $arrayParameter = $spec.Parameters | Where-Object { $_.Type -eq 'string[]' } | Select-Object -First 1
    if ($arrayParameter -and $Bound.ContainsKey('RemainingArguments'))
    {
        $Bound[$arrayParameter.Name] = @($Bound[$arrayParameter.Name]) + @($Bound['RemainingArguments'] | Where-Object { "$_" -notlike '-*' })
    }
    $state = Read-CALMERIAState
    if ($spec.Kind -ne 'Get' -and -not (Test-CALMERIAInput $Bound)) { return }
    $fileParameter = $spec.Parameters.Name | Where-Object { $_ -like '*XMLFile' }

    switch ($spec.Kind)
    {
        'Get'
        {
            foreach ($object in (Find-Required $state $noun (Get-PropertyFilter $state $noun $Bound)))
            {
                ConvertTo-CALMERIAObject $noun $object $session
            }
        }
        'Save'
        {
            $found = Find-Required $state $noun (Get-PropertyFilter $state $noun $Bound @('ResultMessage'))
            if ($found.Count -eq 0) { return }
            if ($spec.SavedProperties) { $found = $found | Select-Object $spec.SavedProperties }
            Save-CALMERIAXml $noun $found $Bound[$fileParameter]
            [pscustomobject]@{ ResultMessage = "Saved $($found.Count) $noun object(s) to '$($Bound[$fileParameter])'." }
        }
        'SetXml'
        {
            $found = Find-Required $state $noun (Get-PropertyFilter $state $noun $Bound @('ResultMessage'))
            if ($found.Count -eq 0) { return }
            Set-CALMERIAFromXml $state $noun $found $Bound[$fileParameter]
        }
        'Set'
        {
            $key = $spec.Parameters[0].Name
            $found = Find-Required $state $noun @{ $key = [string]$Bound[$key] }
            if ($found.Count -eq 0) { return }
            $changes = Get-PropertyFilter $state $noun $Bound @($key)
            foreach ($object in $found) { foreach ($property in $changes.Keys) { $object.$property = $changes[$property] } }
            Write-CALMERIAState $state
            [pscustomobject]@{ ResultMessage = "Changed $(@($changes.Keys) -join ', ') of $noun $($Bound[$key])." }
        }
        'Add'
        {
            $values = Get-PropertyFilter $state $noun $Bound @('ResultMessage')
            foreach ($name in @($Bound.Keys | Where-Object { ($_ -like '*Handle' -or $_ -eq 'UniqueId') -and $values.ContainsKey($_) }))
            {
                if (-not (Test-Reference $state $name $values[$name]))
                {
                    Write-CALMERIAError "No object has $name '$($values[$name])'."
                    return
                }
            }
            if ((Find-CALMERIAObject $state $noun $values).Count -gt 0)
            {
                Write-CALMERIAError "A $noun object with these values exists already." 'ResourceExists'
                return
            }
            $template = @($state.$noun) + @($script:Seed.$noun) | Select-Object -First 1
            $new = $template | Select-Object *
            $key = @($new.PSObject.Properties)[0].Name
            if (-not $values.ContainsKey($key)) { $new.$key = New-Handle $noun.ToUpper() }
            foreach ($property in $values.Keys) { $new.$property = $values[$property] }
            $state.$noun = @($state.$noun) + $new
            Write-CALMERIAState $state
            [pscustomobject]@{ ResultMessage = "Added $noun $($new.$key)." }
        }
        'Remove'
        {
            $filter = Get-PropertyFilter $state $noun $Bound @('ResultMessage')
            $found = Find-Required $state $noun $filter
            if ($found.Count -eq 0) { return }
            $state.$noun = @($state.$noun | Where-Object { -not (Test-Match $_ $filter) })
            Write-CALMERIAState $state
            [pscustomobject]@{ ResultMessage = "Removed $($found.Count) $noun object(s)." }
        }
        'ResetISNS'
        {
            if ((Find-Required $state 'CALMERIAManagedLocalHost' @{ HostHandle = [string]$Bound['HostHandle'] }).Count -eq 0) { return }
            $state.$noun = @($state.$noun | Where-Object { $_.HostHandle -ne $Bound['HostHandle'] })
            Write-CALMERIAState $state
            [pscustomobject]@{ ResultMessage = "Removed all iSNS servers of $($Bound['HostHandle'])." }
        }
        'GetISNS'
        {
            if ((Find-Required $state 'CALMERIAManagedLocalHost' @{ HostHandle = [string]$Bound['HostHandle'] }).Count -eq 0) { return }
            [pscustomobject]@{ ISNSServerName = [string[]]@($state.$noun | Where-Object { $_.HostHandle -eq $Bound['HostHandle'] } | ForEach-Object { $_.ISNSServerName }) }
        }
        'ResetHost'
        {
            $hostObject = Find-Required $state $noun @{ HostHandle = [string]$Bound['HostHandle'] }
            if ($hostObject.Count -eq 0) { return }
            $hostObject[0].ResetCount = [string]([int]$hostObject[0].ResetCount + 1)
            Write-CALMERIAState $state
            [pscustomobject]@{ ResultMessage = "Host $($Bound['HostHandle']) was reset." }
        }
        'ResetHandle'
        {
            $hostObject = Find-Required $state $noun @{ HostHandle = [string]$Bound['HostHandle'] }
            if ($hostObject.Count -eq 0) { return }
            $handle = [string]$Bound['Handle']
            $known = foreach ($nounObjects in $state.PSObject.Properties) { @($nounObjects.Value) | Where-Object { @($_.PSObject.Properties)[0].Value -eq $handle } }
            if (-not $known)
            {
                Write-CALMERIAError "No object has the handle '$handle'."
                return
            }
            $hostObject[0].LastRefreshedHandle = $handle
            $hostObject[0].RefreshFlags = [string]$Bound['uRefreshFlags']
            Write-CALMERIAState $state
            [pscustomobject]@{ ResultMessage = "Handle $handle was refreshed." }
        }
        'AgentPassword'
        {
            $remote = Find-Required $state $noun @{ HostHandle = [string]$Bound['HostHandle']; RemoteHostHandle = [string]$Bound['RemoteHostHandle'] }
            if ($remote.Count -eq 0) { return }
            if (-not $Bound['NewPassword'] -or $Bound['NewPassword'] -cne $Bound['VerifyPassword'])
            {
                Write-CALMERIAError 'The new password is empty or differs from its verification.' 'InvalidArgument'
                return
            }
            $remote[0].AgentPasswordChanged = 'True'
            Write-CALMERIAState $state
            [pscustomobject]@{ ResultMessage = "The agent password of $($Bound['RemoteHostHandle']) was changed." }
        }
        'UpdateFirmware'
        {
            $function = Find-Required $state 'CALMERIAFunction' @{ UniqueId = [string]$Bound['UniqueId'] }
            if ($function.Count -eq 0) { return }
            $image = Read-ImageFile $Bound['ImageFile']
            if (-not $image) { return }
            foreach ($info in (Find-CALMERIAObject $state $noun @{ AdapterHandle = $function[0].AdapterHandle }))
            {
                Set-UpdateRecord $info ([string]$Bound['FirmwareType']) $image
            }
            Write-CALMERIAState $state
            [pscustomobject]@{ ResultMessage = "Firmware of $($function[0].AdapterHandle) updated from '$($image.Name)'; it takes effect at the next reset." }
        }
        'UpdateMBI'
        {
            $filter = @{ HostHandle = [string]$Bound['HostHandle'] }
            if ($Bound['HostAdapter']) { $filter['AdapterHandle'] = [string]$Bound['HostAdapter'] }
            $adapters = Find-Required $state 'CALMERIAAdapter' $filter
            if ($adapters.Count -eq 0) { return }
            $image = Read-ImageFile $Bound['ImageMBI']
            if (-not $image) { return }
            foreach ($info in @($state.$noun | Where-Object { $adapters.AdapterHandle -contains $_.AdapterHandle }))
            {
                Set-UpdateRecord $info 'MBI' $image
            }
            Write-CALMERIAState $state
            [pscustomobject]@{ ResultMessage = "Updated $($adapters.Count) adapter(s) from '$($image.Name)'." }
        }
        'FuncDiagnostic'
        {
            if ((Find-Required $state $noun @{ UniqueId = [string]$Bound['UniqueId'] }).Count -eq 0) { return }
            $tests = @($Bound['DiagTests'] | Where-Object { $_ })
            $unknown = @($tests | Where-Object { $script:DiagTestNames -notcontains $_ })
            if ($tests.Count -eq 0 -or $unknown.Count -gt 0)
            {
                Write-CALMERIAError "DiagTests must name one or more of $($script:DiagTestNames -join ', ')." 'InvalidArgument'
                return
            }
            foreach ($number in 'BlinkDuration', 'Number_of_iterations')
            {
                if ($Bound.ContainsKey($number) -and [string]$Bound[$number] -notmatch '^[1-9][0-9]*$')
                {
                    Write-CALMERIAError "$number must be a positive number." 'InvalidArgument'
                    return
                }
            }
            [pscustomobject]@{ ResultMessage = 'Diagnostic completed.'; DiagStatus = [string[]]@($tests | ForEach-Object { "${_}: Passed" }) }
        }
        'DiagnosticData'
        {
            $function = Find-Required $state $noun @{ UniqueId = [string]$Bound['UniqueId'] }
            if ($function.Count -eq 0) { return }
            $data = [ordered]@{ Function = $function[0] }
            foreach ($related in $state.PSObject.Properties)
            {
                $objects = @($related.Value | Where-Object { $_.FunctionHandle -eq $function[0].FunctionHandle })
                if ($related.Name -ne $noun -and $objects.Count -gt 0) { $data[$related.Name] = $objects }
            }
            $data | ConvertTo-Json -Depth 6 | Set-Content -LiteralPath $Bound['DiagDataFilePath']
            [pscustomobject]@{ ResultMessage = "Diagnostic data of $($Bound['UniqueId']) written to '$($Bound['DiagDataFilePath'])'." }
        }
        'PingDiagnostic'
        {
            if ((Find-Required $state $noun @{ UniqueId = [string]$Bound['UniqueId'] }).Count -eq 0) { return }
            if (-not (Test-DiagnosticAddress ([string]$Bound['IPAddress']) ([string]$Bound['IPType']))) { return }
            [pscustomobject]@{ ResultMessage = "Diagnostic of $($Bound['UniqueId']) to $($Bound['IPAddress']) completed."; DiagStatus = 'Passed' }
        }
        'Login'
        {
            if ((Find-Required $state 'QLGCiSCSI' @{ UniqueId = [string]$Bound['UniqueId'] }).Count -eq 0) { return }
            if ((Find-Required $state 'QLGCiSCSIPortal' @{ DiscoveryPortalHandle = [string]$Bound['iSCSITargetPortalHandle'] }).Count -eq 0) { return }
            $authType = if ($Bound['AuthType']) { [string]$Bound['AuthType'] } else { 'None' }
            if (@('None', 'CHAP', 'MutualCHAP') -notcontains $authType -or ($authType -ne 'None' -and (-not $Bound['ChapUsername'] -or -not $Bound['ChapPassword'])))
            {
                Write-CALMERIAError "AuthType must be None, CHAP or MutualCHAP; CHAP needs ChapUsername and ChapPassword." 'InvalidArgument'
                return
            }
            $session = @($state.$noun)[0] | Select-Object *
            $session.SessionHandle = New-Handle 'SESSION'
            $session.UniqueId = [string]$Bound['UniqueId']
            $session.TargetPortalHandle = [string]$Bound['iSCSITargetPortalHandle']
            $session.SessionState = '1'
            $state.$noun = @($state.$noun) + $session
            Write-CALMERIAState $state
            [pscustomobject]@{ ResultMessage = "Logged in; session $($session.SessionHandle)." }
        }
        'Logout'
        {
            $session = Find-Required $state $noun @{ UniqueId = [string]$Bound['UniqueId']; SessionHandle = [string]$Bound['iSCSISessionHandle'] }
            if ($session.Count -eq 0) { return }
            $session[0].SessionState = '0'
            Write-CALMERIAState $state
            [pscustomobject]@{ ResultMessage = "Session $($Bound['iSCSISessionHandle']) logged out." }
        }
        'IfaceFile'
        {
            if ((Find-Required $state 'QLGCiSCSI' @{ UniqueId = [string]$Bound['UniqueId'] }).Count -eq 0) { return }
            foreach ($address in 'IPv4Address', 'IPv6Address')
            {
                if ($Bound[$address] -and -not (Test-DiagnosticAddress ([string]$Bound[$address]) $address.Substring(0, 4))) { return }
            }
            $iface = Find-CALMERIAObject $state $noun @{ ifaceFileName = [string]$Bound['ifaceFileName'] }
            if ($iface.Count -eq 0)
            {
                $iface = @(@($state.$noun)[0] | Select-Object *)
                $iface[0].Handle = New-Handle 'IFACE'
                $state.$noun = @($state.$noun) + $iface[0]
            }
            $changes = Get-PropertyFilter $state $noun $Bound @('ResultMessage', 'Handle')
            foreach ($property in $changes.Keys) { $iface[0].$property = $changes[$property] }
            Write-CALMERIAState $state
            [pscustomobject]@{ ResultMessage = "iface file $($iface[0].ifaceFileName) saved as $($iface[0].Handle)." }
        }
        'EnumValues'
        {
            $parameter = Find-Required $state $noun @{ ndisHandle = [string]$Bound['ndisHandle']; Name = [string]$Bound['Name'] }
            if ($parameter.Count -eq 0) { return }
            if (@($parameter[0].EnumValues).Count -eq 0)
            {
                Write-CALMERIAError "$($Bound['Name']) is not an enumerated parameter." 'InvalidArgument'
                return
            }
            [pscustomobject]@{ Value = [string[]]$parameter[0].EnumValues; ValueDescription = [string[]]$parameter[0].EnumDescriptions }
        }
    }
}

#region cmdlets

$script:Cmdlets = @{}
foreach ($line in ($script:CmdletTable -split "`r?`n" | Where-Object { $_.Trim() }))
{
    $name, $kind, $target, $parameterList, $synopsis = $line -split '\s*\|\s*'
    $noun, $savedProperties = $target -split ':'
    $parameters = foreach ($parameter in ($parameterList -split ' '))
    {
        $type = if ($parameter.EndsWith('[]')) { 'string[]' } elseif ($parameter.EndsWith('?')) { 'bool' } else { 'string' }
        [pscustomobject]@{ Name = $parameter.TrimEnd('[', ']', '?'); Type = $type }
    }
    $script:Cmdlets[$name] = @{ Kind = $kind; Noun = $noun; SavedProperties = $(if ($savedProperties) { $savedProperties -split ',' }); Parameters = $parameters; Synopsis = $synopsis }
}

# The cmdlets' help is MAML (as the vendor's is), written once from the table into the temp folder.
$script:HelpFile = Join-Path ([IO.Path]::GetTempPath()) ('CALMERIAProvider-help-{0}.xml' -f (Get-Item -LiteralPath $PSCommandPath).LastWriteTimeUtc.Ticks)

Invoke-Locked {

    # The agent answers objects whose properties are real properties: one class a noun, made from the inventory.
    if (-not ('CALMERIAProvider.CALMERIAAdapter' -as [type]))
    {
        $classes = foreach ($noun in $script:Seed.PSObject.Properties)
        {
            $properties = foreach ($property in @($noun.Value)[0].PSObject.Properties)
            {
                $type = if ($property.Value -is [array]) { 'string[]' } else { 'string' }
                "public $type $($property.Name) { get; set; }"
            }
            "public class $($noun.Name) { $($properties -join ' ') public string PSComputerName { get; set; } }"
        }
        Add-Type -TypeDefinition "namespace CALMERIAProvider { $($classes -join "`n") }"
    }

    if (-not (Test-Path -LiteralPath $script:HelpFile))
    {
        $commands = foreach ($name in $script:Cmdlets.Keys)
        {
            $spec = $script:Cmdlets[$name]
            $first = $spec.Parameters[0].Name
            $example = @($script:Seed.($spec.Noun) | Where-Object { $_.$first }) | Select-Object -First 1
            $exampleValue = if ($example) { $example.$first } else { 'HOST_0' }
            $links = @(if ($script:Cmdlets.ContainsKey("Get-$($spec.Noun)") -and $name -ne "Get-$($spec.Noun)") { "Get-$($spec.Noun)" }) + 'about_CALMERIAProvider'
            $behaviour = switch ($spec.Kind)
            {
                'Get' { "Returns the $($spec.Noun) objects that match the handles given (all of them when none is given), and writes an error when none matches." }
                'Save' { "Writes the $($spec.Noun) objects that match the handles given to the XML file, and writes an error when none matches." }
                'SetXml' { "Reads the XML file (an error when it is missing, not valid XML or of another kind) and applies each of its items to the $($spec.Noun) object it names." }
                'Set' { "Changes the given settings of the $($spec.Noun) object named by $first." }
                'Add' { "Adds a $($spec.Noun) object made from the values given, after checking the handles it refers to." }
                'Remove' { "Removes the $($spec.Noun) objects that match all the values given, and writes an error when none matches." }
                default { "Works on the $($spec.Noun) objects of the host named by the parameters, and checks its input first." }
            }
            $parameters = foreach ($parameter in @($spec.Parameters) + [pscustomobject]@{ Name = 'CimSession'; Type = 'CimSession' })
            {
                "<command:parameter required=`"false`" position=`"named`"><maml:name>$($parameter.Name)</maml:name><command:parameterValue required=`"true`">$($parameter.Type)</command:parameterValue></command:parameter>"
            }
            $text = [Security.SecurityElement]::Escape("$($spec.Synopsis) $behaviour With -CimSession it works on the host of that CIM session.")
            @"
<command:command xmlns:maml="http://schemas.microsoft.com/maml/2004/10" xmlns:command="http://schemas.microsoft.com/maml/dev/command/2004/10" xmlns:dev="http://schemas.microsoft.com/maml/dev/2004/10">
<command:details><command:name>$name</command:name><maml:description><maml:para>$($spec.Synopsis)</maml:para></maml:description></command:details>
<maml:description><maml:para>$text</maml:para></maml:description>
<command:syntax><command:syntaxItem><maml:name>$name</maml:name>$($parameters -join '')</command:syntaxItem></command:syntax>
<command:examples><command:example><maml:title>-------------------------- EXAMPLE 1 --------------------------</maml:title><dev:code>$name -$first $exampleValue</dev:code><dev:remarks><maml:para>Runs $name for the $first $exampleValue of the inventory.</maml:para></dev:remarks></command:example></command:examples>
<command:relatedLinks>$(($links | ForEach-Object { "<maml:navigationLink><maml:linkText>$_</maml:linkText><maml:uri></maml:uri></maml:navigationLink>" }) -join '')</command:relatedLinks>
</command:command>
"@
        }
        $partFile = "$($script:HelpFile).$([guid]::NewGuid()).part"
        Set-Content -LiteralPath $partFile -Value "<?xml version=`"1.0`" encoding=`"utf-8`"?>`n<helpItems schema=`"maml`" xmlns=`"http://msh`">`n$($commands -join "`n")`n</helpItems>"
        Move-Item -LiteralPath $partFile -Destination $script:HelpFile -Force
    }
}

foreach ($name in $script:Cmdlets.Keys)
{
    $spec = $script:Cmdlets[$name]
    $advanced = @($spec.Parameters | Where-Object { $_.Type -eq 'string[]' }).Count -gt 0
    $declarations = @($spec.Parameters | ForEach-Object { "[$($_.Type)]`$$($_.Name)" }) + '$CimSession'
    if ($advanced) { $declarations += '[Parameter(ValueFromRemainingArguments = $true)]$RemainingArguments' }
    $body = @"
# .EXTERNALHELP $($script:HelpFile)
$(if ($advanced) { '[CmdletBinding(PositionalBinding = $false)]' })
param($($declarations -join ', '))
`$bound = `$PSBoundParameters
Invoke-Locked { Invoke-CALMERIACmdlet -Name '$name' -Bound `$bound }
"@
    Set-Item -Path "function:script:$name" -Value $ExecutionContext.SessionState.Module.NewBoundScriptBlock([scriptblock]::Create($body))
}

Export-ModuleMember -Function @($script:Cmdlets.Keys)

#endregion
