<#
    Stand-in for Get-Service (Windows' service control manager) off Windows: reads the services that the
    sc stand-in (stubs/bin/sc) records in $env:SERVICE_CONTROL_STATE (default: service-control-state.tsv
    in the temp folder).
#>

function Get-Service
{
    param([string[]]$Name)

    $state = if ($env:SERVICE_CONTROL_STATE) { $env:SERVICE_CONTROL_STATE } else { Join-Path ([IO.Path]::GetTempPath()) 'service-control-state.tsv' }
    $services = if (Test-Path -LiteralPath $state) { @(Get-Content -LiteralPath $state | Where-Object { $_ }) } else { @() }
    $services = foreach ($line in $services)
    {
        $fields = $line -split "`t"
        [pscustomobject]@{ Name = $fields[0]; DisplayName = $fields[0]; BinaryPathName = $fields[1]; StartType = $fields[2]; Status = $fields[3]; Description = $fields[4] }
    }
    if (-not $Name) { return $services }
    foreach ($serviceName in $Name)
    {
        $found = @($services | Where-Object { $_.Name -like $serviceName })
        if ($found.Count -eq 0)
        {
            Write-Error -Message "Cannot find any service with service name '$serviceName'." -Category ObjectNotFound -TargetObject $serviceName
        }
        $found
    }
}
