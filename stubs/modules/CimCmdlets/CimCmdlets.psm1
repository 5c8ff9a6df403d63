<#
    Stand-in for New-CimSessionOption and New-CimSession of the CimCmdlets module, which is Windows-only.
    A session here connects to nothing: it records the machine and the options it was made with, and the
    CALMERIAProvider stand-in answers for that machine (PSComputerName) when a cmdlet gets -CimSession.
#>

function New-CimSessionOption
{
    param([switch]$UseSsl, [switch]$SkipCACheck, [switch]$SkipCNCheck, [switch]$SkipRevocationCheck)

    [pscustomobject]@{
        UseSsl              = $UseSsl.IsPresent
        SkipCACheck         = $SkipCACheck.IsPresent
        SkipCNCheck         = $SkipCNCheck.IsPresent
        SkipRevocationCheck = $SkipRevocationCheck.IsPresent
    }
}

function New-CimSession
{
    param([string[]]$ComputerName, [uint32]$Port, [pscredential]$Credential, [uint32]$OperationTimeoutSec, $SessionOption)

    if (-not $ComputerName)
    {
        Write-Error -Message 'New-CimSession needs a ComputerName.' -Category InvalidArgument
        return
    }
    foreach ($computer in $ComputerName)
    {
        [pscustomobject]@{
            InstanceId          = [guid]::NewGuid()
            ComputerName        = $computer
            Protocol            = 'WSMAN'
            Port                = $Port
            UserName            = $Credential.UserName
            OperationTimeoutSec = $OperationTimeoutSec
            SessionOption       = $SessionOption
        }
    }
}
