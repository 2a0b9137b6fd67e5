# Stand-in for the Exchange Management Shell, written for this repository. It is not Microsoft's
# code: Exchange is a host program that can't be had here, so this module gives the library's
# hosted runspaces the cmdlets they call, with the parameters they pass, over a small organisation
# kept in one JSON file. The file's path is in the EXCHANGE_STUB_STATE environment variable; when
# the file does not exist yet, it starts from exchange-seed.json beside this folder. The server is
# this machine, named by its DNS host name. Put the stubs/ folder on PSModulePath to use it.

$script:SeedPath = Join-Path (Split-Path $PSScriptRoot -Parent) 'exchange-seed.json'

# Properties that the library's Select lists name on storage groups and databases.
$script:StoreProperties = @('LogFolderPath', 'SystemFolderPath', 'CircularLoggingEnabled', 'ZeroDatabasePages',
    'LogFilePrefix', 'LogFileSize', 'RecoveryEnabled', 'OnlineDefragEnabled', 'IndexCheckingEnabled',
    'EventLogSourceID', 'LogCheckpointDepth', 'CommitDefault', 'DatabaseExtensionSize', 'PageFragment',
    'PageTempDBMinimum', 'Server', 'ServerName', 'CopyLogFolderPath', 'CopySystemFolderPath', 'Recovery', 'Name',
    'Replicated', 'HasLocalCopy', 'CanEnableLocalCopy', 'CanRunDefaultUpdate', 'CanRunRestore', 'StandbyMachines',
    'AdminDisplayName', 'ExchangeVersion', 'DistinguishedName', 'Identity', 'Guid', 'ObjectCategory', 'ObjectClass',
    'WhenChanged', 'WhenCreated', 'OriginatingServer', 'IsValid', 'PublicFolderDatabase')
$script:DatabaseProperties = $script:StoreProperties + @('StorageGroup', 'Mounted', 'EdbFilePath', 'AllowFileRestore')

# User attributes that Set-User and New-Mailbox store, and that Get-User and Get-Mailbox return.
$script:UserProperties = @('FirstName', 'Initials', 'LastName', 'DisplayName', 'SamAccountName', 'UserPrincipalName',
    'AssistantName', 'City', 'Company', 'CountryOrRegion', 'Department', 'Fax', 'HomePhone', 'Manager',
    'MobilePhone', 'Notes', 'Office', 'OtherFax', 'OtherTelephone', 'Pager', 'OtherHomePhone', 'Phone',
    'PhoneticDisplayName', 'PostalCode', 'PostOfficeBox', 'SimpleDisplayName', 'StateOrProvince', 'StreetAddress',
    'TelephoneAssistant', 'Title', 'UMDialPlan', 'UMDtmfMap', 'WebPage')
$script:MailboxProperties = @('Alias', 'Database', 'EmailAddresses', 'PrimarySmtpAddress', 'RecipientTypeDetails',
    'ActiveSyncMailboxPolicy', 'ManagedFolderMailboxPolicy', 'LinkedMasterAccount', 'ResetPasswordOnNextLogon')

function Get-HostName
{
    [System.Net.Dns]::GetHostName()
}

function Read-State
{
    $path = $env:EXCHANGE_STUB_STATE
    if (-not $path) { throw 'EXCHANGE_STUB_STATE does not name the state file.' }
    if (-not (Test-Path -LiteralPath $path)) { $path = $script:SeedPath }
    Get-Content -LiteralPath $path -Raw | ConvertFrom-Json -AsHashtable
}

function Save-State($State)
{
    $State | ConvertTo-Json -Depth 10 | Set-Content -LiteralPath $env:EXCHANGE_STUB_STATE
}

