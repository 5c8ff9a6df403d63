# Stand-in module for Get-Service (see ServiceControlManager.psm1).
@{
    RootModule        = 'ServiceControlManager.psm1'
    ModuleVersion     = '1.0.0'
    GUID              = '8e1d4b6a-2c5f-4f0e-a7b3-6d9c0e2f1a48'
    Description       = 'Stand-in for Get-Service, reading the services of the sc stand-in.'
    FunctionsToExport = @('Get-Service')
    CmdletsToExport   = @()
    VariablesToExport = @()
    AliasesToExport   = @()
}
