# Stand-in for the Exchange 2010 and 2013 management snap-in: the same module as the Admin one.
@{
    RootModule = '../Microsoft.Exchange.Management.PowerShell.Admin/Microsoft.Exchange.Management.PowerShell.Admin.psm1'
    ModuleVersion = '14.3.0'
    GUID = '5c2d8e1a-7f34-4b9e-8d61-2a9c0e4b3f58'
    FunctionsToExport = @('Add-PSSnapin', 'Get-ExchangeServer', 'Get-StorageGroup', 'New-StorageGroup', 'Get-MailboxDatabase',
        'Get-PublicFolderDatabase', 'New-MailboxDatabase', 'Mount-Database', 'Dismount-Database', 'Set-MailboxDatabase',
        'Set-PublicFolderDatabase', 'Get-User', 'Get-Mailbox', 'New-Mailbox', 'Set-User', 'Add-MailboxPermission',
        'Remove-MailboxPermission', 'Get-EmailAddressPolicy', 'Update-EmailAddressPolicy', 'Get-AddressList',
        'Update-AddressList', 'Get-GlobalAddressList', 'Update-GlobalAddressList')
    CmdletsToExport = @()
    VariablesToExport = @()
    AliasesToExport = @()
}