# Returns the one record whose identities include $Identity, without regard to case, or throws.
function Find-Record($Records, [string]$Identity, [string]$Kind, [scriptblock]$IdentitiesOf)
{
    foreach ($record in $Records)
    {
        if ((& $IdentitiesOf $record) -contains $Identity) { return $record }
    }
    throw "The $Kind '$Identity' was not found on '$(Get-HostName)'."
}

function Test-Unused($Records, [string]$Name, [string]$Kind)
{
    if (@($Records | Where-Object { $_.Name -eq $Name }).Count -gt 0) { throw "The $Kind name '$Name' is already in use." }
}

function Assert-Server([string]$Server)
{
    if ($Server -ne (Get-HostName)) { throw "The server '$Server' was not found." }
}

# Like the real objects, the string form of each result is its identity. It is kept by a compiled
# type, since the library reads it after the runspace has closed, when no script can run.
if (-not ('ExchangeStubIdentity' -as [type]))
{
    Add-Type -TypeDefinition @'
public sealed class ExchangeStubIdentity
{
    private readonly string identity;
    public ExchangeStubIdentity(string identity) { this.identity = identity; }
    public override string ToString() { return identity; }
}
'@
}

function New-ResultObject($Record, [string[]]$Properties, [hashtable]$Computed)
{
    $values = [ordered]@{}
    foreach ($name in $Properties) { $values[$name] = $Record[$name] }
    foreach ($name in $Computed.Keys) { $values[$name] = $Computed[$name] }
    $result = [psobject]::new([ExchangeStubIdentity]::new([string]$values.Identity))
    foreach ($name in $values.Keys) { $result.PSObject.Properties.Add([psnoteproperty]::new($name, $values[$name])) }
    $result
}

# A storage group or database with no Server value is on this machine; one with a Server value
# belongs to another server of the organisation.
function Get-RecordServer($Record)
{
    if ($Record.Server) { $Record.Server } else { Get-HostName }
}

function Select-OnServer($Records, [string]$Server)
{
    if ($Server) { @($Records | Where-Object { (Get-RecordServer $_) -eq $Server }) } else { @($Records) }
}

function Get-GroupIdentities($Group) { @($Group.Name, "$(Get-RecordServer $Group)\$($Group.Name)") }

# The last form is the one that the database reports as its identity.
function Get-DatabaseIdentities($Database)
{
    if ($Database.StorageGroup)
    {
        @($Database.Name, "$($Database.StorageGroup)\$($Database.Name)", "$(Get-RecordServer $Database)\$($Database.StorageGroup)\$($Database.Name)")
    }
    else { @("$(Get-RecordServer $Database)\$($Database.Name)", $Database.Name) }
}

function Get-UserIdentity($User) { "$($User.OrganizationalUnit)/$($User.Name)" }

function Get-UserIdentities($User) { @($User.Name, (Get-UserIdentity $User), $User.Alias) }

# A user has a mailbox when it has an alias.
function Get-MailboxRecords($State) { @($State.Users | Where-Object { $_.Alias }) }

# As the real Get cmdlets do, an identity that matches no user or several is a non-terminating
# error, and nothing is returned.
function Select-User($Users, [string]$Identity, [string]$Kind)
{
    $found = @($Users | Where-Object { (Get-UserIdentities $_) -contains $Identity })
    if ($found.Count -eq 1) { return $found }
    Write-Error "The $Kind '$Identity' matches $($found.Count) entries on '$(Get-HostName)'."
}

function Find-Mailbox($State, [string]$Identity)
{
    Find-Record (Get-MailboxRecords $State) $Identity 'mailbox' ${function:Get-UserIdentities}
}

function ConvertTo-GroupObject($Group)
{
    $hostName = Get-RecordServer $Group
    New-ResultObject $Group $script:StoreProperties @{ Identity = "$hostName\$($Group.Name)"; Server = $hostName;
        ServerName = $hostName; OriginatingServer = $hostName; IsValid = $true }
}

