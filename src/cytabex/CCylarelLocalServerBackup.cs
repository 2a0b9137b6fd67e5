/*
 * Reads and changes Exchange configuration on the local machine by building PowerShell script text
 * and running it in a fresh runspace for each query. Each script loads an Exchange snap-in on its
 * first line. isExchangeServer2010 picks which snap-in by reading subkey names under two registry
 * keys, and most methods call it again on every use. The reading methods turn cmdlet output into
 * XML-like text: GetServerDetailData returns a Server element with its databases or storage groups
 * as a string, and GetUserAccountInformation and GetMailboxInformation write user elements to a
 * file. The changing methods mount and dismount databases, create storage groups, databases and
 * mailboxes, apply XML attribute files to new-mailbox and Set-User, and set mailbox permissions
 * and restore flags. Every name and path placed into script text passes through QuotePowerShell,
 * while the XML-driven methods pass values as Command parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using System.Runtime.InteropServices;
using System.Text;
using System.Net;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Xml;
using Microsoft.Win32;

namespace cytabex
{
    /// <summary>
    /// Exposed to COM under this GUID and ProgId. With ClassInterfaceType.None no class interface
    /// is generated, so COM clients reach the members only through the interfaces the class
    /// implements, here IIxneZa. The class has no fields, so every call reads the host name, the
    /// registry and Exchange afresh and calls don't depend on one another.
    /// </summary>
    [Guid("98F6FBE0-C400-457a-B72C-DEDE2222C46D")]
    [ComVisible(true)]
    [ProgId("cytabex")]
    [ClassInterface(ClassInterfaceType.None)]
    public class CCylarelLocalServerBackup :IIxneZa
    {
        /// <summary>
        /// Used for exchange server 2010 code..
        /// </summary>
        /// <returns>The server details information.</returns>
        private string GetServerDetailData2010()
        {
            // Builds one string in strAttribute and returns it. strNodeType holds each fragment
            // before it is appended, and strLogPath holds the current property value. strLogInfo
            // gathers a parallel text form of the same values. Unlike GetServerDetailData's older
            // path, there are no storage groups here: each database becomes a Database element
            // directly under Server.
            string strAttribute = "", strErrorInfo = "", strDatabaseName = "", strLogPath = "", strLogInfo = "", strNodeType = "";
            // The verbatim string holds a real line break, so the snap-in load and
            // Get-MailboxDataBase are separate statements. The -Server argument appended next
            // lands on the second line, giving Get-MailboxDataBase -Server 'HOST'.
            string script = @"Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue
Get-MailboxDataBase";
            // Dns.GetHostName gives the local machine's host name. It is used twice: as the
            // -Server filter and as the Name of the Server element.
            string strMachineName = Dns.GetHostName();
            script += " -Server " + QuotePowerShell(strMachineName);
            // GetServerVersion runs before the try block and catches its own failures, returning
            // "" instead. A failed version query therefore leaves admindisplayversion empty while
            // the rest of the output is still built. That call opens its own runspace and reads
            // the registry again.
            string strVersion = GetServerVersion();
            
            // Any exception from the four query stages below ends here and replaces all text built
            // so far. The method then returns "error " followed by the message, so callers must
            // check for that prefix before treating the result as XML.
            try
            {
                // The host name comes from DNS, not from Exchange. Get-MailboxDataBase is limited
                // to that host with -Server, so the Server element names the machine that holds
                // every database listed.
                strNodeType = "<Server Name=\"" + strMachineName + "\" admindisplayversion=\"" + strVersion + "\">";
                // The Server start tag is complete with its closing angle bracket. Database
                // elements are then appended as its children, and the matching </Server> is added
                // only after both database stages succeed.
                strAttribute = strAttribute + strNodeType;

                using Runspace runSpace = RunspaceFactory.CreateRunspace();
                // A new runspace starts without the Exchange snap-ins, which is why each script
                // loads one itself. Because of -erroraction silentlyContinue, a failed load raises
                // no error at that statement. Any problem shows only when the Exchange cmdlet on
                // the next line runs.
                runSpace.Open();
                Pipeline pipeLine = runSpace.CreatePipeline();
                // AddScript takes the whole two-line text as one script, so both statements run in
                // this one pipeline in order.
                pipeLine.Commands.AddScript(script);
                // Invoke blocks until the script ends and returns every output object. A
                // terminating error throws here and reaches the catch. Errors written without
                // stopping go to pipeLine.Error, which this method does not read, so an affected
                // database just doesn't appear in the output.
                Collection<PSObject> PSOutput = pipeLine.Invoke();
                // The runspace is closed as soon as the output is collected, before the loop opens
                // the per-database runspaces. At most one query runspace is therefore open at any
                // moment in this method.
                runSpace.Close();
                // One pass per mailbox database that the -Server filter returned. No output at all
                // leaves the Server element empty, but it is still closed and returned.
                foreach (PSObject obj in PSOutput)
                {
                    // A database object whose Name is null is skipped completely, and no element
                    // is written for it.
                    if (obj.Properties["Name"].Value != null)
                    {
                        // The name is inserted into the element unchanged, and it is also quoted
                        // separately for the follow-up query's -Identity.
                        strDatabaseName = obj.Properties["Name"].Value.ToString();
                        // The start tag is left open, with no closing bracket yet. The attributes
                        // appended by the inner loop land inside it. For example, database DB1
                        // gives <Database Name="DB1" then LogFolderPath="..." and so on, then " >"
                        // and </Database>.
                        strNodeType = "<Database Name=\"";
                        strNodeType += strDatabaseName;
                        strNodeType += "\"";
                        strAttribute = strAttribute + strNodeType;
                        using Runspace runSpace2 = RunspaceFactory.CreateRunspace();
                        // A second runspace is opened for every database. N databases cost N extra
                        // runspaces in this stage, each one loading the snap-in again. The using
                        // declaration disposes it when the enclosing if block ends, on each pass
                        // and also when an exception leaves early.
                        runSpace2.Open();
                        // Asks for one database by the quoted name, and -Status adds live state
                        // such as Mounted. Select-Object creates each listed property even when
                        // the source object lacks it. The lookups below therefore find their
                        // property, and only its value can be null.
                        script = "Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue\nGet-MailboxDataBase -Identity " + QuotePowerShell(strDatabaseName) + " -Status | Select LogFolderPath,SystemFolderPath,CircularLoggingEnabled,ZeroDatabasePages,LogFilePrefix,LogFileSize,RecoveryEnabled,OnlineDefragEnabled,IndexCheckingEnabled,EventLogSourceID,LogCheckpointDepth,CommitDefault,DatabaseExtensionSize,PageFragment,PageTempDBMinimum,Server,ServerName,CopyLogFolderPath,CopySystemFolderPath,Recovery,Name,Replicated,HasLocalCopy,CanEnableLocalCopy,CanRunDefaultUpdate,CanRunRestore,StandbyMachines,AdminDisplayName,ExchangeVersion,DistinguishedName,Identity,Guid,ObjectCategory,ObjectClass,WhenChanged,WhenCreated,OriginatingServer,IsValid,PublicFolderDatabase,Mounted,Guid,EdbFilePath";
                        Pipeline pipeLine2 = runSpace2.CreatePipeline();
                        pipeLine2.Commands.AddScript(script);
                        // The outer PSOutput is still being iterated here. Reusing the script
                        // variable is harmless because the first pipeline has already finished.
                        Collection<PSObject> PSOutput2 = pipeLine2.Invoke();
                        // Closed before the values are read, which is the same order the outer
                        // query uses.
                        runSpace2.Close();
                        // Reset for each database so values from the previous database don't carry
                        // over into this one's attributes or text.
                        strLogPath = "";
                        strLogInfo = "";
                        // Each object returned by the Select appends its own set of attributes to
                        // the same start tag. Normally one object comes back per identity.
                        foreach (PSObject obj2 in PSOutput2)
                        {
                            // Every block below follows one pattern. A non-null value is converted
                            // with ToString and appended as Key="value" inside the open start tag,
                            // with a leading space as separator. A null value leaves the attribute
                            // out rather than writing it empty, so consumers must treat a missing
                            // attribute as unknown.
                            if (obj2.Properties["LogFolderPath"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n LogFolderPath :";
                                strLogPath = obj2.Properties["LogFolderPath"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " LogFolderPath=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            // strLogPath is reused as a scratch holder for every property value,
                            // not only paths. Its name says nothing about the content at this
                            // point.
                            if (obj2.Properties["SystemFolderPath"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n SystemFolderPath :";
                                strLogPath = obj2.Properties["SystemFolderPath"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " SystemFolderPath=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["CircularLoggingEnabled"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n CircularLoggingEnabled :";
                                strLogPath = obj2.Properties["CircularLoggingEnabled"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " CircularLoggingEnabled=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["ZeroDatabasePages"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n ZeroDatabasePages :";
                                strLogPath = obj2.Properties["ZeroDatabasePages"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " ZeroDatabasePages=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["LogFilePrefix"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n LogFilePrefix :";
                                strLogPath = obj2.Properties["LogFilePrefix"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " LogFilePrefix=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["OnlineDefragEnabled"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n OnlineDefragEnabled :";
                                strLogPath = obj2.Properties["OnlineDefragEnabled"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " OnlineDefragEnabled=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["IndexCheckingEnabled"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n IndexCheckingEnabled :";
                                strLogPath = obj2.Properties["IndexCheckingEnabled"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " IndexCheckingEnabled=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["EventLogSourceID"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n EventLogSourceID :";
                                strLogPath = obj2.Properties["EventLogSourceID"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " EventLogSourceID=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["LogCheckpointDepth"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n LogCheckpointDepth :";
                                strLogPath = obj2.Properties["LogCheckpointDepth"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " LogCheckpointDepth=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["CommitDefault"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n CommitDefault :";
                                strLogPath = obj2.Properties["CommitDefault"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " CommitDefault=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["DatabaseExtensionSize"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n DatabaseExtensionSize :";
                                strLogPath = obj2.Properties["DatabaseExtensionSize"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " DatabaseExtensionSize=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["PageFragment"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n PageFragment :";
                                strLogPath = obj2.Properties["PageFragment"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " PageFragment=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["PageTempDBMinimum"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n PageTempDBMinimum :";
                                strLogPath = obj2.Properties["PageTempDBMinimum"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " PageTempDBMinimum=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            // Server and ServerName are read separately, so both appear when both
                            // are non-null. Each holds whatever ToString returns for that
                            // property's value object.
                            if (obj2.Properties["Server"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n Server :";
                                strLogPath = obj2.Properties["Server"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " Server=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["ServerName"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n ServerName :";
                                strLogPath = obj2.Properties["ServerName"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " ServerName=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["CopyLogFolderPath"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n CopyLogFolderPath :";
                                strLogPath = obj2.Properties["CopyLogFolderPath"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " CopyLogFolderPath=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["CopySystemFolderPath"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n CopySystemFolderPath :";
                                strLogPath = obj2.Properties["CopySystemFolderPath"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " CopySystemFolderPath=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            // Boolean values come out of ToString as True or False with a capital
                            // first letter, and they are written that way into the attribute.
                            if (obj2.Properties["Recovery"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n Recovery :";
                                strLogPath = obj2.Properties["Recovery"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " Recovery=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["Replicated"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n Replicated :";
                                strLogPath = obj2.Properties["Replicated"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " Replicated=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["HasLocalCopy"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n HasLocalCopy :";
                                strLogPath = obj2.Properties["HasLocalCopy"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " HasLocalCopy=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["CanEnableLocalCopy"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n CanEnableLocalCopy :";
                                strLogPath = obj2.Properties["CanEnableLocalCopy"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " CanEnableLocalCopy=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["CanRunDefaultUpdate"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n CanRunDefaultUpdate :";
                                strLogPath = obj2.Properties["CanRunDefaultUpdate"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " CanRunDefaultUpdate=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["CanRunRestore"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n CanRunRestore :";
                                strLogPath = obj2.Properties["CanRunRestore"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " CanRunRestore=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            // For a value that is a collection, ToString is called on the
                            // collection object as a whole. Its items are not joined here, unlike
                            // in the user and mailbox export methods.
                            if (obj2.Properties["StandbyMachines"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n StandbyMachines :";
                                strLogPath = obj2.Properties["StandbyMachines"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " StandbyMachines=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["AdminDisplayName"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n AdminDisplayName :";
                                strLogPath = obj2.Properties["AdminDisplayName"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " AdminDisplayName=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["ExchangeVersion"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n ExchangeVersion :";
                                strLogPath = obj2.Properties["ExchangeVersion"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " ExchangeVersion=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["DistinguishedName"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n DistinguishedName :";
                                strLogPath = obj2.Properties["DistinguishedName"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " DistinguishedName=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            // Identity and DistinguishedName are written as their ToString text.
                            // Any characters in them go into the attribute unchanged.
                            if (obj2.Properties["Identity"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n Identity :";
                                strLogPath = obj2.Properties["Identity"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " Identity=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            // Guid is written with the value's default ToString format.
                            if (obj2.Properties["Guid"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n Guid :";
                                strLogPath = obj2.Properties["Guid"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " Guid=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["ObjectCategory"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n ObjectCategory :";
                                strLogPath = obj2.Properties["ObjectCategory"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " ObjectCategory=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["WhenChanged"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n WhenChanged :";
                                strLogPath = obj2.Properties["WhenChanged"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " WhenChanged=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["WhenCreated"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n WhenCreated :";
                                strLogPath = obj2.Properties["WhenCreated"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " WhenCreated=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["OriginatingServer"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n OriginatingServer :";
                                strLogPath = obj2.Properties["OriginatingServer"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " OriginatingServer=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }

                            if (obj2.Properties["IsValid"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n IsValid :";
                                strLogPath = obj2.Properties["IsValid"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " IsValid=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }

                            if (obj2.Properties["PublicFolderDatabase"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n PublicFolderDatabase :";
                                strLogPath = obj2.Properties["PublicFolderDatabase"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " PublicFolderDatabase=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            // Mounted reflects live state only because the query used -Status.
                            if (obj2.Properties["Mounted"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n Mounted :";
                                strLogPath = obj2.Properties["Mounted"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " Mounted=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            // EdbFilePath is the last attribute before the start tag is closed. In
                            // strLogInfo its label is appended without a preceding line break,
                            // unlike the labels above.
                            if (obj2.Properties["EdbFilePath"].Value != null)
                            {
                                strLogInfo = strLogInfo + "EdbFilePath :";
                                strLogPath = obj2.Properties["EdbFilePath"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " EdbFilePath=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                        }
                        // " >" ends the start tag, and the element is closed at once. The Database
                        // element therefore has no children or text, and all of its data lives in
                        // attributes. If the Select query returned nothing, the element carries
                        // only Name.
                        strAttribute = strAttribute + " >";
                        // The database is complete. The next iteration starts a new sibling
                        // Database element inside Server.
                        strNodeType = "</Database>";
                        strAttribute = strAttribute + strNodeType;
                    }
                }

                // Public folder databases are limited to the local host with -Server, as the
                // mailbox databases are above.
                script = "Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue\nGet-PublicFolderDataBase -Server " + QuotePowerShell(strMachineName);
                using Runspace runSpace3 = RunspaceFactory.CreateRunspace();
                // runSpace3 is declared at try-block level, so it stays undisposed until the whole
                // try block ends. It is closed explicitly just after its query.
                runSpace3.Open();
                Pipeline pipeLine3 = runSpace3.CreatePipeline();
                pipeLine3.Commands.AddScript(script);
                // As in the first stage, a terminating error throws into the catch and discards
                // the mailbox database elements already built.
                Collection<PSObject> PSOutput3 = pipeLine3.Invoke();
                runSpace3.Close();
                // An empty result adds nothing, and the Server element then holds only mailbox
                // databases.
                foreach (PSObject obj3 in PSOutput3)
                {
                    // Public folder databases without a Name are skipped, as mailbox databases are
                    // above.
                    if (obj3.Properties["Name"].Value != null)
                    {
                        strDatabaseName = obj3.Properties["Name"].Value.ToString();
                        // The same open-start-tag technique as above, so the attribute blocks that
                        // follow write into this element.
                        strNodeType = "<Database Name=\"";
                        strNodeType += strDatabaseName;
                        strNodeType += "\"";
                        strAttribute = strAttribute + strNodeType;
                        using Runspace runSpace4 = RunspaceFactory.CreateRunspace();
                        runSpace4.Open();
                        // Uses the same Select list as the mailbox query but with
                        // Get-PublicFolderDataBase. The same properties are looked up below, and
                        // any property the source lacks still exists with a null value.
                        script = "Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue\nGet-PublicFolderDataBase -Identity " + QuotePowerShell(strDatabaseName) + " -Status | Select LogFolderPath,SystemFolderPath,CircularLoggingEnabled,ZeroDatabasePages,LogFilePrefix,LogFileSize,RecoveryEnabled,OnlineDefragEnabled,IndexCheckingEnabled,EventLogSourceID,LogCheckpointDepth,CommitDefault,DatabaseExtensionSize,PageFragment,PageTempDBMinimum,Server,ServerName,CopyLogFolderPath,CopySystemFolderPath,Recovery,Name,Replicated,HasLocalCopy,CanEnableLocalCopy,CanRunDefaultUpdate,CanRunRestore,StandbyMachines,AdminDisplayName,ExchangeVersion,DistinguishedName,Identity,Guid,ObjectCategory,ObjectClass,WhenChanged,WhenCreated,OriginatingServer,IsValid,PublicFolderDatabase,Mounted,Guid,EdbFilePath";
                        Pipeline pipeLine5 = runSpace4.CreatePipeline();
                        pipeLine5.Commands.AddScript(script);
                        // One runspace per public folder database, disposed at the end of its if
                        // block.
                        Collection<PSObject> PSOutput5 = pipeLine5.Invoke();
                        runSpace4.Close();
                        strLogPath = "";
                        strLogInfo = "";
                        // Repeats the attribute pattern of the mailbox loop one to one. A property
                        // added to or removed from one list must also be changed in the other and
                        // in the Select strings, or the two outputs will differ.
                        foreach (PSObject obj5 in PSOutput5)
                        {
                            // Same null-skip and Key="value" form as the mailbox stage.
                            if (obj5.Properties["LogFolderPath"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n LogFolderPath :";
                                strLogPath = obj5.Properties["LogFolderPath"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " LogFolderPath=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["SystemFolderPath"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n SystemFolderPath :";
                                strLogPath = obj5.Properties["SystemFolderPath"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " SystemFolderPath=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["CircularLoggingEnabled"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n CircularLoggingEnabled :";
                                strLogPath = obj5.Properties["CircularLoggingEnabled"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " CircularLoggingEnabled=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["ZeroDatabasePages"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n ZeroDatabasePages :";
                                strLogPath = obj5.Properties["ZeroDatabasePages"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " ZeroDatabasePages=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["LogFilePrefix"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n LogFilePrefix :";
                                strLogPath = obj5.Properties["LogFilePrefix"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " LogFilePrefix=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["OnlineDefragEnabled"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n OnlineDefragEnabled :";
                                strLogPath = obj5.Properties["OnlineDefragEnabled"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " OnlineDefragEnabled=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["IndexCheckingEnabled"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n IndexCheckingEnabled :";
                                strLogPath = obj5.Properties["IndexCheckingEnabled"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " IndexCheckingEnabled=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["EventLogSourceID"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n EventLogSourceID :";
                                strLogPath = obj5.Properties["EventLogSourceID"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " EventLogSourceID=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["LogCheckpointDepth"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n LogCheckpointDepth :";
                                strLogPath = obj5.Properties["LogCheckpointDepth"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " LogCheckpointDepth=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["CommitDefault"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n CommitDefault :";
                                strLogPath = obj5.Properties["CommitDefault"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " CommitDefault=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["DatabaseExtensionSize"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n DatabaseExtensionSize :";
                                strLogPath = obj5.Properties["DatabaseExtensionSize"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " DatabaseExtensionSize=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["PageFragment"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n PageFragment :";
                                strLogPath = obj5.Properties["PageFragment"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " PageFragment=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["PageTempDBMinimum"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n PageTempDBMinimum :";
                                strLogPath = obj5.Properties["PageTempDBMinimum"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " PageTempDBMinimum=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["Server"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n Server :";
                                strLogPath = obj5.Properties["Server"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " Server=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["ServerName"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n ServerName :";
                                strLogPath = obj5.Properties["ServerName"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " ServerName=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["CopyLogFolderPath"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n CopyLogFolderPath :";
                                strLogPath = obj5.Properties["CopyLogFolderPath"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " CopyLogFolderPath=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["CopySystemFolderPath"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n CopySystemFolderPath :";
                                strLogPath = obj5.Properties["CopySystemFolderPath"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " CopySystemFolderPath=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["Recovery"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n Recovery :";
                                strLogPath = obj5.Properties["Recovery"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " Recovery=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["Replicated"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n Replicated :";
                                strLogPath = obj5.Properties["Replicated"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " Replicated=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["HasLocalCopy"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n HasLocalCopy :";
                                strLogPath = obj5.Properties["HasLocalCopy"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " HasLocalCopy=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["CanEnableLocalCopy"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n CanEnableLocalCopy :";
                                strLogPath = obj5.Properties["CanEnableLocalCopy"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " CanEnableLocalCopy=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["CanRunDefaultUpdate"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n CanRunDefaultUpdate :";
                                strLogPath = obj5.Properties["CanRunDefaultUpdate"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " CanRunDefaultUpdate=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["CanRunRestore"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n CanRunRestore :";
                                strLogPath = obj5.Properties["CanRunRestore"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " CanRunRestore=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["StandbyMachines"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n StandbyMachines :";
                                strLogPath = obj5.Properties["StandbyMachines"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " StandbyMachines=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["AdminDisplayName"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n AdminDisplayName :";
                                strLogPath = obj5.Properties["AdminDisplayName"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " AdminDisplayName=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["ExchangeVersion"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n ExchangeVersion :";
                                strLogPath = obj5.Properties["ExchangeVersion"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " ExchangeVersion=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["DistinguishedName"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n DistinguishedName :";
                                strLogPath = obj5.Properties["DistinguishedName"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " DistinguishedName=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["Identity"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n Identity :";
                                strLogPath = obj5.Properties["Identity"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " Identity=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["Guid"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n Guid :";
                                strLogPath = obj5.Properties["Guid"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " Guid=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["ObjectCategory"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n ObjectCategory :";
                                strLogPath = obj5.Properties["ObjectCategory"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " ObjectCategory=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["WhenChanged"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n WhenChanged :";
                                strLogPath = obj5.Properties["WhenChanged"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " WhenChanged=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["WhenCreated"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n WhenCreated :";
                                strLogPath = obj5.Properties["WhenCreated"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " WhenCreated=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["OriginatingServer"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n OriginatingServer :";
                                strLogPath = obj5.Properties["OriginatingServer"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " OriginatingServer=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }

                            if (obj5.Properties["IsValid"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n IsValid :";
                                strLogPath = obj5.Properties["IsValid"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " IsValid=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }

                            if (obj5.Properties["PublicFolderDatabase"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n PublicFolderDatabase :";
                                strLogPath = obj5.Properties["PublicFolderDatabase"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " PublicFolderDatabase=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["Mounted"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n Mounted :";
                                strLogPath = obj5.Properties["Mounted"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " Mounted=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj5.Properties["EdbFilePath"].Value != null)
                            {
                                strLogInfo = strLogInfo + "EdbFilePath :";
                                strLogPath = obj5.Properties["EdbFilePath"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " EdbFilePath=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                        }
                        strAttribute = strAttribute + " >";
                        strNodeType = "</Database>";
                        strAttribute = strAttribute + strNodeType;
                    }
                }
                // Reached only when every query stage has finished without throwing. It closes the
                // Server element opened before the first query.
                strNodeType = "</Server>";
                strAttribute = strAttribute + strNodeType;
            }
            catch (Exception e)
            {
                // The error text replaces the partly built XML entirely. The result is then "error
                // " plus the exception message and is not XML.
                strErrorInfo = "error " + e.Message;
                strAttribute = strErrorInfo;
                return strAttribute;
            }
            // On success the string looks like <Server Name="EX1"
            // admindisplayversion="..."><Database Name="DB1" LogFolderPath="..." ...
            // ></Database>...</Server>, with public folder databases after mailbox databases.
            return strAttribute;
        
        }

        /// <summary>
        /// This method gets the server details information.
        /// </summary>
        /// <returns>The server details information.</returns>
        public string GetServerDetailData()
        {
            // The registry check decides the whole output shape. With the E2010 snap-in,
            // GetServerDetailData2010's flat Server and Database layout is returned. Otherwise
            // storage groups are listed, with their databases nested inside them.
            bool ExchangeServer2010 = isExchangeServer2010();
            string strData = "";
            if(ExchangeServer2010)
            {
                // Returns the other method's result unchanged, including its "error " text on
                // failure.
                strData = GetServerDetailData2010();
                return strData;
            }
            // From here on the Admin snap-in layout applies: Server, then StorageGroup, then
            // Database, with the storage group's properties as attributes and each database
            // carrying a DatabaseType.
            string strAttribute = "", strErrorInfo = "", strStorageGroupName = "", strLogPath = "", strLogInfo = "", strNodeType = "";
            // Get-StorageGroup is the first query, and -Server is appended to its line below.
            string script = @"Add-PSSnapin Microsoft.Exchange.Management.Powershell.Admin -erroraction silentlyContinue
Get-StorageGroup";
            if (ExchangeServer2010)
            {   script = script.Replace("Add-PSSnapin Microsoft.Exchange.Management.Powershell.Admin -erroraction silentlyContinue", "Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue"); }
            // The host name is used for the -Server filter, for the Server element and as the
            // first part of every identity built in this method.
            string strMachineName = Dns.GetHostName();
            script += " -Server " + QuotePowerShell(strMachineName);
            // Like the other method, the version may come back as "" without stopping this one.
            string strVersion = GetServerVersion();
          
            try
            {
                // Same Server start tag as in GetServerDetailData2010. A consumer sees the same
                // root element in both layouts.
                strNodeType = "<Server Name=\"" + strMachineName + "\" admindisplayversion=\"" + strVersion + "\">";
                strAttribute = strAttribute + strNodeType;

                using Runspace runSpace = RunspaceFactory.CreateRunspace();
                // As elsewhere, a fresh runspace is used per query, closed once its output is
                // collected.
                runSpace.Open();
                Pipeline pipeLine = runSpace.CreatePipeline();
                pipeLine.Commands.AddScript(script);
                // A terminating failure here discards everything and returns the "error " text
                // from the catch.
                Collection<PSObject> PSOutput = pipeLine.Invoke();
                runSpace.Close();
                // Get-StorageGroup is limited to the local host with -Server, so the identities
                // built below, which prefix the local host name, name every group listed.
                foreach (PSObject obj in PSOutput)
                {
                    // Storage groups with a null Name produce no element, and their databases are
                    // not queried.
                    if (obj.Properties["Name"].Value != null)
                    {
                        // The group name serves as the element's Name and as the second part of
                        // the identities below.
                        strStorageGroupName = obj.Properties["Name"].Value.ToString();
                        // Left open so the storage group's attributes can be appended inside the
                        // start tag.
                        strNodeType = "<StorageGroup Name=\"";
                        strNodeType += strStorageGroupName;
                        strNodeType += "\"";
                        strAttribute = strAttribute + strNodeType;

                        using Runspace runSpace2 = RunspaceFactory.CreateRunspace();
                        runSpace2.Open();
                        // The group is addressed as host and group joined by a backslash, quoted
                        // as one literal. For host EX1 and group SG1 this gives -Identity
                        // 'EX1\SG1'. A backslash has no special meaning inside a single-quoted
                        // PowerShell string.
                        script = "Add-PSSnapin Microsoft.Exchange.Management.Powershell.Admin -erroraction silentlyContinue\nGet-StorageGroup -Identity " + QuotePowerShell(strMachineName + @"\" + strStorageGroupName);
                        if (ExchangeServer2010)
                        {   script = script.Replace("Add-PSSnapin Microsoft.Exchange.Management.Powershell.Admin -erroraction silentlyContinue", "Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue"); }
                        // This Select list has no Mounted or EdbFilePath. Those are fetched for
                        // each database below instead.
                        script += " | Select LogFolderPath,SystemFolderPath,CircularLoggingEnabled,ZeroDatabasePages,LogFilePrefix,LogFileSize,RecoveryEnabled,OnlineDefragEnabled,IndexCheckingEnabled,EventLogSourceID,LogCheckpointDepth,CommitDefault,DatabaseExtensionSize,PageFragment,PageTempDBMinimum,Server,ServerName,CopyLogFolderPath,CopySystemFolderPath,Recovery,Name,Replicated,HasLocalCopy,CanEnableLocalCopy,CanRunDefaultUpdate,CanRunRestore,StandbyMachines,AdminDisplayName,ExchangeVersion,DistinguishedName,Identity,Guid,ObjectCategory,ObjectClass,WhenChanged,WhenCreated,OriginatingServer,IsValid,PublicFolderDatabase";
                        Pipeline pipeLine2 = runSpace2.CreatePipeline();
                        pipeLine2.Commands.AddScript(script);
                        // Each returned object adds its attributes to the StorageGroup start tag.
                        Collection<PSObject> PSOutput2 = pipeLine2.Invoke();
                        runSpace2.Close();
                        // Reset per storage group so values don't carry over between groups.
                        strLogPath = "";
                        strLogInfo = "";
                        // The attribute pattern matches GetServerDetailData2010's: non-null values
                        // become Key="value", and null ones are left out.
                        foreach (PSObject obj2 in PSOutput2)
                        {
                            // This is the first of the storage group's attributes. Its value is
                            // inserted as ToString returns it.
                            if (obj2.Properties["LogFolderPath"].Value != null)                           
                            {
                                strLogInfo = strLogInfo + "\n LogFolderPath :";
                                strLogPath = obj2.Properties["LogFolderPath"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " LogFolderPath=\"";
                                strNodeType += strLogPath;                               
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["SystemFolderPath"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n SystemFolderPath :";
                                strLogPath = obj2.Properties["SystemFolderPath"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " SystemFolderPath=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["CircularLoggingEnabled"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n CircularLoggingEnabled :";
                                strLogPath = obj2.Properties["CircularLoggingEnabled"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " CircularLoggingEnabled=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["ZeroDatabasePages"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n ZeroDatabasePages :";
                                strLogPath = obj2.Properties["ZeroDatabasePages"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " ZeroDatabasePages=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["LogFilePrefix"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n LogFilePrefix :";
                                strLogPath = obj2.Properties["LogFilePrefix"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " LogFilePrefix=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["OnlineDefragEnabled"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n OnlineDefragEnabled :";
                                strLogPath = obj2.Properties["OnlineDefragEnabled"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " OnlineDefragEnabled=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["IndexCheckingEnabled"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n IndexCheckingEnabled :";
                                strLogPath = obj2.Properties["IndexCheckingEnabled"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " IndexCheckingEnabled=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["EventLogSourceID"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n EventLogSourceID :";
                                strLogPath = obj2.Properties["EventLogSourceID"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " EventLogSourceID=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["LogCheckpointDepth"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n LogCheckpointDepth :";
                                strLogPath = obj2.Properties["LogCheckpointDepth"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " LogCheckpointDepth=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["CommitDefault"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n CommitDefault :";
                                strLogPath = obj2.Properties["CommitDefault"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " CommitDefault=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["DatabaseExtensionSize"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n DatabaseExtensionSize :";
                                strLogPath = obj2.Properties["DatabaseExtensionSize"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " DatabaseExtensionSize=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["PageFragment"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n PageFragment :";
                                strLogPath = obj2.Properties["PageFragment"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " PageFragment=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["PageTempDBMinimum"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n PageTempDBMinimum :";
                                strLogPath = obj2.Properties["PageTempDBMinimum"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " PageTempDBMinimum=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            // Server and ServerName describe the storage group here, not a
                            // database.
                            if (obj2.Properties["Server"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n Server :";
                                strLogPath = obj2.Properties["Server"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " Server=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["ServerName"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n ServerName :";
                                strLogPath = obj2.Properties["ServerName"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " ServerName=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["CopyLogFolderPath"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n CopyLogFolderPath :";
                                strLogPath = obj2.Properties["CopyLogFolderPath"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " CopyLogFolderPath=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["CopySystemFolderPath"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n CopySystemFolderPath :";
                                strLogPath = obj2.Properties["CopySystemFolderPath"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " CopySystemFolderPath=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["Recovery"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n Recovery :";
                                strLogPath = obj2.Properties["Recovery"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " Recovery=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["Replicated"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n Replicated :";
                                strLogPath = obj2.Properties["Replicated"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " Replicated=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["HasLocalCopy"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n HasLocalCopy :";
                                strLogPath = obj2.Properties["HasLocalCopy"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " HasLocalCopy=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["CanEnableLocalCopy"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n CanEnableLocalCopy :";
                                strLogPath = obj2.Properties["CanEnableLocalCopy"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " CanEnableLocalCopy=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["CanRunDefaultUpdate"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n CanRunDefaultUpdate :";
                                strLogPath = obj2.Properties["CanRunDefaultUpdate"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " CanRunDefaultUpdate=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["CanRunRestore"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n CanRunRestore :";
                                strLogPath = obj2.Properties["CanRunRestore"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " CanRunRestore=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["StandbyMachines"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n StandbyMachines :";
                                strLogPath = obj2.Properties["StandbyMachines"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " StandbyMachines=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["AdminDisplayName"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n AdminDisplayName :";
                                strLogPath = obj2.Properties["AdminDisplayName"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " AdminDisplayName=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["ExchangeVersion"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n ExchangeVersion :";
                                strLogPath = obj2.Properties["ExchangeVersion"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " ExchangeVersion=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["DistinguishedName"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n DistinguishedName :";
                                strLogPath = obj2.Properties["DistinguishedName"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " DistinguishedName=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["Identity"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n Identity :";
                                strLogPath = obj2.Properties["Identity"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " Identity=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["Guid"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n Guid :";
                                strLogPath = obj2.Properties["Guid"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " Guid=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["ObjectCategory"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n ObjectCategory :";
                                strLogPath = obj2.Properties["ObjectCategory"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " ObjectCategory=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["WhenChanged"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n WhenChanged :";
                                strLogPath = obj2.Properties["WhenChanged"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " WhenChanged=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["WhenCreated"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n WhenCreated :";
                                strLogPath = obj2.Properties["WhenCreated"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " WhenCreated=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                            if (obj2.Properties["OriginatingServer"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n OriginatingServer :";
                                strLogPath = obj2.Properties["OriginatingServer"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " OriginatingServer=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }

                            if (obj2.Properties["IsValid"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n IsValid :";
                                strLogPath = obj2.Properties["IsValid"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " IsValid=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }

                            if (obj2.Properties["PublicFolderDatabase"].Value != null)
                            {
                                strLogInfo = strLogInfo + "\n PublicFolderDatabase :";
                                strLogPath = obj2.Properties["PublicFolderDatabase"].Value.ToString();
                                strLogInfo = strLogInfo + strLogPath;
                                strNodeType = " PublicFolderDatabase=\"";
                                strNodeType += strLogPath;
                                strAttribute = strAttribute + strNodeType;
                                strAttribute = strAttribute + "\"";
                            }
                        }
                        // Unlike in the other method, the StorageGroup start tag is closed but the
                        // element stays open. The Database elements built next become its children
                        // until </StorageGroup>.
                        strAttribute = strAttribute + " >";
                        using Runspace runSpace3 = RunspaceFactory.CreateRunspace();
                        // The runspace for this group's mailbox databases. It is disposed when the
                        // group's if block ends.
                        runSpace3.Open();
                        // The group is fetched again by the same identity and piped on, so the
                        // second stage only sees databases belonging to this group.
                        script = "Add-PSSnapin Microsoft.Exchange.Management.Powershell.Admin -erroraction silentlyContinue\nGet-StorageGroup -Identity " + QuotePowerShell(strMachineName + @"\" + strStorageGroupName);
                

                        // Get-MailboxDataBase takes the storage group from the pipeline and lists
                        // only the mailbox databases in it.
                        script += " | Get-MailboxDataBase";
                        if (ExchangeServer2010)
                        {   script = script.Replace("Add-PSSnapin Microsoft.Exchange.Management.Powershell.Admin -erroraction silentlyContinue", "Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue"); }
                        Pipeline pipeLine3 = runSpace3.CreatePipeline();
                        pipeLine3.Commands.AddScript(script);
                        // A terminating error from this query also ends the whole method with the
                        // "error " text.
                        Collection<PSObject> PSOutput3 = pipeLine3.Invoke();
                        runSpace3.Close();
                        string strDBName = "";
                        foreach (PSObject obj3 in PSOutput3)
                        {
                            // A database without a Name is skipped, and its status is not queried.
                            if (obj3.Properties["Name"].Value != null)
                            {
                                // The database name becomes the third part of the status query's
                                // identity.
                                strDBName = obj3.Properties["Name"].Value.ToString();
                                strLogInfo = strLogInfo + "\n" + strDBName + "\n";

                                // DatabaseType="Private" marks mailbox databases, and the public
                                // loop below writes "Public" in the same place. The start tag is
                                // left open for Mounted, Guid and EdbFilePath.
                                strNodeType = "<Database Name=\"" + strDBName + "\" DatabaseType=\"Private\"";
                                strAttribute = strAttribute + strNodeType;

                                using Runspace runSpace4 = RunspaceFactory.CreateRunspace();
                                // One more runspace per database, so each database costs its own
                                // snap-in load and query.
                                runSpace4.Open();

                                // The full identity is host, group and database joined by
                                // backslashes and quoted as one literal, for example
                                // 'EX1\SG1\DB1'. -Status is what makes Mounted current.
                                script = "Add-PSSnapin Microsoft.Exchange.Management.Powershell.Admin -erroraction silentlyContinue\nGet-MailboxDatabase -Identity " + QuotePowerShell(strMachineName + @"\" + strStorageGroupName + @"\" + strDBName) + " -Status | Select Mounted,Guid,EdbFilePath";
                                if (ExchangeServer2010)
                                { script = script.Replace("Add-PSSnapin Microsoft.Exchange.Management.Powershell.Admin -erroraction silentlyContinue", "Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue"); }
                                Pipeline pipeLine4 = runSpace4.CreatePipeline();
                                pipeLine4.Commands.AddScript(script);
                                // Only three properties are selected, and each exists on the
                                // result with a value that may be null.
                                Collection<PSObject> PSOutput4 = pipeLine4.Invoke();
                                runSpace4.Close();
                                // Normally one object. Each returned object adds its own three
                                // attributes.
                                foreach (PSObject obj4 in PSOutput4)
                                {
                                    // Mounted is written as ToString gives it, for example True.
                                    if (obj4.Properties["Mounted"].Value != null)
                                    {
                                        strLogInfo = strLogInfo + "Mounted:";
                                        // strDBName is reused to hold each property value. The
                                        // database name was already written into the start tag, so
                                        // overwriting it here does not change the output.
                                        strDBName = obj4.Properties["Mounted"].Value.ToString();
                                        strLogInfo = strLogInfo + "\n";
                                        strNodeType = " Mounted=\"" + strDBName + "\"";
                                        strAttribute = strAttribute + strNodeType;
                                    }
                                    if (obj4.Properties["Guid"].Value != null)
                                    {
                                        strLogInfo = strLogInfo + "Guid:";
                                        strDBName = obj4.Properties["Guid"].Value.ToString();
                                        strLogInfo = strLogInfo + "\n";
                                        strNodeType = " Guid=\"" + strDBName + "\"";
                                        strAttribute = strAttribute + strNodeType;
                                    }
                                    if (obj4.Properties["EdbFilePath"].Value != null)
                                    {
                                        strLogInfo = strLogInfo + "EdbFilePath:";
                                        strDBName = obj4.Properties["EdbFilePath"].Value.ToString();
                                        strLogInfo = strLogInfo + "\n";
                                        strNodeType = " EdbFilePath=\"" + strDBName + "\"";
                                        strAttribute = strAttribute + strNodeType;
                                    }
                                }
                                // "></Database>" closes the start tag and the element together, so
                                // a database with no status output still yields a well-formed
                                // empty element carrying only Name and DatabaseType.
                                strNodeType = "></Database>";
                                strAttribute = strAttribute + strNodeType;
                            }
                        }
                        //code added to retrieve the public folder databases.
                        using Runspace runSpace5 = RunspaceFactory.CreateRunspace();
                        // Public folder databases of the same group get their own runspace after
                        // the mailbox databases are done.
                        runSpace5.Open();
                        // The same group identity as above, this time piped to
                        // Get-PublicFolderDataBase.
                        script = "Add-PSSnapin Microsoft.Exchange.Management.Powershell.Admin -erroraction silentlyContinue\nGet-StorageGroup -Identity " + QuotePowerShell(strMachineName + @"\" + strStorageGroupName);
                        // Only public folder databases belonging to this storage group are
                        // returned.
                        script += " | Get-PublicFolderDataBase";
                        if (ExchangeServer2010)
                        {   script = script.Replace("Add-PSSnapin Microsoft.Exchange.Management.Powershell.Admin -erroraction silentlyContinue", "Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue"); }
                        Pipeline pipeLine5 = runSpace5.CreatePipeline();
                        pipeLine5.Commands.AddScript(script);
                        // An empty result is normal for a group without a public folder database
                        // and adds nothing.
                        Collection<PSObject> PSOutput5 = pipeLine5.Invoke();
                        runSpace5.Close();
                        strDBName = "";
                        // Same shape as the mailbox loop, differing only in the cmdlet and the
                        // DatabaseType value.
                        foreach (PSObject obj5 in PSOutput5)
                        {
                            if (obj5.Properties["Name"].Value != null)
                            {
                                strDBName = obj5.Properties["Name"].Value.ToString();
                                strLogInfo = strLogInfo + "\n" + strDBName + "\n";

                                // DatabaseType="Public" lets consumers tell these apart from the
                                // mailbox databases in the same group.
                                strNodeType = "<Database Name=\"" + strDBName + "\" DatabaseType=\"Public\"";
                                strAttribute = strAttribute + strNodeType;

                                using Runspace runSpace6 = RunspaceFactory.CreateRunspace();
                                runSpace6.Open();

                                // The three-part identity is quoted as a single literal here as
                                // well.
                                script = "Add-PSSnapin Microsoft.Exchange.Management.Powershell.Admin -erroraction silentlyContinue\nGet-PublicFolderDataBase -Identity " + QuotePowerShell(strMachineName + @"\" + strStorageGroupName + @"\" + strDBName) + " -Status | Select Mounted,Guid,EdbFilePath";
                                if (ExchangeServer2010)
                                { script = script.Replace("Add-PSSnapin Microsoft.Exchange.Management.Powershell.Admin -erroraction silentlyContinue", "Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue"); }
                                Pipeline pipeLine6 = runSpace6.CreatePipeline();
                                pipeLine6.Commands.AddScript(script);
                                Collection<PSObject> PSOutput6 = pipeLine6.Invoke();
                                runSpace6.Close();
                                // Same three attributes as for mailbox databases.
                                foreach (PSObject obj6 in PSOutput6)
                                {
                                    if (obj6.Properties["Mounted"].Value != null)
                                    {
                                        strLogInfo = strLogInfo + "Mounted:";
                                        // As above, strDBName carries the value and no longer the
                                        // name.
                                        strDBName = obj6.Properties["Mounted"].Value.ToString();
                                        strLogInfo = strLogInfo + "\n";
                                        strNodeType = " Mounted=\"" + strDBName + "\"";
                                        strAttribute = strAttribute + strNodeType;
                                    }
                                    if (obj6.Properties["Guid"].Value != null)
                                    {
                                        strLogInfo = strLogInfo + "Guid:";
                                        strDBName = obj6.Properties["Guid"].Value.ToString();
                                        strLogInfo = strLogInfo + "\n";
                                        strNodeType = " Guid=\"" + strDBName + "\"";
                                        strAttribute = strAttribute + strNodeType;
                                    }
                                    if (obj6.Properties["EdbFilePath"].Value != null)
                                    {
                                        strLogInfo = strLogInfo + "EdbFilePath:";
                                        strDBName = obj6.Properties["EdbFilePath"].Value.ToString();
                                        strLogInfo = strLogInfo + "\n";
                                        strNodeType = " EdbFilePath=\"" + strDBName + "\"";
                                        strAttribute = strAttribute + strNodeType;
                                    }
                                }
                                // Closes the public database element the same way as the mailbox
                                // one.
                                strNodeType = "></Database>";
                                strAttribute = strAttribute + strNodeType;
                            }
                        }
                        // Closes the storage group after both its mailbox and public database
                        // lists.
                        strNodeType = "</StorageGroup>";
                        strAttribute = strAttribute + strNodeType;
                    }
                }

                // The closing Server tag is reached only when no query threw.
                strNodeType = "</Server>";
                strAttribute = strAttribute + strNodeType;
            }
            catch (Exception e)
            {
                // As in GetServerDetailData2010, the message replaces all output built so far.
                strErrorInfo = "error " + e.Message;
                strAttribute = strErrorInfo;
                return strAttribute;
            }
            // A successful result looks like <Server Name="EX1"
            // admindisplayversion="..."><StorageGroup Name="SG1" LogFolderPath="..." ...
            // ><Database Name="DB1" DatabaseType="Private" Mounted="True" Guid="..."
            // EdbFilePath="..."></Database></StorageGroup></Server>.
            return strAttribute;
        }
        /// <summary>
        /// This method mounts the database in exchange server machine.
        /// </summary>
        /// <param name="strDatabaseIdentity">The name of database identity.</param>
        /// <returns>Boolean value indicating whether the database is successfully mounted or not.</returns>
        public bool MountDatabase(string strDatabaseIdentity)
        {
            // The registry is read on every call to pick the snap-in. No state is kept between
            // calls.
            bool ExchangeServer2010 = false;
            // The result starts true and is only ever turned to false below.
            bool bStatus = true;
            ExchangeServer2010 = isExchangeServer2010();
            // The identity is inserted as a single-quoted literal, so spaces or quotes in the name
            // stay part of one argument. Null becomes ''.
            string script = "Add-PSSnapin Microsoft.Exchange.Management.Powershell.Admin -erroraction silentlyContinue\nMount-Database -Identity " + QuotePowerShell(strDatabaseIdentity);
            // Replace swaps the whole Add-PSSnapin line. It matches only while both strings stay
            // character for character identical. If they differ, the Admin snap-in line is left in
            // place on every server. The same holds for each Replace of this kind in the class.
            if (ExchangeServer2010)
            {   script = script.Replace("Add-PSSnapin Microsoft.Exchange.Management.Powershell.Admin -erroraction silentlyContinue", "Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue"); }
            try
            {
                using Runspace runSpace = RunspaceFactory.CreateRunspace();
                // Opening can throw too, and that failure is caught below and reported as false.
                runSpace.Open();
                Pipeline pipeLine = runSpace.CreatePipeline();
                pipeLine.Commands.AddScript(script);
                // Out-String collapses the cmdlet output into text. That text is collected below
                // but not returned, so the result of this method depends only on the errors.
                pipeLine.Commands.Add("Out-String");
                // A terminating error makes Invoke throw and produce false. An error the cmdlet
                // writes to the error stream without stopping gives false as well.
                Collection<PSObject> PSOutput = pipeLine.Invoke();
                // Error.Count covers errors written without stopping. Together with the catch,
                // true means the script ran and wrote no error.
                if (pipeLine.Error.Count > 0)
                    bStatus = false;
                // Closed only when Invoke returned. On the exception path the using declaration
                // disposes the runspace instead.
                runSpace.Close();
                StringBuilder stringBuilder = new StringBuilder();
                foreach (PSObject obj in PSOutput)
                {
                    stringBuilder.AppendLine(obj.ToString());
                }
            }
            catch (Exception)
            {
                // Catches failures from opening the runspace, from Invoke and from closing. All of
                // them give false without passing on the message.
                bStatus = false;
            }
            // true means no exception and an empty error stream. It does not report the database's
            // state after the call.
            return bStatus;
        }
        /// <summary>
        /// This method dismounts the database in exchange server machine.
        /// </summary>
        /// <param name="strDatabaseIdentity">The name of database identity.</param>
        /// <returns>Boolean value indicating whether the database is successfully dismounted or not.</returns>
        public bool DisMountDatabase(string strDatabaseIdentity)
        {
            // The method has the same structure as MountDatabase, with Dismount-Database as the
            // cmdlet.
            bool ExchangeServer2010 = false;
            bool bStatus = true;
            ExchangeServer2010 = isExchangeServer2010();
            // -Confirm:$false stops the cmdlet asking for confirmation, which a runspace without
            // an interactive host could not answer. The identity is quoted as in MountDatabase.
            string script = "Add-PSSnapin Microsoft.Exchange.Management.Powershell.Admin -erroraction silentlyContinue\nDismount-Database -Identity " + QuotePowerShell(strDatabaseIdentity) + " -Confirm:$false";
            // The snap-in swap depends on the Admin line being identical to the string being
            // searched for.
            if (ExchangeServer2010)
            {  script = script.Replace("Add-PSSnapin Microsoft.Exchange.Management.Powershell.Admin -erroraction silentlyContinue", "Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue"); }
            try
            {
                using Runspace runSpace = RunspaceFactory.CreateRunspace();
                runSpace.Open();
                Pipeline pipeLine = runSpace.CreatePipeline();
                pipeLine.Commands.AddScript(script);
                // As in MountDatabase, a thrown exception or a written error turns the result into
                // false. The collected text is not inspected.
                pipeLine.Commands.Add("Out-String");
                Collection<PSObject> PSOutput = pipeLine.Invoke();
                // Errors written without stopping turn the result to false, as in MountDatabase.
                if (pipeLine.Error.Count > 0)
                    bStatus = false;
                // Closed explicitly on the normal path. On the exception path the using
                // declaration disposes the runspace.
                runSpace.Close();
                StringBuilder stringBuilder = new StringBuilder();
                foreach (PSObject obj in PSOutput)
                {
                    stringBuilder.AppendLine(obj.ToString());
                }
            }
            catch (Exception)
            {
                // Any exception, including one from opening the runspace, gives false.
                bStatus = false;
            }
            // true means the script ran without an exception and without a written error.
            return bStatus;
        }
        /// <summary>
        /// This method checks whether it's a Exchange 2010 server
        /// </summary>
        /// <returns>Boolean value indicating if it's a Exchange 2010 server.</returns>
        public bool isExchangeServer2010()        
        {
            // Starts false. If neither registry key exists, the method returns false and callers
            // use the Admin snap-in.
            bool ExchangeServer2010 = false;
            try
            {
                // Registry.LocalMachine is the HKEY_LOCAL_MACHINE root. Key names are matched
                // without regard to case, so "exchange" finds the key in any casing.
                RegistryKey rk = Registry.LocalMachine;
                // OpenSubKey with only a path opens the key read-only and returns null when it is
                // missing, rather than throwing.
                RegistryKey ExchangeKey = rk.OpenSubKey(@"SOFTWARE\Microsoft\exchange");
                // Without this key, the numeric check is skipped and only the second key can set
                // the flag.
                if (ExchangeKey != null)
                {
                    // Opens the same key a second time into rk. That handle is closed at rk.Close
                    // below, and the first handle is closed through ExchangeKey.
                    rk = rk.OpenSubKey(@"SOFTWARE\Microsoft\exchange");                   
                    // Only the names of the direct subkeys are read, not their values.
                    string[] sSubkeysNumeric =  rk.GetSubKeyNames();
                    foreach (string subkey in sSubkeysNumeric)
                    {
                        // Only subkey names containing a dot are examined by the character test
                        // below.
                        if (subkey.Contains("."))
                        {
                            // Takes the two characters at indexes 1 and 2. For a name "v14.3" that
                            // gives "14", and for "v8.0" it gives "8.". A dotted name shorter than
                            // three characters, such as "1.", makes Substring throw. The catch
                            // then returns the flag as it stands, and the second key is not
                            // checked.
                            string SubkeyNumeric = subkey.Substring(1, 2);
                            // An exact, case-sensitive comparison with the two-character text
                            // "14".
                            if (SubkeyNumeric == "14")
                            {
                                // The loop continues after a match, but the flag is only ever set
                                // to true, so later names cannot clear it.
                                ExchangeServer2010 = true;
                                
                            }
                        
                        }
                    }
                    // Closing the second handle and then the first releases both handles opened
                    // for this key.
                    rk.Close();
                    ExchangeKey.Close();
                }
                // The second key is checked whatever the first gave, and it can only turn the flag
                // true.
                rk = Registry.LocalMachine;
                // A missing key gives null here as well, and the block is then skipped.
                ExchangeKey = rk.OpenSubKey(@"SOFTWARE\Microsoft\exchangeserver");
                if (ExchangeKey != null)
                {
                    rk = rk.OpenSubKey(@"SOFTWARE\Microsoft\exchangeserver");                    
                    // The subkey names are tested as plain text, with no dot required.
                    string[] sSubkeysText = rk.GetSubKeyNames();
                    foreach (string subkey in sSubkeysText)
                    {
                        // Matches "14" anywhere in the name. "X14", "140" and "2014" all set the
                        // flag, and "1-4" does not.
                        if (subkey.Contains("14"))
                        {
                            ExchangeServer2010 = true;
                        }
                    }
                    rk.Close();
                    ExchangeKey.Close();
                }
            }
            catch (Exception)
            {
            }
            // Returns the flag. Any exception from the registry, such as access being denied,
            // returns whatever was found before it.
            return ExchangeServer2010;
        }

        // <summary>        
        /// This method gets the version of the Exchange server installed.
        /// </summary>
        /// <returns>The version of the Exchange server installed.</returns>
        private string GetServerVersion()
        {
            // Queries the admindisplayversion property of the local host's Exchange server object
            // and returns it as text. It returns "" when nothing is found or anything fails.
            string script = "";
            string strVersion = "";
            bool ExchangeServer2010 = false;
            // Chooses the snap-in for the query. This is a separate registry read from the one its
            // callers make.
            ExchangeServer2010 = isExchangeServer2010();            
            try
            {                
                using Runspace runSpace = RunspaceFactory.CreateRunspace();
                runSpace.Open();
                // Get-ExchangeServer is asked for the local host only, so the version is that of the
                // server the Server element names.
                script = "Add-PSSnapin Microsoft.Exchange.Management.Powershell.Admin -erroraction silentlyContinue\nGet-ExchangeServer -Identity " + QuotePowerShell(Dns.GetHostName()) + " -Status | Select admindisplayversion";
                // Swaps the snap-in line for the E2010 one, under the same rule that the two
                // strings must match exactly.
                if (ExchangeServer2010)
                { script = script.Replace("Add-PSSnapin Microsoft.Exchange.Management.Powershell.Admin -erroraction silentlyContinue", "Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue"); }
                Pipeline pipeLine = runSpace.CreatePipeline();                
                pipeLine.Commands.AddScript(script);
                // A terminating error jumps to the catch. A written error just leaves the output
                // empty, and the method then returns "".
                Collection<PSObject> PSOutput = pipeLine.Invoke();
                runSpace.Close();                
                // If several objects come back, the last non-null version wins. For one identity,
                // one object is expected.
                foreach (PSObject obj in PSOutput)
                {                    
                    // Select creates admindisplayversion on every result, so only its value is
                    // tested for null.
                    if (obj.Properties["admindisplayversion"].Value != null)
                    {
                        strVersion = obj.Properties["admindisplayversion"].Value.ToString();
                    }
                }
               
            }
            catch (Exception)
            {
                // Failure is reported as "". Callers put that into the Server element's
                // admindisplayversion attribute as it is.
                strVersion = "";
            }
            // The value is the ToString text of the version object.
            return strVersion;
        }

        /// <summary>
        /// This method gets the detailed user account information present in answer file.
        /// </summary>
        /// <param name="strUserInfoXMLPath">The file name where the user information is to be saved.</param>     
        public void GetUserAccountInformation(string strUserInfoXMLPath)
        {
            // Writes one Server element holding a User element for each user that get-user lists.
            // Inside each User is a UserInformation element whose attributes are that user's
            // properties. Exceptions are passed on unchanged.
            try
            {
                // The target file is created or overwritten (append is false) before any query
                // runs. If a later query fails, the file holds only the lines written so far, the
                // writer is closed on the way out, and the exception is passed on to the caller.
                using StreamWriter sw = new StreamWriter(strUserInfoXMLPath, false);
                // strRes holds each line before it is written, and strVal holds each finished
                // attribute value with its closing quote.
                string strRes = "";
                string strVal = "";
                // The snap-in choice is made once and used for both the list query and each
                // per-user query.
                bool ExchangeServer2010 = isExchangeServer2010();                
                string script = "";
                // get-user with no arguments lists every user the cmdlet returns under its
                // defaults. The list query and the per-user queries load the same snap-in.
                if (!ExchangeServer2010)
                {
                       script = @"Add-PSSnapin Microsoft.Exchange.Management.Powershell.Admin -erroraction silentlyContinue
get-user" + "\n";
                }
                else
                {
                     script =@"Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue
get-user" + "\n";
                }
              // The host name goes only into the Server element. The queries here are not filtered
              // by server.
              string strMachineName = Dns.GetHostName();
                    using Runspace runSpace = RunspaceFactory.CreateRunspace();
                    // The Server start tag is written before the runspace opens. If the open
                    // fails, the file keeps this single line when the exception passes out.
                    strRes = "<Server Name=\"" + strMachineName + "\">";
                    sw.WriteLine(strRes);
                    // The list query runs in its own runspace, and every user is then queried
                    // again in a second runspace.
                    runSpace.Open();
                    Pipeline pipeLine = runSpace.CreatePipeline();
                    pipeLine.Commands.AddScript(script);
                    // All users are fetched before any detail query runs, so the loop works from a
                    // fixed list.
                    Collection<PSObject> PSOutput = pipeLine.Invoke();
                    runSpace.Close();
                    // One User element per listed user, in the order get-user returned them.
                    foreach (PSObject obj in PSOutput)
                    {
                        // The user object's ToString text serves as its identity, and only its
                        // last path segment is kept.
                        string strIdentity = obj.ToString();
                        // LastIndexOf returns -1 when there is no slash, and Substring(0) then
                        // keeps the whole string.
                        int iPos = strIdentity.LastIndexOf('/');
                        // For "corp.local/Users/user1" this leaves "user1". That short name is
                        // written into the element and used to query the user again.
                        strIdentity = strIdentity.Substring(iPos + 1);
                        // The User opening tag is written without a line end, so the first line
                        // written for a user holds both elements. A user whose query below returns
                        // nothing still gets its opening tag before the closing one.
                        strRes = "<User Name=\"" + SecurityElement.Escape(strIdentity) + "\">";
                        sw.Write(strRes);
                        strRes = "";
                        string script1 = "";
                        // The detail query uses the same snap-in as the list query.
                        if (!ExchangeServer2010)
                        {
                            script1 = @"Add-PSSnapin Microsoft.Exchange.Management.Powershell.Admin -erroraction silentlyContinue
Get-user *username*";
                        }
                        else
                        {
                            script1 = @"Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue
Get-user *username*";
                        }
                        // The placeholder is replaced with the quoted short name. A name a'b
                        // becomes 'a''b', so the quote stays inside the literal.
                        script1 = script1.Replace("*username*", QuotePowerShell(strIdentity));
                        using Runspace runSpace1 = RunspaceFactory.CreateRunspace();
                        // A separate runspace for each user. Each one is disposed when its loop
                        // pass ends.
                        runSpace1.Open();
                        Pipeline pipeLine1 = runSpace1.CreatePipeline();
                        pipeLine1.Commands.AddScript(script1);
                        // A terminating error here ends the export. The file then keeps the lines
                        // written so far, and the exception reaches the caller.
                        Collection<PSObject> PSOutput1 = pipeLine1.Invoke();
                        runSpace1.Close();
                        // Each returned object starts a UserInformation element in strRes.
                        foreach (PSObject obj1 in PSOutput1)
                        {
                            string strName = "";
                            string strValue = "";
                               // The start tag is left open so the properties below become its
                               // attributes.
                               strRes += "<UserInformation ";
                            
                                // Walks every property the PSObject exposes for this user, in the
                                // order it lists them. Each property name becomes an attribute
                                // name unchanged.
                                foreach (PSPropertyInfo info in obj1.Properties)
                                {
                                    strName = info.Name;
                                    string name = "Name";
                                    // Name and ProtocolSettings are never written. Equals here is
                                    // ordinal and case-sensitive, so "name" would still be
                                    // written.
                                    if (!strName.Equals(name) && ! strName.Equals("ProtocolSettings"))
                                    {
                                        
                                            // A property with a null value is left out of the
                                            // element entirely.
                                            if (info.Value != null)
                                            {
                                                object o = info.Value;
                                                // Collection values are joined with commas.
                                                // ["a","b"] gives "a,b," and the trim below turns
                                                // that into "a,b".
                                                if (o is System.Collections.ICollection)
                                                {
                                                    System.Collections.ICollection coll = (System.Collections.ICollection)o;
                                                    foreach (object oVal in coll)
                                                    {
                                                        // Each item's ToString is used, and items are not
                                                        // escaped until the whole joined string is.
                                                        strValue += oVal.ToString() + ",";
                                                    }
                                                    int iLen;
                                                    iLen = strValue.Length;
                                                    // An empty collection leaves strValue empty, so
                                                    // nothing is trimmed and the attribute is written as
                                                    // X = "".
                                                    if (iLen > 0)
                                                    {
                                                        char cRem;
                                                        cRem = strValue[iLen - 1];
                                                        if (cRem.Equals(','))
                                                            strValue = strValue.Remove(iLen - 1, 1);
                                                    }
                                                }
                                                else
                                                {
                                                    // Scalar values use their ToString text, for example
                                                    // True for a Boolean.
                                                    strValue = info.Value.ToString();
                                                }
                                                // & must be replaced first. If it were replaced
                                                // later, the & in the &lt; and &gt; just produced
                                                // would be escaped again into &amp;lt;. The quote
                                                // is escaped so that it cannot end the attribute.
                                                strValue = strValue.Replace("&", "&amp;");
                                                strValue = strValue.Replace("<", "&lt;");
                                                strValue = strValue.Replace(">", "&gt;");
                                                strValue = strValue.Replace("\"", "&quot;");
                                                // § is written as its numeric character reference,
                                                // which XML readers turn back into the same
                                                // character.
                                                strValue = strValue.Replace("§", "&#167;");
                                                // Together with the next two lines this writes name
                                                // = "value" followed by a space, for example City =
                                                // "Oslo". XML allows the spaces around the equals
                                                // sign.
                                                strVal = strValue + "\"";
                                                strRes = strRes + strName + " = \"";
                                                strRes = strRes + strVal + " ";
                                                // Reset so the next property starts empty. The
                                                // collection branch appends with +=, so without this
                                                // reset values would run into each other.
                                                strValue = "";
                                            }
                                        
                                    }
                                }
                            // Closes the start tag and the element in one step, leaving the
                            // element empty.
                            strRes += "></UserInformation>";
                            // WriteLine ends the line that the User start tag began without a line
                            // end.
                            sw.WriteLine(strRes);
                        }
                        // Closes the User element even when the detail query returned nothing.
                        strRes = "</User>";
                        sw.WriteLine(strRes);
                    }
                
                    // Closes the Server element after all users have been written.
                    strRes = "</Server>";
                    sw.WriteLine(strRes);
                    // Close flushes and closes the file here. Disposing the writer again at the
                    // end of the using scope has no further effect.
                    sw.Close();
            }
            catch (Exception)
            {
                // throw without an argument passes the exception on with its original stack trace.
                throw;
            }
        }

        /// <summary>
        /// This method gets the mailbox information of the users.
        /// </summary>
        /// <param name="strMailboxInfoXMLPath">The file path where the information is to be saved.</param>
        public void GetMailboxInformation(string strMailboxInfoXMLPath)
        {
            // Same layout as GetUserAccountInformation but built from get-Mailbox: one User
            // element per mailbox, holding that mailbox's properties. The target file is created
            // or overwritten before any query runs, so a failure leaves a partial file and the
            // exception goes to the caller.
            try
            {
                using StreamWriter sw = new StreamWriter(strMailboxInfoXMLPath, false);
                // strRes and strVal play the same roles as in the user export.
                string strRes = "";
                string strVal = "";
                // One registry read decides the snap-in for both the list query and the
                // per-mailbox queries.
                bool ExchangeServer2010 = isExchangeServer2010(); 
                string script = "";
                // get-Mailbox with no arguments lists every mailbox the cmdlet returns under its
                // defaults.
                if (!ExchangeServer2010)
                {
                      script = @"Add-PSSnapin Microsoft.Exchange.Management.Powershell.Admin -erroraction silentlyContinue
get-Mailbox" + "\n";
                }
                else
                {
                     script = @"Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue
get-Mailbox" + "\n";
                }
                // The host name only labels the Server element. The mailbox queries are not
                // filtered by it.
                string strMachineName = Dns.GetHostName();
               using Runspace runSpace = RunspaceFactory.CreateRunspace();
                    // Written before the runspace opens, so even an early failure leaves this line
                    // in the file.
                    strRes = "<Server Name=\"" + strMachineName + "\">";
                    sw.WriteLine(strRes);
                    runSpace.Open();
                    Pipeline pipeLine = runSpace.CreatePipeline();
                    pipeLine.Commands.AddScript(script);
                    // A terminating error here means no User elements are written, and the
                    // exception reaches the caller.
                    Collection<PSObject> PSOutput = pipeLine.Invoke();
                    runSpace.Close();
                    // One User element per listed mailbox, in the order returned.
                    foreach (PSObject obj in PSOutput)
                    {
                        // The mailbox object's ToString text is cut to its last path segment to
                        // give the identity.
                        string strIdentity = obj.ToString();
                        int iPos = strIdentity.LastIndexOf('/');
                        // With no slash in the text, Substring(0) keeps the whole string.
                        strIdentity = strIdentity.Substring(iPos + 1);
                        strRes = "<User Name=\"" + SecurityElement.Escape(strIdentity) + "\">";
                        sw.Write(strRes);
                        strRes = "";
                        string script1 = "";

                        if (!ExchangeServer2010)
                        {
                              script1 = @"Add-PSSnapin Microsoft.Exchange.Management.Powershell.Admin -erroraction silentlyContinue
Get-Mailbox *username*";
                        }
                        else
                        {
                        script1 = @"Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue
Get-Mailbox *username*";
                        }
                        // The short name is quoted before it replaces the placeholder, so quotes
                        // in the name are doubled.
                        script1 = script1.Replace("*username*", QuotePowerShell(strIdentity));
                        using Runspace runSpace1 = RunspaceFactory.CreateRunspace();
                        runSpace1.Open();
                        Pipeline pipeLine1 = runSpace1.CreatePipeline();
                        pipeLine1.Commands.AddScript(script1);
                        // Each mailbox is queried again in its own runspace, one per User element.
                        Collection<PSObject> PSOutput1 = pipeLine1.Invoke();
                        runSpace1.Close();
                        // Each object returned for this mailbox adds a UserInformation element.
                        foreach (PSObject obj1 in PSOutput1)
                        {
                            string strName = "";
                            string strValue = "";
                            // Left open for the attribute pairs that follow.
                            strRes += "<UserInformation ";

                                foreach (PSPropertyInfo info in obj1.Properties)
                                {
                                    strName = info.Name;
                                    string name = "Name";
                                    // As in the user export, Name and ProtocolSettings are skipped
                                    // under case-sensitive comparison.
                                    if (!strName.Equals(name) && !strName.Equals("ProtocolSettings"))
                                    {

                                        if (info.Value != null)
                                        {
                                            object o = info.Value;
                                            // Collections such as address lists are joined with
                                            // commas, and the trailing comma is removed.
                                            if (o is System.Collections.ICollection)
                                            {
                                                System.Collections.ICollection coll = (System.Collections.ICollection)o;
                                                foreach (object oVal in coll)
                                                {
                                                    strValue += oVal.ToString() + ",";
                                                }
                                                int iLen;
                                                iLen = strValue.Length;
                                                // An empty collection stays "" and is written as an
                                                // empty attribute.
                                                if (iLen > 0)
                                                {
                                                    char cRem;
                                                    cRem = strValue[iLen - 1];
                                                    if (cRem.Equals(','))
                                                        strValue = strValue.Remove(iLen - 1, 1);
                                                }
                                            }
                                            else
                                            {
                                                // Non-collection values are written with their
                                                // ToString text.
                                                strValue = info.Value.ToString();
                                            }
                                            // & is escaped before the other characters so that the
                                            // entities produced are not escaped a second time.
                                            strValue = strValue.Replace("&", "&amp;");
                                            strValue = strValue.Replace("<", "&lt;");
                                            strValue = strValue.Replace(">", "&gt;");
                                            strValue = strValue.Replace("\"", "&quot;");
                                            // § becomes its numeric character reference after the
                                            // other replacements, so its & is not escaped again.
                                            strValue = strValue.Replace("§", "&#167;");
                                            strVal = strValue + "\"";
                                            strRes = strRes + strName + " = \"";
                                            strRes = strRes + strVal + " ";
                                            // Reset because the collection branch appends, and a
                                            // leftover value would otherwise prefix the next
                                            // property.
                                            strValue = "";
                                        }

                                    }
                                }
                            // The UserInformation element is closed straight after its attributes.
                            strRes += "></UserInformation>";
                            sw.WriteLine(strRes);
                        }
                        // Written even when the detail query returned nothing, so every User start
                        // tag is matched.
                        strRes = "</User>";
                        sw.WriteLine(strRes);
                    }
                
                    // Closes the root element after the last mailbox.
                    strRes = "</Server>";
                    sw.WriteLine(strRes);
                    sw.Close();
            }
            catch (Exception)
            {
                // The exception is passed on with its stack trace intact.
                throw;
            }
        }

        /// <summary>
        /// This method creates mailbox on destination machine pertaining to the tag name and password given.
        /// </summary>
        /// <param name="strMailboxTagXmlPath">The tag name given to be matched.</param>
        /// <param name="strpassword">The password for the mail box on destination machine.</param>
        /// <returns>String indicating whether backup tool successfully restored user mailbox information.</returns>
        public string CreateMailbox(string strMailboxTagXmlPath, string strpassword)
        {
            // An empty return value means new-mailbox ran without throwing. Any other value is an
            // exception message.
            string str = "";
            try
            {
                // The password is taken as given. Nothing here checks it before the cmdlet runs.
                string password = strpassword;
                // Unlike the scripted methods, the snap-in is imported by the initial session state.
                // If it cannot be imported, the runspace still opens, New-Mailbox fails when the
                // pipeline runs, and that error is returned as text rather than ignored.
                InitialSessionState runspaceConfiguration = InitialSessionState.CreateDefault();

                // The registry decides which snap-in name is imported into the session state.
                bool ExchangeServer2010 = isExchangeServer2010();
                if (!ExchangeServer2010)
                {
                    // ImportPSModule is given the snap-in name as a module to load when the
                    // runspace opens.
                    runspaceConfiguration.ImportPSModule(new[] { "Microsoft.Exchange.Management.PowerShell.Admin" });
                }
                else
                {
                    runspaceConfiguration.ImportPSModule(new[] { "Microsoft.Exchange.Management.PowerShell.E2010" });
                }
                using Runspace rs = RunspaceFactory.CreateRunspace(runspaceConfiguration);
                // Opening loads the imported snap-in, so the pipeline can call new-mailbox
                // directly without an Add-PSSnapin line.
                rs.Open();

                Pipeline pipeline = rs.CreatePipeline();                
                // A null password throws here, and the catch returns that message. An empty
                // password gives an empty SecureString.
                char[] passwordChars = password.ToCharArray();
                SecureString pass = new SecureString(); 
                // The characters are copied one by one into the SecureString, which is passed as
                // the password parameter's value.
                foreach (char c in passwordChars)
                {
                    pass.AppendChar(c);
                }
                // The using block disposes the pipeline after Invoke or when an exception leaves
                // it.
                using (Pipeline cmd = pipeline)
                {
                    using XmlTextReader reader = new XmlTextReader(strMailboxTagXmlPath);
                    // With no resolver, the reader does not fetch external DTDs or entities that
                    // the file refers to.
                    reader.XmlResolver = null;
                    // One command is built for the whole file. Qualifying attributes from every
                    // element in document order feed the same new-mailbox call, so the file
                    // describes exactly one mailbox.
                    Command command = new Command("new-mailbox");                   
                    string strAttrName = null;
                    string strAttrValue = null;
                    // Read visits every node in document order until the end of the file.
                    // Malformed XML throws, and its message is returned.
                    while (reader.Read())
                    {                        
                        // Both values are cleared at the start of each node, so nothing carries
                        // over from the previous node.
                        strAttrName = "";
                        strAttrValue = "";
                        switch (reader.NodeType)
                        {
                            // Only element nodes carry the attributes that are turned into
                            // parameters.
                            case (XmlNodeType.Element):                                
                                // The element's own name is overwritten by the first attribute
                                // name, so element names play no part in the command.
                                strAttrName = reader.Name;                              
                                // Walks the element's attributes in order. The next Read continues
                                // from the last attribute to the following node.
                                while (reader.MoveToNextAttribute())
                                {
                                    strAttrName = reader.Name;                                  
                                    strAttrValue = reader.Value;                                    
                                    // Attributes with an empty value are skipped, so Alias="" adds
                                    // no parameter.
                                    if (strAttrName != null && strAttrName != "" && (strAttrValue != null && strAttrValue != ""))
                                    {
                                        // Only the names listed below become parameters, and they
                                        // are matched case-sensitively, so "alias" is ignored.
                                        // Values stay strings and PowerShell converts them to the
                                        // parameter type when binding, except the Boolean
                                        // ResetPasswordOnNextLogon, which PowerShell does not bind
                                        // from text: Convert.ToBoolean takes "True" or "False" in
                                        // any casing, and other text throws, whose message the
                                        // method returns. If the same name appears on two
                                        // elements, it is added twice.
                                        if (strAttrName == "Alias")
                                        {
                                            strAttrValue = reader.Value;
                                            command.Parameters.Add(strAttrName, strAttrValue);
                                        }
                                        else if (strAttrName == "Database")
                                        {
                                            strAttrValue = reader.Value;
                                            command.Parameters.Add(strAttrName, strAttrValue);
                                        }
                                        else if (strAttrName == "Name")
                                        {
                                            strAttrValue = reader.Value;
                                            command.Parameters.Add(strAttrName, strAttrValue);
                                        }
                                        else if (strAttrName == "DisplayName")
                                        {
                                            strAttrValue = reader.Value;
                                            command.Parameters.Add(strAttrName, strAttrValue);
                                        }
                                        else if (strAttrName == "UserPrincipalName")
                                        {
                                            strAttrValue = reader.Value;
                                            command.Parameters.Add(strAttrName, strAttrValue);
                                        }
                                        else if (strAttrName == "Equipment")
                                        {
                                            strAttrValue = reader.Value;
                                            command.Parameters.Add(strAttrName, strAttrValue);
                                        }
                                        else if (strAttrName == "LinkedDomainController")
                                        {
                                            strAttrValue = reader.Value;
                                            command.Parameters.Add(strAttrName, strAttrValue);
                                        }
                                        else if (strAttrName == "LinkedMasterAccount")
                                        {
                                            strAttrValue = reader.Value;
                                            command.Parameters.Add(strAttrName, strAttrValue);
                                        }
                                        else if (strAttrName == "Room")
                                        {
                                            strAttrValue = reader.Value;
                                            command.Parameters.Add(strAttrName, strAttrValue);
                                        }
                                        else if (strAttrName == "Shared")
                                        {
                                            strAttrValue = reader.Value;
                                            command.Parameters.Add(strAttrName, strAttrValue);
                                        }
                                        else if (strAttrName == "ActiveSyncMailboxPolicy")
                                        {
                                            strAttrValue = reader.Value;
                                            command.Parameters.Add(strAttrName, strAttrValue);
                                        }
                                        else if (strAttrName == "DomainController")
                                        {
                                            strAttrValue = reader.Value;
                                            command.Parameters.Add(strAttrName, strAttrValue);
                                        }
                                        else if (strAttrName == "Confirm")
                                        {
                                            strAttrValue = reader.Value;
                                            command.Parameters.Add(strAttrName, strAttrValue);
                                        }
                                        else if (strAttrName == "FirstName")
                                        {
                                            strAttrValue = reader.Value;
                                            command.Parameters.Add(strAttrName, strAttrValue);
                                        }
                                        else if (strAttrName == "Initials")
                                        {
                                            strAttrValue = reader.Value;
                                            command.Parameters.Add(strAttrName, strAttrValue);
                                        }
                                        else if (strAttrName == "LastName")
                                        {
                                            strAttrValue = reader.Value;
                                            command.Parameters.Add(strAttrName, strAttrValue);
                                        }
                                        else if (strAttrName == "LinkedCredential")
                                        {
                                            strAttrValue = reader.Value;
                                            command.Parameters.Add(strAttrName, strAttrValue);
                                        }
                                        else if (strAttrName == "ManagedFolderMailboxPolicy")
                                        {
                                            strAttrValue = reader.Value;
                                            command.Parameters.Add(strAttrName, strAttrValue);
                                        }
                                        else if (strAttrName == "ManagedFolderMailboxPolicyAllowed")
                                        {
                                            strAttrValue = reader.Value;
                                            command.Parameters.Add(strAttrName, strAttrValue);
                                        }
                                        else if (strAttrName == "OrganizationalUnit")
                                        {
                                            strAttrValue = reader.Value;
                                            command.Parameters.Add(strAttrName, strAttrValue);
                                        }
                                        else if (strAttrName == "ResetPasswordOnNextLogon")
                                        {
                                            strAttrValue = reader.Value;
                                            // For example, "true" or "FALSE" add a Boolean. "yes"
                                            // or "1" throw FormatException, and that message is
                                            // returned without the cmdlet running.
                                            command.Parameters.Add(strAttrName, System.Convert.ToBoolean(reader.Value));
                                        }
                                        else if (strAttrName == "SamAccountName")
                                        {
                                            strAttrValue = reader.Value;
                                            command.Parameters.Add(strAttrName, strAttrValue);
                                        }
                                        else if (strAttrName == "TemplateInstance")
                                        {
                                            strAttrValue = reader.Value;
                                            command.Parameters.Add(strAttrName, strAttrValue);
                                        }
                                        else if (strAttrName == "UseRusServer")
                                        {
                                            strAttrValue = reader.Value;
                                            command.Parameters.Add(strAttrName, strAttrValue);
                                        }
                                        else if (strAttrName == "WhatIf")
                                        {
                                            strAttrValue = reader.Value;
                                            command.Parameters.Add(strAttrName, strAttrValue);
                                        }
                                    }
                                }                                
                                // Leaves the switch after all of this element's attributes have
                                // been handled.
                                break;
                            case (XmlNodeType.Text):                                
                                strAttrValue = reader.Value;
                                break;                            
                            case (XmlNodeType.EndElement):
                                strAttrName = reader.Name;
                                break;                           
                            case (XmlNodeType.Attribute):
                                break;                            
                        }
                    }
                    // The password is added once, after all file parameters. PowerShell matches
                    // parameter names without regard to case, so "password" binds to Password.
                    command.Parameters.Add("password", pass);
                    // The pipeline holds just this one command, with no script text.
                    pipeline.Commands.Add(command);
                    // A binding or cmdlet failure throws here and is returned as the message. The
                    // runspace is still closed on that path, when rs is disposed.
                    pipeline.Invoke();                  
                }
                // Closed here only on success. On failure the using declaration disposes the
                // runspace.
                rs.Close();
            }
            catch (Exception e)
            {
                // Any failure, such as a missing file, bad XML, a conversion error or a cmdlet
                // error, comes back as its message.
                str = e.Message;
                return str;
            }
            // "" reports success to the caller.
            return str;
        }
        /// <summary>
        /// To check whether the mailbox exists on Exchange server or not.
        /// </summary>
        /// <param name="MailboxName">The name of the Mailbox.</param>
        /// <returns>True if mail exists, false otherwise.</returns>
        public Boolean IsMailboxExist(string MailboxName)
        {
            // Starts false, and every failure path returns this value unchanged.
            Boolean result = false;
            try
            {
                // The registry read chooses the snap-in for the Get-Mailbox query.
                bool ExchangeServer2010 = isExchangeServer2010();
                string script1 = "";
                if (!ExchangeServer2010)
                {
                    // The placeholder is replaced with the quoted name below.
                    script1 = @"Add-PSSnapin Microsoft.Exchange.Management.Powershell.Admin -erroraction silentlyContinue
Get-Mailbox *username*";
                }
                else
                {
                    script1 = @"Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue
Get-Mailbox *username*";
                }
                // Quoting keeps a name with spaces or quotes as one argument. A null name becomes
                // ''.
                script1 = script1.Replace("*username*", QuotePowerShell(MailboxName));
                using Runspace runSpace1 = RunspaceFactory.CreateRunspace();
                // A new runspace for this single check, disposed when the try block ends.
                runSpace1.Open();
                Pipeline pipeLine1 = runSpace1.CreatePipeline();
                pipeLine1.Commands.AddScript(script1);
                // A name that matches nothing yields no output objects. Whether the cmdlet writes
                // an error or throws, the result is false.
                Collection<PSObject> MailboxInfo = pipeLine1.Invoke();
                // Any returned object counts. A name matching several mailboxes also gives true.
                if (MailboxInfo.Count != 0)
                    result = true;
                runSpace1.Close();

            }
            catch (Exception)
            {
                // An exception from opening, invoking or closing gives false, the same answer as a
                // missing mailbox.
                return result;
            }
            // true only when Get-Mailbox returned at least one object.
            return result;
        }
    
        /// <summary>
        /// This method updates the existing account of the user on the destination with the detailed user information.
        /// </summary>
        /// <param name="strUserTagXmlPath">The tag name given to be matched.</param>
        public void SetUserInformation(string strUserTagXmlPath)
        {
            // Reads an XML file and turns the attributes of its elements into parameters of one
            // Set-User call. Exceptions are passed on to the caller.
            try
            {
                // The default session state is built first, and the snap-in is imported into it
                // below.
                InitialSessionState runspaceConfiguration = InitialSessionState.CreateDefault();
                // The registry decides which snap-in is imported, the same way as in
                // CreateMailbox.
                bool ExchangeServer2010 = isExchangeServer2010();
                if (!ExchangeServer2010)
                {
                    runspaceConfiguration.ImportPSModule(new[] { "Microsoft.Exchange.Management.PowerShell.Admin" });
                }
                else
                {
                    runspaceConfiguration.ImportPSModule(new[] { "Microsoft.Exchange.Management.PowerShell.E2010" });
                }
                using Runspace rs = RunspaceFactory.CreateRunspace(runspaceConfiguration);
                // Opening loads the imported snap-in so Set-User can be called directly.
                rs.Open();

                // A single pipeline carries the one Set-User command.
                Pipeline pipeline = rs.CreatePipeline();
                // The using block disposes the pipeline after Invoke or on an exception.
                using (Pipeline cmd = pipeline)
                {
                    using XmlTextReader reader = new XmlTextReader(strUserTagXmlPath);
                    // No external DTDs or entities are resolved while the file is read.
                    reader.XmlResolver = null;
                    // One Set-User command collects attributes from every element in the file, so
                    // the file describes changes for one user.
                    Command command = new Command("Set-User");                   
                    string strAttrName = null;
                    string strAttrValue = null;
                    // Read walks every node. A read or parse error throws and reaches the caller.
                    while (reader.Read())
                    {                        
                        strAttrName = "";
                        strAttrValue = "";
                        switch (reader.NodeType)
                        {
                            case (XmlNodeType.Element):                                
                                strAttrName = reader.Name;      
                                // Each attribute of the current element is examined in order.
                                while (reader.MoveToNextAttribute())
                                {
                                    // Cleared again for every attribute, so a skipped attribute
                                    // leaves nothing behind.
                                    strAttrName = "";
                                    strAttrValue = "";
                                    strAttrName = reader.Name;                                    
                                    strAttrValue = reader.Value;
                                    // Attributes with an empty value are skipped, so a property
                                    // cannot be cleared with an empty attribute.
                                    if (strAttrName !=null && strAttrName !="" && (strAttrValue!=null && strAttrValue!=""))
                                    {   
                                        // Equals compares ordinally and case-sensitively, so only
                                        // these exact names are passed on, each under the same
                                        // parameter name. All values stay strings for PowerShell
                                        // to convert. A name on two elements is added twice.
                                        // Identity is added only if the file carries it, like
                                        // every other parameter.
                                        if (strAttrName.Equals("Identity"))
                                            command.Parameters.Add("Identity", strAttrValue);
                                        else if (strAttrName.Equals("AssistantName"))
                                            command.Parameters.Add("AssistantName", strAttrValue);
                                        else if (strAttrName.Equals("City"))
                                            command.Parameters.Add("City", strAttrValue);
                                        else if (strAttrName.Equals("Company"))
                                            command.Parameters.Add("Company", strAttrValue);
                                        else if (strAttrName.Equals("Confirm"))
                                            command.Parameters.Add("Confirm", strAttrValue);
                                        else if (strAttrName.Equals("CountryOrRegion"))
                                            command.Parameters.Add("CountryOrRegion", strAttrValue);
                                        else if (strAttrName.Equals("CreateDTMFMap"))
                                            command.Parameters.Add("CreateDTMFMap", strAttrValue);
                                        else if (strAttrName.Equals("Department"))
                                            command.Parameters.Add("Department", strAttrValue);
                                        else if (strAttrName.Equals("DisplayName"))
                                            command.Parameters.Add("DisplayName", strAttrValue);
                                        else if (strAttrName.Equals("DomainController"))
                                            command.Parameters.Add("DomainController", strAttrValue);
                                        else if (strAttrName.Equals("Fax"))
                                            command.Parameters.Add("Fax", strAttrValue);
                                        else if (strAttrName.Equals("FirstName"))
                                            command.Parameters.Add("FirstName", strAttrValue);
                                        else if (strAttrName.Equals("HomePhone"))
                                            command.Parameters.Add("HomePhone", strAttrValue);
                                        else if (strAttrName.Equals("IgnoreDefaultScope"))
                                            command.Parameters.Add("IgnoreDefaultScope", strAttrValue);
                                        else if (strAttrName.Equals("Initials"))
                                            command.Parameters.Add("Initials", strAttrValue);
                                        else if (strAttrName.Equals("Instance"))
                                            command.Parameters.Add("Instance", strAttrValue);
                                        else if (strAttrName.Equals("LastName"))
                                            command.Parameters.Add("LastName", strAttrValue);
                                        else if (strAttrName.Equals("Manager"))
                                            command.Parameters.Add("Manager", strAttrValue);
                                        else if (strAttrName.Equals("MobilePhone"))
                                            command.Parameters.Add("MobilePhone", strAttrValue);
                                        else if (strAttrName.Equals("Name"))
                                            command.Parameters.Add("Name", strAttrValue);
                                        else if (strAttrName.Equals("Notes"))
                                            command.Parameters.Add("Notes", strAttrValue);
                                        else if (strAttrName.Equals("Office"))
                                            command.Parameters.Add("Office", strAttrValue);
                                        else if (strAttrName.Equals("OtherFax"))
                                            command.Parameters.Add("OtherFax", strAttrValue);
                                        else if (strAttrName.Equals("OtherTelephone"))
                                            command.Parameters.Add("OtherTelephone", strAttrValue);
                                        else if (strAttrName.Equals("Pager"))
                                            command.Parameters.Add("Pager", strAttrValue);
                                        else if (strAttrName.Equals("OtherHomePhone"))
                                            command.Parameters.Add("OtherHomePhone", strAttrValue);
                                        else if (strAttrName.Equals("Phone"))
                                            command.Parameters.Add("Phone", strAttrValue);
                                        else if (strAttrName.Equals("PhoneticDisplayName"))
                                            command.Parameters.Add("PhoneticDisplayName", strAttrValue);
                                        else if (strAttrName.Equals("PostalCode"))
                                            command.Parameters.Add("PostalCode", strAttrValue);
                                        else if (strAttrName.Equals("PostOfficeBox"))
                                            command.Parameters.Add("PostOfficeBox", strAttrValue);
                                        else if (strAttrName.Equals("SamAccountName"))
                                            command.Parameters.Add("SamAccountName", strAttrValue);
                                        else if (strAttrName.Equals("SimpleDisplayName"))
                                            command.Parameters.Add("SimpleDisplayName", strAttrValue);
                                        else if (strAttrName.Equals("StateOrProvince"))
                                            command.Parameters.Add("StateOrProvince", strAttrValue);
                                        else if (strAttrName.Equals("StreetAddress"))
                                            command.Parameters.Add("StreetAddress", strAttrValue);
                                        else if (strAttrName.Equals("TelephoneAssistant"))
                                            command.Parameters.Add("TelephoneAssistant", strAttrValue);
                                        else if (strAttrName.Equals("Title"))
                                            command.Parameters.Add("Title", strAttrValue);
                                        else if (strAttrName.Equals("UMDialPlan"))
                                            command.Parameters.Add("UMDialPlan", strAttrValue);
                                        else if (strAttrName.Equals("UserPrincipalName"))
                                            command.Parameters.Add("UserPrincipalName", strAttrValue);
                                        else if (strAttrName.Equals("UMDtmfMap"))
                                            command.Parameters.Add("UMDtmfMap", strAttrValue);
                                        else if (strAttrName.Equals("UseRusServer"))
                                            command.Parameters.Add("UseRusServer", strAttrValue);
                                        else if (strAttrName.Equals("WebPage"))
                                            command.Parameters.Add("WebPage", strAttrValue);
                                    }
                                }
                                break;  
                            case (XmlNodeType.Attribute):
                                break;                          
                            case (XmlNodeType.Text):
                                break;                            
                            case (XmlNodeType.EndElement):
                                break;

                        }
                    }
                    // The command is added once, after the whole file has been read.
                    pipeline.Commands.Add(command);
                    // A failure here, or in reading the file, is passed on to the caller by the
                    // catch below.
                    pipeline.Invoke();                    
                }
                // Closed here only on success. Otherwise the using declaration disposes the
                // runspace as the exception passes out.
                rs.Close();
            }
            catch (Exception)
            {
                // throw without an argument keeps the original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Sets the admin rights for the Administrator and Domain administrator accounts.
        /// </summary>
        /// <param name="UserName">The username string to add admin rights.</param>
        public void SetAdminRights(string UserName)
        {
            // The four strings are locals. The try block fills two of them, and the catch block
            // builds its text from the others.
            string strDisableOldUserResults = "";
            string strRemoveUserResults = "";
            string strUserEmailAddress = "";
            string strScript = "";
            // Four statements, each taking the same *user* placeholder. For "Domain Admins" and
            // then "Administrator", the script removes a FullAccess deny entry and then adds
            // FullAccess. PowerShell treats the curly double quotes as ordinary string delimiters.
            // The colon form binds $False to Confirm, so no prompt is raised.
            string script = @"Add-PSSnapin Microsoft.Exchange.Management.Powershell.Admin -erroraction silentlyContinue
Remove-MailboxPermission *user* -user “Domain Admins” -Deny -InheritanceType 'All' -AccessRights FullAccess -Confirm: $False
Add-MailboxPermission *user* -user “Domain Admins” -AccessRights FullAccess
Remove-MailboxPermission *user* -user “Administrator” -Deny -InheritanceType 'All' -AccessRights FullAccess -Confirm: $False
Add-MailboxPermission *user* -user “Administrator” -AccessRights FullAccess
";
            // The registry read chooses the snap-in line before the user name is inserted.
            bool ExchangeServer2010 = isExchangeServer2010();
            if (ExchangeServer2010)
            { script = script.Replace("Add-PSSnapin Microsoft.Exchange.Management.Powershell.Admin -erroraction silentlyContinue", "Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue"); }
          
            try
            {
                // The result is the quoted user name that replaces every placeholder.
                strUserEmailAddress = "";
                // The name is quoted once, and the same literal is used in all four statements.
                strUserEmailAddress = strUserEmailAddress + QuotePowerShell(UserName);
                strScript = "";
                strScript = script;
                // Replace changes every occurrence. For user u1 the first statement becomes
                // Remove-MailboxPermission 'u1' -user “Domain Admins” ... .
                strScript = strScript.Replace("*user*", strUserEmailAddress);
                using Runspace runSpace2 = RunspaceFactory.CreateRunspace();
                // The runspace is disposed when the try block ends, also on the exception path.
                runSpace2.Open();
                Pipeline pipeLine2 = runSpace2.CreatePipeline();
                pipeLine2.Commands.AddScript(strScript);
                // Out-String turns the output into text, which this method never reads.
                pipeLine2.Commands.Add("Out-String");
                // The statements run in order. One that writes an error without stopping does not
                // prevent the next, and pipeLine2.Error is not read.
                Collection<PSObject> PSOutput2 = pipeLine2.Invoke();
                runSpace2.Close();
            }
            catch (Exception ex)
            {
                strDisableOldUserResults = strDisableOldUserResults + ex.Message;
                strRemoveUserResults = strRemoveUserResults + "\n";
                strRemoveUserResults = strRemoveUserResults + strUserEmailAddress;
                strRemoveUserResults = strRemoveUserResults + "\n";
                strRemoveUserResults = strRemoveUserResults + "\n";
                strRemoveUserResults = strRemoveUserResults + strDisableOldUserResults;
                strRemoveUserResults = strRemoveUserResults + "\n";
            }
        }
        
        /// <summary>
        /// This method sets the property AllowFileRestore database representing the identity with Boolean value indicating whether to overwrite or not
        /// </summary>
        /// <param name="strDatabaseIdentity">The name of Exchange database identity e.g, DatabaseMailbox1</param>
        /// <param name="bPrivateDatabase">True if it's a private database, false if its public database.</param>
        /// <param name="OverwriteDatabase">Boolean value indicating whether to overwrite or not.</param>
        /// <returns>Boolean value indicating whether the property was set successfully or not.</returns>
        public bool SetRestoreOverwrittenFlag(string strDatabaseIdentity, Boolean bPrivateDatabase, Boolean OverwriteDatabase)
        {
            // The result starts true, and only an exception changes it.
            bool ExchangeServer2010 = false;
            bool bStatus = true;
            string sOverWriteStatus = "";
            ExchangeServer2010 = isExchangeServer2010();
            // The Boolean is turned into the PowerShell literals $true or $false, which are
            // inserted without quotes.
            if (OverwriteDatabase == true)
                sOverWriteStatus = "$true";
            else
                sOverWriteStatus = "$false";
            string script = "";
            // true selects Set-MailboxDatabase, and false selects Set-PublicFolderDatabase.
            if (bPrivateDatabase == true)
            {
                // For identity DB1 and overwrite true this gives Set-MailboxDatabase -Identity
                // 'DB1' -AllowFileRestore $true.
                script = "Add-PSSnapin Microsoft.Exchange.Management.Powershell.Admin -erroraction silentlyContinue\nSet-MailboxDatabase -Identity " + QuotePowerShell(strDatabaseIdentity) + " -AllowFileRestore " + sOverWriteStatus;
            }
            else
            {
                // Same form for public folder databases. The identity is quoted, and the flag
                // literal is not.
                script = "Add-PSSnapin Microsoft.Exchange.Management.Powershell.Admin -erroraction silentlyContinue\nSet-PublicFolderDatabase -Identity " + QuotePowerShell(strDatabaseIdentity) + " -AllowFileRestore " + sOverWriteStatus;
            }
            // The snap-in swap works only while the Admin line matches the searched string
            // exactly.
            if (ExchangeServer2010)
            {  script = script.Replace("Add-PSSnapin Microsoft.Exchange.Management.Powershell.Admin -erroraction silentlyContinue", "Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue"); }
            try
            {
                using Runspace runSpace = RunspaceFactory.CreateRunspace();
                runSpace.Open();
                Pipeline pipeLine = runSpace.CreatePipeline();
                pipeLine.Commands.AddScript(script);
                // The output is turned into text and collected below, but the result does not
                // depend on it.
                pipeLine.Commands.Add("Out-String");
                // The result becomes false only when Invoke throws. Errors written without
                // stopping leave it true, as pipeLine.Error is not read.
                Collection<PSObject> PSOutput = pipeLine.Invoke();
                runSpace.Close();
                StringBuilder stringBuilder = new StringBuilder();
                foreach (PSObject obj in PSOutput)
                {
                    stringBuilder.AppendLine(obj.ToString());
                }
            }
            catch (Exception)
            {
                // Opening, invoking or closing failures all give false, and the message is
                // dropped.
                bStatus = false;
            }
            // true means the script ran without throwing.
            return bStatus;
        }  

        /// <summary>
        /// This method creates the storage group on exchange server machine
        /// </summary>
        /// <param name="strStorageGroupName">The Storage Group name</param>
        /// <param name="strLogFolderPath">The Log Folder path.</param>
        public void CreateStorageGroup(string strStorageGroupName, string strLogFolderPath)
        {
            // The storage group is created on the local host.
            string strMachineName = Dns.GetHostName();
            // Always loads the Admin snap-in, with no registry check. All three values are quoted,
            // and the colon form binds the quoted path to LogFolderPath.
            string script = "Add-PSSnapin Microsoft.Exchange.Management.Powershell.Admin -erroraction silentlyContinue\n New-StorageGroup -Name " + QuotePowerShell(strStorageGroupName) + " -Server " + QuotePowerShell(strMachineName) + " -LogFolderPath: " + QuotePowerShell(strLogFolderPath);          
            try
            {
                using Runspace runSpace2 = RunspaceFactory.CreateRunspace();
                runSpace2.Open();
                Pipeline pipeLine2 = runSpace2.CreatePipeline();
                pipeLine2.Commands.AddScript(script);
                // A terminating error throws and is passed to the caller. A written error does not
                // throw and is not read.
                Collection<PSObject> PSOutputs = pipeLine2.Invoke();
                runSpace2.Close();

                foreach (PSObject obj in PSOutputs)
                {
                }
            }
            catch (Exception)
            {
                // The exception is passed on with its stack trace.
                throw;
            }
        }

        /// <summary>
        /// This method creates a mailbox database on Exchange server.
        /// </summary>        
        /// <param name="strMailBoxDatabase">The name of the mailbox database.</param>
        /// <param name="strStorageGroupName">The storage group name pertaining to which the database is to be created.</param>
        public void CreateMailboxDatabase2007(string strMailBoxDatabase, string strStorageGroupName)
        {
            // Always the Admin snap-in. The database is placed in the named storage group, and no
            // -Server is given.
            string script = "Add-PSSnapin Microsoft.Exchange.Management.Powershell.Admin -erroraction silentlyContinue\n New-MailboxDatabase -Name " + QuotePowerShell(strMailBoxDatabase) + " -StorageGroup " + QuotePowerShell(strStorageGroupName);
            try
            {
                using Runspace runSpace2 = RunspaceFactory.CreateRunspace();
                runSpace2.Open();
                Pipeline pipeLine2 = runSpace2.CreatePipeline();
                pipeLine2.Commands.AddScript(script);
                // Only a terminating error reaches the caller, and a written error passes
                // unnoticed.
                Collection<PSObject> PSOutputs = pipeLine2.Invoke();
                runSpace2.Close();

                foreach (PSObject obj in PSOutputs)
                {                  
                }
            }
            catch (Exception)
            {
                // The exception is passed on unchanged.
                throw;
            }
        }

        /// <summary>
        /// This method creates a mailbox database on Exchange server.
        /// </summary>
        /// <param name="strMailBoxDatabase">The name of the mailbox database.</param>
        /// <param name="strEdbPath">The Edb file Path.</param>
        /// <param name="strLogFolderPath">The log folder path.</param>
        public void CreateMailboxDatabase2010(string strMailBoxDatabase, string strEdbPath, string strLogFolderPath)
        {
            // The local host name becomes the -Server argument.
            string strMachineName = Dns.GetHostName();
            // Always the E2010 snap-in, with no storage group. The database's file path and log
            // folder are given directly, and every value is quoted.
            string script = "Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue\n New-MailboxDatabase -Server " + QuotePowerShell(strMachineName) + " -Name " + QuotePowerShell(strMailBoxDatabase) + " -EdbFilePath " + QuotePowerShell(strEdbPath) + " -LogFolderPath " + QuotePowerShell(strLogFolderPath);
            try
            {
                using Runspace runSpace2 = RunspaceFactory.CreateRunspace();
                runSpace2.Open();
                Pipeline pipeLine2 = runSpace2.CreatePipeline();
                pipeLine2.Commands.AddScript(script);
                // A terminating error throws and is rethrown below. The output objects are not
                // read.
                Collection<PSObject> PSOutputs = pipeLine2.Invoke();
                runSpace2.Close();

                foreach (PSObject obj in PSOutputs)
                {
                }
            }
            catch (Exception)
            {
                // Passes the exception on with its stack trace.
                throw;
            }
        }

        /// <summary>
        /// Quotes a value as a single-quoted PowerShell string literal.
        /// </summary>
        /// <param name="value">The value to quote.</param>
        /// <returns>The quoted literal.</returns>
        private static string QuotePowerShell(string value)
        {
            // Null is treated as an empty string, so the result is '' rather than an exception.
            if (value == null)
                value = "";
            // The literal opens with an ASCII apostrophe, and it closes with one below.
            StringBuilder quoted = new StringBuilder("'");
            foreach (char c in value)
            {
                // Inside single quotes, PowerShell treats the ASCII apostrophe and these four
                // Unicode single-quote characters alike. Each is therefore doubled so it cannot
                // end the literal. For example a'b gives 'a''b', and a’b gives 'a’’b'.
                if (c == '\'' || c == '\u2018' || c == '\u2019' || c == '\u201A' || c == '\u201B')
                    quoted.Append(c);
                // Every character is copied once. Quote characters get the extra copy above, so a
                // doubled quote stands for one quote inside the literal.
                quoted.Append(c);
            }
            // The closing apostrophe ends the literal. Nothing inside a single-quoted literal is
            // expanded, so $ or a backtick stay as written.
            quoted.Append('\'');
            // The result is always at least two characters long, the two enclosing apostrophes.
            return quoted.ToString();
        }
    }
}
