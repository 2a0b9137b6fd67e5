# Stand-in for the Exchange 2007 management snap-in: see the .psm1 beside this file.
@{
    RootModule = 'Microsoft.Exchange.Management.PowerShell.Admin.psm1'
    ModuleVersion = '8.3.0'
    GUID = '0b6f3a57-4d0e-4c47-9a43-1f6c8e2f7d21'
    FunctionsToExport = @('Add-PSSnapin', 'Get-ExchangeServer', 'Get-StorageGroup', 'New-StorageGroup', 'Get-MailboxDatabase',
        'Get-PublicFolderDatabase', 'New-MailboxDatabase', 'Mount-Database', 'Dismount-Database', 'Set-MailboxDatabase',
        'Set-PublicFolderDatabase', 'Get-User', 'Get-Mailbox', 'New-Mailbox', 'Set-User', 'Add-MailboxPermission',
        'Remove-MailboxPermission', 'Get-EmailAddressPolicy', 'Update-EmailAddressPolicy', 'Get-AddressList',
        'Update-AddressList', 'Get-GlobalAddressList', 'Update-GlobalAddressList')
    CmdletsToExport = @()
    VariablesToExport = @()
    AliasesToExport = @()
}