function ConvertTo-DatabaseObject($Database, [bool]$Status)
{
    $hostName = Get-RecordServer $Database
    $identity = (Get-DatabaseIdentities $Database)[-1]
    $mounted = $null
    if ($Status) { $mounted = [bool]$Database.Mounted }
    New-ResultObject $Database $script:DatabaseProperties @{ Identity = $identity; Server = $hostName;
        ServerName = $hostName; OriginatingServer = $hostName; IsValid = $true; Mounted = $mounted }
}

function ConvertTo-UserObject($User, [bool]$Mailbox)
{
    $properties = $script:UserProperties
    $recipientType = 'User'
    if ($User.Alias) { $recipientType = 'UserMailbox' }
    if ($Mailbox) { $properties = $properties + $script:MailboxProperties }
    New-ResultObject $User $properties @{ Name = $User.Name; Identity = (Get-UserIdentity $User);
        OrganizationalUnit = $User.OrganizationalUnit; RecipientType = $recipientType }
}

function Get-Databases($State, [string]$Kind)
{
    if ($Kind -eq 'public folder database') { $State.PublicFolderDatabases } else { $State.MailboxDatabases }
}

function Get-DatabaseOutput([string]$Kind, [string]$Identity, $StorageGroup, [string]$Server, [bool]$Status)
{
    $state = Read-State
    $databases = Select-OnServer (Get-Databases $state $Kind) $Server
    if ($StorageGroup)
    {
        $group = Find-Record $state.StorageGroups ([string]$StorageGroup.Identity) 'storage group' ${function:Get-GroupIdentities}
        $databases = @($databases | Where-Object { $_.StorageGroup -eq $group.Name })
    }
    if ($Identity) { $databases = @(Find-Record $databases $Identity $Kind ${function:Get-DatabaseIdentities}) }
    foreach ($database in $databases) { ConvertTo-DatabaseObject $database $Status }
}

function Set-DatabaseValue([string]$Kind, [string]$Identity, [string]$Name, $Value)
{
    $state = Read-State
    $database = Find-Record (Get-Databases $state $Kind) $Identity $Kind ${function:Get-DatabaseIdentities}
    $database[$Name] = $Value
    Save-State $state
}

function Find-AnyDatabase($State, [string]$Identity)
{
    Find-Record (@($State.MailboxDatabases) + @($State.PublicFolderDatabases)) $Identity 'database' ${function:Get-DatabaseIdentities}
}

function Get-PipedName($Identity)
{
    if ($Identity -is [string]) { $Identity } else { [string]$Identity.Name }
}

# Address lists and global address lists hold every recipient that has a mailbox once updated.
function Update-RecipientList([string]$Key, [string]$Kind, $Identity)
{
    $state = Read-State
    $list = Find-Record $state[$Key] (Get-PipedName $Identity) $Kind { param($l) @($l.Name, "\$($l.Name)") }
    $list.Members = @(Get-MailboxRecords $state | ForEach-Object { Get-UserIdentity $_ } | Sort-Object)
    $list.RecipientFilterApplied = $true
    Save-State $state
}

function Get-ListOutput([string]$Key)
{
    foreach ($list in (Read-State)[$Key])
    {
        New-ResultObject $list @('Name', 'RecipientFilterApplied') @{ Identity = "\$($list.Name)" }
    }
}

function Add-PSSnapin
{
    [CmdletBinding()]
    param([Parameter(Mandatory = $true, Position = 0)] [string[]] $Name)
    # The snap-ins are the modules of the same names; an unknown name is a non-terminating error.
    Import-Module -Name $Name -Global
}

function Get-ExchangeServer
{
    [CmdletBinding()]
    param([Parameter(Position = 0)] [string] $Identity, [switch] $Status)
    if ($Identity) { Assert-Server $Identity }
    $state = Read-State
    $hostName = Get-HostName
    New-ResultObject $state.Server @('AdminDisplayVersion', 'Domain') @{ Name = $hostName; Identity = $hostName }
}

