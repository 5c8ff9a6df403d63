# Stand-in for the CimCmdlets module manifest (see CimCmdlets.psm1).
@{
    RootModule        = 'CimCmdlets.psm1'
    ModuleVersion     = '1.0.0'
    GUID              = '0f5b7c2d-3a41-4e8f-b6d2-9c1a7e4f2b63'
    Description       = 'Stand-in for New-CimSessionOption and New-CimSession.'
    FunctionsToExport = @('New-CimSessionOption', 'New-CimSession')
    CmdletsToExport   = @()
    VariablesToExport = @()
    AliasesToExport   = @()
}