function Get-StorageGroup
{
    [CmdletBinding()]
    param([Parameter(Position = 0)] [string] $Identity, [string] $Server)
    $groups = Select-OnServer (Read-State).StorageGroups $Server
    if ($Identity) { $groups = @(Find-Record $groups $Identity 'storage group' ${function:Get-GroupIdentities}) }
    foreach ($group in $groups) { ConvertTo-GroupObject $group }
}

function New-StorageGroup
{
    [CmdletBinding()]
    param(
        [Parameter(Mandatory = $true)] [string] $Name,
        [Parameter(Mandatory = $true)] [string] $Server,
        [string] $LogFolderPath)
    Assert-Server $Server
    $state = Read-State
    Test-Unused $state.StorageGroups $Name 'storage group'
    if (-not $LogFolderPath) { $LogFolderPath = "C:\Program Files\Microsoft\Exchange Server\Mailbox\$Name" }
    $group = [ordered]@{ Name = $Name; LogFolderPath = $LogFolderPath; SystemFolderPath = $LogFolderPath;
        CircularLoggingEnabled = $false; Recovery = $false; Guid = [string][guid]::NewGuid(); WhenCreated = [datetime]::Now }
    $state.StorageGroups = @($state.StorageGroups) + $group
    Save-State $state
    ConvertTo-GroupObject $group
}

function Get-MailboxDatabase
{
    [CmdletBinding()]
    param(
        [Parameter(Position = 0)] [string] $Identity,
        [Parameter(ValueFromPipeline = $true)] $StorageGroup,
        [string] $Server,
        [switch] $Status)
    process { Get-DatabaseOutput 'mailbox database' $Identity $StorageGroup $Server $Status }
}

function Get-PublicFolderDatabase
{
    [CmdletBinding()]
    param(
        [Parameter(Position = 0)] [string] $Identity,
        [Parameter(ValueFromPipeline = $true)] $StorageGroup,
        [string] $Server,
        [switch] $Status)
    process { Get-DatabaseOutput 'public folder database' $Identity $StorageGroup $Server $Status }
}

function New-MailboxDatabase
{
    [CmdletBinding(DefaultParameterSetName = 'StorageGroup')]
    param(
        [Parameter(Mandatory = $true)] [string] $Name,
        [Parameter(Mandatory = $true, ParameterSetName = 'StorageGroup')] [string] $StorageGroup,
        [Parameter(Mandatory = $true, ParameterSetName = 'Server')] [string] $Server,
        [Parameter(ParameterSetName = 'Server')] [string] $EdbFilePath,
        [Parameter(ParameterSetName = 'Server')] [string] $LogFolderPath)
    $state = Read-State
    Test-Unused (@($state.MailboxDatabases) + @($state.PublicFolderDatabases)) $Name 'database'
    $database = [ordered]@{ Name = $Name; Mounted = $false; AllowFileRestore = $false; Guid = [string][guid]::NewGuid();
        WhenCreated = [datetime]::Now }
    if ($PSCmdlet.ParameterSetName -eq 'StorageGroup')
    {
        $group = Find-Record $state.StorageGroups $StorageGroup 'storage group' ${function:Get-GroupIdentities}
        $database.StorageGroup = $group.Name
        $database.LogFolderPath = $group.LogFolderPath
        $database.EdbFilePath = "$($group.SystemFolderPath)\$Name.edb"
    }
    else
    {
        Assert-Server $Server
        if (-not $LogFolderPath) { $LogFolderPath = "C:\Program Files\Microsoft\Exchange Server\V14\Mailbox\$Name" }
        if (-not $EdbFilePath) { $EdbFilePath = "$LogFolderPath\$Name.edb" }
        $database.LogFolderPath = $LogFolderPath
        $database.EdbFilePath = $EdbFilePath
    }
    $state.MailboxDatabases = @($state.MailboxDatabases) + $database
    Save-State $state
    ConvertTo-DatabaseObject $database $false
}

function Mount-Database
{
    [CmdletBinding()]
    param([Parameter(Mandatory = $true, Position = 0)] [string] $Identity)
    $state = Read-State
    (Find-AnyDatabase $state $Identity).Mounted = $true
    Save-State $state
}

function Dismount-Database
{
    [CmdletBinding(SupportsShouldProcess = $true, ConfirmImpact = 'High')]
    param([Parameter(Mandatory = $true, Position = 0)] [string] $Identity)
    $state = Read-State
    $database = Find-AnyDatabase $state $Identity
    if ($PSCmdlet.ShouldProcess($Identity, 'Dismount-Database'))
    {
        $database.Mounted = $false
        Save-State $state
    }
}

function Set-MailboxDatabase
{
    [CmdletBinding()]
    param([Parameter(Mandatory = $true, Position = 0)] [string] $Identity, [bool] $AllowFileRestore)
    Set-DatabaseValue 'mailbox database' $Identity 'AllowFileRestore' $AllowFileRestore
}

function Set-PublicFolderDatabase
{
    [CmdletBinding()]
    param([Parameter(Mandatory = $true, Position = 0)] [string] $Identity, [bool] $AllowFileRestore)
    Set-DatabaseValue 'public folder database' $Identity 'AllowFileRestore' $AllowFileRestore
}

function Get-User
{
    [CmdletBinding()]
    param([Parameter(Position = 0)] [string] $Identity)
    $users = @((Read-State).Users)
    if ($Identity) { $users = @(Select-User $users $Identity 'user') }
    foreach ($user in $users) { ConvertTo-UserObject $user $false }
}

function Get-Mailbox
{
    [CmdletBinding()]
    param([Parameter(Position = 0)] [string] $Identity)
    $mailboxes = Get-MailboxRecords (Read-State)
    if ($Identity) { $mailboxes = @(Select-User $mailboxes $Identity 'mailbox') }
    foreach ($mailbox in $mailboxes) { ConvertTo-UserObject $mailbox $true }
}

function New-Mailbox
{
    [CmdletBinding(SupportsShouldProcess = $true)]
    param(
        [Parameter(Mandatory = $true)] [string] $Name,
        [Parameter(Mandatory = $true)] [securestring] $Password,
        [string] $Alias, [string] $Database, [string] $DisplayName, [string] $UserPrincipalName,
        [switch] $Equipment, [switch] $Room, [switch] $Shared, [string] $LinkedDomainController,
        [string] $LinkedMasterAccount, [pscredential] $LinkedCredential, [string] $ActiveSyncMailboxPolicy,
        [string] $DomainController, [string] $FirstName, [string] $Initials, [string] $LastName,
        [string] $ManagedFolderMailboxPolicy, [switch] $ManagedFolderMailboxPolicyAllowed,
        [string] $OrganizationalUnit, [bool] $ResetPasswordOnNextLogon, [string] $SamAccountName,
        [object] $TemplateInstance, [string] $UseRusServer)
    $state = Read-State
    Test-Unused $state.Users $Name 'user'
    $databaseRecord = @($state.MailboxDatabases)[0]
    if ($Database) { $databaseRecord = Find-Record $state.MailboxDatabases $Database 'mailbox database' ${function:Get-DatabaseIdentities} }
    if (-not $databaseRecord) { throw 'No mailbox database exists to hold the mailbox.' }
    if (-not $Alias) { $Alias = $Name -replace '[^A-Za-z0-9]', '' }
    if (-not $OrganizationalUnit) { $OrganizationalUnit = "$($state.Server.Domain)/Users" }
    $address = "$Alias@$($state.Server.Domain)"
    $type = 'UserMailbox'
    if ($Room) { $type = 'RoomMailbox' } elseif ($Equipment) { $type = 'EquipmentMailbox' } elseif ($Shared) { $type = 'SharedMailbox' }
    $user = [ordered]@{ Name = $Name; OrganizationalUnit = $OrganizationalUnit; Alias = $Alias;
        Database = $databaseRecord.Name; DisplayName = $Name; SamAccountName = $Alias; UserPrincipalName = $address;
        EmailAddresses = @("SMTP:$address"); PrimarySmtpAddress = $address; RecipientTypeDetails = $type;
        ResetPasswordOnNextLogon = $ResetPasswordOnNextLogon; Permissions = @() }
    foreach ($key in @('DisplayName', 'UserPrincipalName', 'SamAccountName', 'FirstName', 'Initials', 'LastName',
        'LinkedMasterAccount', 'ActiveSyncMailboxPolicy', 'ManagedFolderMailboxPolicy'))
    {
        if ($PSBoundParameters.ContainsKey($key)) { $user[$key] = $PSBoundParameters[$key] }
    }
    if ($PSCmdlet.ShouldProcess($Name, 'New-Mailbox'))
    {
        $state.Users = @($state.Users) + $user
        Save-State $state
        ConvertTo-UserObject $user $true
    }
}

function Set-User
{
    [CmdletBinding(SupportsShouldProcess = $true)]
    param(
        [Parameter(Mandatory = $true, Position = 0)] [string] $Identity,
        [string] $AssistantName, [string] $City, [string] $Company, [string] $CountryOrRegion, [bool] $CreateDTMFMap,
        [string] $Department, [string] $DisplayName, [string] $DomainController, [string] $Fax, [string] $FirstName,
        [string] $HomePhone, [switch] $IgnoreDefaultScope, [string] $Initials, [object] $Instance,
        [string] $LastName, [string] $Manager, [string] $MobilePhone, [string] $Name, [string] $Notes,
        [string] $Office, [string] $OtherFax, [string] $OtherTelephone, [string] $Pager, [string] $OtherHomePhone,
        [string] $Phone, [string] $PhoneticDisplayName, [string] $PostalCode, [string] $PostOfficeBox,
        [string] $SamAccountName, [string] $SimpleDisplayName, [string] $StateOrProvince, [string] $StreetAddress,
        [string] $TelephoneAssistant, [string] $Title, [string] $UMDialPlan, [string] $UserPrincipalName,
        [string] $UMDtmfMap, [string] $UseRusServer, [string] $WebPage)
    $state = Read-State
    $user = Find-Record $state.Users $Identity 'user' ${function:Get-UserIdentities}
    if ($Manager) { $Manager = Get-UserIdentity (Find-Record $state.Users $Manager 'user' ${function:Get-UserIdentities}) }
    if ($Name -and $Name -ne $user.Name) { Test-Unused $state.Users $Name 'user' }
    foreach ($key in $script:UserProperties + @('Name'))
    {
        if ($PSBoundParameters.ContainsKey($key)) { $user[$key] = (Get-Variable -Name $key -ValueOnly) }
    }
    if ($PSCmdlet.ShouldProcess($Identity, 'Set-User')) { Save-State $state }
}

function Add-MailboxPermission
{
    [CmdletBinding()]
    param(
        [Parameter(Mandatory = $true, Position = 0)] [string] $Identity,
        [Parameter(Mandatory = $true)] [string] $User,
        [Parameter(Mandatory = $true)] [string[]] $AccessRights,
        [switch] $Deny,
        [string] $InheritanceType = 'All')
    $state = Read-State
    $mailbox = Find-Mailbox $state $Identity
    if (@($state.Users | Where-Object { $_.Name -eq $User }).Count + @($state.Groups | Where-Object { $_ -eq $User }).Count -eq 0)
    {
        throw "The user or group '$User' was not found."
    }
    foreach ($entry in $mailbox.Permissions)
    {
        if ($entry.User -eq $User -and $entry.Deny -eq [bool]$Deny -and -not (Compare-Object $entry.AccessRights $AccessRights)) { return }
    }
    $mailbox.Permissions = @($mailbox.Permissions) + [ordered]@{ User = $User; AccessRights = $AccessRights;
        Deny = [bool]$Deny; InheritanceType = $InheritanceType }
    Save-State $state
}

function Remove-MailboxPermission
{
    [CmdletBinding(SupportsShouldProcess = $true, ConfirmImpact = 'High')]
    param(
        [Parameter(Mandatory = $true, Position = 0)] [string] $Identity,
        [Parameter(Mandatory = $true)] [string] $User,
        [Parameter(Mandatory = $true)] [string[]] $AccessRights,
        [switch] $Deny,
        [string] $InheritanceType = 'All')
    $state = Read-State
    $mailbox = Find-Mailbox $state $Identity
    $kept = @($mailbox.Permissions | Where-Object {
        -not ($_.User -eq $User -and $_.Deny -eq [bool]$Deny -and @($_.AccessRights | Where-Object { $AccessRights -contains $_ }).Count) })
    if ($kept.Count -eq @($mailbox.Permissions).Count)
    {
        # As the real cmdlet does, a missing entry is only a warning.
        Write-Warning "The access control entry for '$User' does not exist on '$Identity'."
        return
    }
    if ($PSCmdlet.ShouldProcess($Identity, 'Remove-MailboxPermission'))
    {
        $mailbox.Permissions = $kept
        Save-State $state
    }
}

function Get-EmailAddressPolicy
{
    [CmdletBinding()]
    param()
    foreach ($policy in (Read-State).EmailAddressPolicies)
    {
        New-ResultObject $policy @('Name', 'EnabledPrimarySMTPAddressTemplate', 'RecipientFilterApplied') @{ Identity = $policy.Name }
    }
}

function Update-EmailAddressPolicy
{
    [CmdletBinding()]
    param([Parameter(Mandatory = $true, Position = 0, ValueFromPipeline = $true)] $Identity)
    process
    {
        $state = Read-State
        $policy = Find-Record $state.EmailAddressPolicies (Get-PipedName $Identity) 'email address policy' { param($p) @($p.Name) }
        # The template names the primary address: %m is the alias, %g the first name, %s the last
        # name; a template that starts with @ is the alias at that domain.
        $template = $policy.EnabledPrimarySMTPAddressTemplate -replace '^SMTP:', ''
        foreach ($user in (Get-MailboxRecords $state))
        {
            $address = $template
            if ($address.StartsWith('@')) { $address = $user.Alias + $address }
            $address = $address.Replace('%m', $user.Alias).Replace('%g', [string]$user.FirstName).Replace('%s', [string]$user.LastName)
            $others = @($user.EmailAddresses | Where-Object { $_ -ne "smtp:$address" } | ForEach-Object { $_ -creplace '^SMTP:', 'smtp:' })
            $user.EmailAddresses = @("SMTP:$address") + $others
            $user.PrimarySmtpAddress = $address
        }
        $policy.RecipientFilterApplied = $true
        Save-State $state
    }
}

function Get-AddressList
{
    [CmdletBinding()]
    param()
    Get-ListOutput 'AddressLists'
}

function Update-AddressList
{
    [CmdletBinding()]
    param([Parameter(Mandatory = $true, Position = 0, ValueFromPipeline = $true)] $Identity)
    process { Update-RecipientList 'AddressLists' 'address list' $Identity }
}

function Get-GlobalAddressList
{
    [CmdletBinding()]
    param()
    Get-ListOutput 'GlobalAddressLists'
}

function Update-GlobalAddressList
{
    [CmdletBinding()]
    param([Parameter(Mandatory = $true, Position = 0, ValueFromPipeline = $true)] $Identity)
    process { Update-RecipientList 'GlobalAddressLists' 'global address list' $Identity }
}
