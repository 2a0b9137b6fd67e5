/*
 * Drives Exchange management cmdlets through local PowerShell runspaces and exposes the results to
 * COM clients. The class reports server and mailbox database details as an XML string, writes user
 * and mailbox properties to files, mounts and dismounts databases, creates mailboxes and updates
 * users from attributes in an XML file, grants mailbox permissions, and refreshes address policies
 * and lists. Most operations first call isExchangeServer2013, which reads the registry; when it
 * returns false their script or module import is skipped. Each call opens its own runspace, runs
 * one script or Command, and closes it, and the class holds no fields, so calls share no state and
 * need no order. Names placed inside double-quoted script text pass through EscapePowerShellValue
 * first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Runtime.InteropServices;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using System.Security;

namespace CytaBex
{
    /// <summary>
    /// COM clients can create the class by this ProgId. With ClassInterfaceType.None no class
    /// interface is generated, so COM callers reach the methods only through the implemented
    /// IIxneZa interface.
    /// </summary>
    [ProgId("cytabex"), ComVisible(true), ClassInterface(ClassInterfaceType.None),
    GuidAttribute("98F6FBE0-C400-457a-B72C-DEDE2222C46D")]
    public class CCylarelLocalServerBackup : IIxneZa
    {
        /// <summary>
        /// Builds an XML string with a Server element, taking its name from the host name and its
        /// version from the registry, and one Database element per mailbox database of this server
        /// with its status attributes. On any exception the method returns "error " followed by the
        /// message instead of XML.
        /// </summary>
        public string GetServerDetailData()
        {
            // scmd gathers the whole XML text. It is the return value on success, and the catch
            // replaces it with the error text.
            string scmd = "";
            string databaseName = "";
            string logFolderPath = "";
            string szErrorMessage = "";
            string databaseXML = "";
            string szServerPath = "";
            // The script has two lines. The first loads the Exchange snap-in into the fresh
            // runspace, and the second lists mailbox databases; the -Server filter appended below
            // limits that list to this host.
            string sCommand = "Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue\nGet-MailboxDataBase";
            // The host name is used twice: as written, in the Server element's Name attribute, and
            // escaped inside the double-quoted -Server argument of the script.
            String serverName = System.Net.Dns.GetHostName();
            // Escaping keeps a quote, backtick or $ in the host name literal inside the
            // double-quoted argument. For example, a name of ab$c becomes "ab`$c" in the script.
            sCommand += " -Server \"" + EscapePowerShellValue(serverName) + "\"";
            // The version is read before the try. GetSeverVersionFromRegistry catches its own
            // exceptions and returns an empty string when the key is absent, so
            // admindisplayversion can be empty, but this call cannot reach the catch below.
            string serverVersion = GetSeverVersionFromRegistry();
            //--------to get list of the available databases on local server
            try
            {
                // The Server start tag stays open while the Database elements are appended, and it
                // is closed after the loop.
                szServerPath = "<Server Name=\"" + serverName + "\" admindisplayversion=\"" + serverVersion + "\">";
                scmd += szServerPath;
                using Runspace runspaceGetDb = RunspaceFactory.CreateRunspace();
                runspaceGetDb.Open();
                Pipeline pipelineGetDb = runspaceGetDb.CreatePipeline();
                pipelineGetDb.Commands.AddScript(sCommand);
                // Invoke runs the script to completion and returns all output objects at once.
                // That is why the runspace can be closed on the next line, before the results are
                // read.
                Collection<PSObject> databaseCollection = pipelineGetDb.Invoke();
                runspaceGetDb.Close();

                // Each database whose Name is null is skipped and produces no element, so the
                // count of Database elements can be below the count of objects returned.
                foreach (PSObject psObject in databaseCollection)
                {
                    if (psObject.Properties["Name"].Value != null)
                    {
                        // The name goes into the start tag, which is left open without ">" so that
                        // attributes from the status query can follow on the same tag.
                        databaseName = psObject.Properties["Name"].Value.ToString();
                        databaseXML = "<Database Name=\"";
                        databaseXML += databaseName;
                        databaseXML += "\"";
                        scmd += databaseXML;
                        using Runspace runspaceGetDbInf = RunspaceFactory.CreateRunspace();
                        runspaceGetDbInf.Open();
                        // The name is escaped because it sits inside a double-quoted -Identity
                        // value. -Status asks for live state such as Mounted, and Select-Object
                        // reduces each result to the named properties, which are the only ones the
                        // tests below can read.
                        sCommand = "Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue\nGet-MailboxDataBase -Identity \"" + EscapePowerShellValue(databaseName) + "\" -Status | Select LogFolderPath,SystemFolderPath,CircularLoggingEnabled,ZeroDatabasePages,LogFilePrefix,LogFileSize,RecoveryEnabled,OnlineDefragEnabled,IndexCheckingEnabled,EventLogSourceID,LogCheckpointDepth,CommitDefault,DatabaseExtensionSize,PageFragment,PageTempDBMinimum,Server,ServerName,CopyLogFolderPath,CopySystemFolderPath,Recovery,Name,Replicated,HasLocalCopy,CanEnableLocalCopy,CanRunDefaultUpdate,CanRunRestore,StandbyMachines,AdminDisplayName,ExchangeVersion,DistinguishedName,Identity,Guid,ObjectCategory,ObjectClass,WhenChanged,WhenCreated,OriginatingServer,IsValid,PublicFolderDatabase,Mounted,Guid,EdbFilePath";
                        Pipeline pipelineGetDbInf = runspaceGetDbInf.CreatePipeline();
                        pipelineGetDbInf.Commands.AddScript(sCommand);
                        Collection<PSObject> dbLogInformationCollection = pipelineGetDbInf.Invoke();
                        runspaceGetDbInf.Close();


                        // logFolderPath is used as a scratch holder for each property's text, not
                        // only the log folder. It is cleared here so no value carries over from
                        // the previous database.
                        logFolderPath = "";
                        // Each object returned adds its attributes in the fixed order of the tests
                        // below. For example, a LogFolderPath of D:\Logs appends
                        // LogFolderPath="D:\Logs" to the open start tag.
                        foreach (PSObject psObjectLogFolderPath in dbLogInformationCollection)
                        {
                            // A null property is left out rather than written as an empty
                            // attribute, so a reader of this XML must treat a missing attribute as
                            // unknown, not as false or empty.
                            if (psObjectLogFolderPath.Properties["LogFolderPath"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["LogFolderPath"].Value.ToString();
                                databaseXML = " LogFolderPath=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }

                            // From here on each block repeats the same pattern for one property:
                            // skip it on null, otherwise append a leading space, the name, =, and
                            // the value in double quotes.
                            if (psObjectLogFolderPath.Properties["SystemFolderPath"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["SystemFolderPath"].Value.ToString();
                                databaseXML = " SystemFolderPath=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }

                            // Boolean values arrive through ToString as True or False, with a
                            // capital first letter, so a consumer comparing against lowercase text
                            // has to ignore case.
                            if (psObjectLogFolderPath.Properties["CircularLoggingEnabled"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["CircularLoggingEnabled"].Value.ToString();
                                databaseXML = " CircularLoggingEnabled=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }
                            if (psObjectLogFolderPath.Properties["ZeroDatabasePages"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["ZeroDatabasePages"].Value.ToString();
                                databaseXML = " ZeroDatabasePages=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }

                            if (psObjectLogFolderPath.Properties["LogFilePrefix"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["LogFilePrefix"].Value.ToString();
                                databaseXML = " LogFilePrefix=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }
                            if (psObjectLogFolderPath.Properties["OnlineDefragEnabled"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["OnlineDefragEnabled"].Value.ToString();
                                databaseXML = " OnlineDefragEnabled=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }

                            if (psObjectLogFolderPath.Properties["IndexCheckingEnabled"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["IndexCheckingEnabled"].Value.ToString();
                                databaseXML = " IndexCheckingEnabled=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }
                            if (psObjectLogFolderPath.Properties["EventLogSourceID"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["EventLogSourceID"].Value.ToString();
                                databaseXML = " EventLogSourceID=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }

                            // Numeric values such as the checkpoint depth are written in the text
                            // form that their own ToString produces.
                            if (psObjectLogFolderPath.Properties["LogCheckpointDepth"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["LogCheckpointDepth"].Value.ToString();
                                databaseXML = " LogCheckpointDepth=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }
                            if (psObjectLogFolderPath.Properties["CommitDefault"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["CommitDefault"].Value.ToString();
                                databaseXML = " CommitDefault=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }

                            if (psObjectLogFolderPath.Properties["DatabaseExtensionSize"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["DatabaseExtensionSize"].Value.ToString();
                                databaseXML = " DatabaseExtensionSize=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }
                            if (psObjectLogFolderPath.Properties["PageFragment"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["PageFragment"].Value.ToString();
                                databaseXML = " PageFragment=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }

                            if (psObjectLogFolderPath.Properties["PageTempDBMinimum"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["PageTempDBMinimum"].Value.ToString();
                                databaseXML = " PageTempDBMinimum=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }
                            // For a property that holds an object instead of a string, ToString
                            // decides the text, so the attribute shows that object's string form.
                            if (psObjectLogFolderPath.Properties["Server"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["Server"].Value.ToString();
                                databaseXML = " Server=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }

                            if (psObjectLogFolderPath.Properties["ServerName"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["ServerName"].Value.ToString();
                                databaseXML = " ServerName=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }
                            if (psObjectLogFolderPath.Properties["CopyLogFolderPath"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["CopyLogFolderPath"].Value.ToString();
                                databaseXML = " CopyLogFolderPath=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }

                            if (psObjectLogFolderPath.Properties["CopySystemFolderPath"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["CopySystemFolderPath"].Value.ToString();
                                databaseXML = " CopySystemFolderPath=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }
                            if (psObjectLogFolderPath.Properties["Recovery"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["Recovery"].Value.ToString();
                                databaseXML = " Recovery=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }

                            if (psObjectLogFolderPath.Properties["Replicated"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["Replicated"].Value.ToString();
                                databaseXML = " Replicated=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }
                            if (psObjectLogFolderPath.Properties["HasLocalCopy"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["HasLocalCopy"].Value.ToString();
                                databaseXML = " HasLocalCopy=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }

                            if (psObjectLogFolderPath.Properties["CanEnableLocalCopy"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["CanEnableLocalCopy"].Value.ToString();
                                databaseXML = " CanEnableLocalCopy=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }
                            if (psObjectLogFolderPath.Properties["CanRunDefaultUpdate"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["CanRunDefaultUpdate"].Value.ToString();
                                databaseXML = " CanRunDefaultUpdate=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }

                            if (psObjectLogFolderPath.Properties["CanRunRestore"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["CanRunRestore"].Value.ToString();
                                databaseXML = " CanRunRestore=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }
                            // If this property holds a collection, ToString is called on the
                            // collection itself. The elements are not joined here as they are in
                            // GetUserAccountInformation.
                            if (psObjectLogFolderPath.Properties["StandbyMachines"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["StandbyMachines"].Value.ToString();
                                databaseXML = " StandbyMachines=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }

                            if (psObjectLogFolderPath.Properties["AdminDisplayName"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["AdminDisplayName"].Value.ToString();
                                databaseXML = " AdminDisplayName=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }

                            if (psObjectLogFolderPath.Properties["ExchangeVersion"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["ExchangeVersion"].Value.ToString();
                                databaseXML = " ExchangeVersion=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }
                            if (psObjectLogFolderPath.Properties["DistinguishedName"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["DistinguishedName"].Value.ToString();
                                databaseXML = " DistinguishedName=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }
                            if (psObjectLogFolderPath.Properties["Identity"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["Identity"].Value.ToString();
                                databaseXML = " Identity=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }
                            if (psObjectLogFolderPath.Properties["Guid"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["Guid"].Value.ToString();
                                databaseXML = " Guid=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }

                            if (psObjectLogFolderPath.Properties["ObjectCategory"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["ObjectCategory"].Value.ToString();
                                databaseXML = " ObjectCategory=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }
                            // If this value is a DateTime, ToString formats it with the current
                            // culture of the process, so the same date can appear in different
                            // forms on different machines.
                            if (psObjectLogFolderPath.Properties["WhenChanged"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["WhenChanged"].Value.ToString();
                                databaseXML = " WhenChanged=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }

                            if (psObjectLogFolderPath.Properties["WhenCreated"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["WhenCreated"].Value.ToString();
                                databaseXML = " WhenCreated=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }

                            if (psObjectLogFolderPath.Properties["OriginatingServer"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["OriginatingServer"].Value.ToString();
                                databaseXML = " OriginatingServer=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }
                            if (psObjectLogFolderPath.Properties["IsValid"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["IsValid"].Value.ToString();
                                databaseXML = " IsValid=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }

                            if (psObjectLogFolderPath.Properties["PublicFolderDatabase"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["PublicFolderDatabase"].Value.ToString();
                                databaseXML = " PublicFolderDatabase=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }
                            // Mounted comes from the -Status query, so it reflects the database
                            // state at the moment this method runs.
                            if (psObjectLogFolderPath.Properties["Mounted"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["Mounted"].Value.ToString();
                                databaseXML = " Mounted=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }

                            if (psObjectLogFolderPath.Properties["EdbFilePath"].Value != null)
                            {
                                logFolderPath = psObjectLogFolderPath.Properties["EdbFilePath"].Value.ToString();
                                databaseXML = " EdbFilePath=\"";
                                databaseXML += logFolderPath;
                                scmd += databaseXML;
                                scmd += "\"";
                            }

                        }
                        // " >" ends the start tag; XML allows the space before ">". The element is
                        // closed at once, so it carries only attributes, for example <Database
                        // Name="DB1" Mounted="True" ></Database>.
                        scmd += " >";
                        databaseXML = "</Database>";
                        scmd += databaseXML;
                    }


                }
                // When no database is returned, the result is just the Server start tag followed
                // by </Server>.
                databaseXML = "</Server>";
                scmd += databaseXML;
            }
            catch (Exception e)
            {
                // Any XML gathered so far is dropped, and the caller gets only "error " and the
                // message, so callers tell failure from success by that prefix.
                szErrorMessage = "error " + e.Message;
                scmd = szErrorMessage;
                return scmd;
            }
            return scmd;
        }

        /// <summary>
        /// Returns false when the runspace or the pipeline throws, when the cmdlet writes an error,
        /// or when the server is not an Exchange 2013 one. Cmdlet output is collected but not
        /// examined.
        /// </summary>
        public bool MountDatabase(string strDatabaseIdentity)
        {
            // The flag starts true and is only ever set to false, by the empty-script test or the
            // catch.
            bool isSucess = true;
            string sMountCommand = "";

            // When the version is not 15, the script stays empty, only Out-String runs, and the
            // method reports failure.
            if (isExchangeServer2013())
            {
                // The identity is escaped because it sits inside double quotes in the script. For
                // example, DB "A" becomes "DB `"A`"" in the script.
                sMountCommand = "Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue" + "\n" +
                                "Mount-Database -Identity \"" + EscapePowerShellValue(strDatabaseIdentity) + "\"";
            }
            try
            {
                using Runspace runspaceMountDb = RunspaceFactory.CreateRunspace();
                runspaceMountDb.Open();
                Pipeline pipelineMountDb = runspaceMountDb.CreatePipeline();
                pipelineMountDb.Commands.AddScript(sMountCommand);
                // Out-String is appended after the script, so the pipeline output comes back as
                // formatted text instead of database objects.
                pipelineMountDb.Commands.Add("Out-String");
                Collection<PSObject> databaseCollection = pipelineMountDb.Invoke();
                // The empty-script test turns a non-2013 server into failure, even though invoking
                // an empty script does not throw. Non-terminating errors from Mount-Database are
                // counted through pipelineMountDb.Error, while terminating ones throw and are
                // caught below.
                if (sMountCommand == "" || pipelineMountDb.Error.Count > 0)
                {
                    isSucess = false;
                }
                runspaceMountDb.Close();
                StringBuilder stringBuilderMountDb = new StringBuilder();
                foreach (PSObject psObject in databaseCollection)
                {
                    stringBuilderMountDb.AppendLine(psObject.ToString());
                }
            }
            catch (Exception)
            {
                // Any exception from opening the runspace, invoking the pipeline or reading the
                // results gives false, and the message is not kept.
                isSucess = false;
            }
            return isSucess;
        }
        /// <summary>
        /// Dismount-Database is run with -Confirm:$false so that no confirmation prompt blocks the
        /// hosted runspace, which has no interactive user. The result is false in the same cases as
        /// for MountDatabase.
        /// </summary>
        public bool DisMountDatabase(string strDatabaseIdentity)
        {
            bool isSucess = true;
            string sMountCommand = "";

            if (isExchangeServer2013())
            {
                // $false is outside the double quotes, so PowerShell reads it as the boolean
                // literal. Only the identity needs escaping.
                sMountCommand = "Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue\n" +
                                "Dismount-Database -Identity \"" + EscapePowerShellValue(strDatabaseIdentity) + "\" -Confirm:$false";
            }
            try
            {
                using Runspace runspaceMountDb = RunspaceFactory.CreateRunspace();
                runspaceMountDb.Open();
                Pipeline pipelineMountDb = runspaceMountDb.CreatePipeline();
                pipelineMountDb.Commands.AddScript(sMountCommand);
                pipelineMountDb.Commands.Add("Out-String");
                Collection<PSObject> databaseCollection = pipelineMountDb.Invoke();
                // The same two tests as in MountDatabase decide the result: an empty script or any
                // error written by Dismount-Database gives false.
                if (sMountCommand == "" || pipelineMountDb.Error.Count > 0)
                {
                    isSucess = false;
                }
                runspaceMountDb.Close();
                StringBuilder stringBuilderMountDb = new StringBuilder();
                foreach (PSObject psObject in databaseCollection)
                {
                    stringBuilderMountDb.AppendLine(psObject.ToString());
                }
            }
            catch (Exception)
            {
                isSucess = false;
            }
            return isSucess;
        }
        /// <summary>
        /// Returns true when either of two registry checks under HKLM\SOFTWARE\Microsoft finds a
        /// version 15 marker. Every exception is swallowed, so the method never throws.
        /// </summary>
        public bool isExchangeServer2013()
        {
            // bVersion stays false unless a check sets it. If an exception occurs later, the catch
            // keeps whatever value was already set, so a true from the first check survives a
            // failure in the second.
            bool bVersion = false;

            try
            {
                RegistryKey key = Registry.LocalMachine;
                // The key is opened once as test to see whether it exists, then opened again as
                // key to list its subkeys, and both handles are closed. Registry key names are not
                // case-sensitive, so "exchange" matches whatever case the key uses.
                var test = key.OpenSubKey(@"SOFTWARE\Microsoft\exchange");
                if (test != null)
                {
                    key = key.OpenSubKey(@"SOFTWARE\Microsoft\exchange");
                    var SubKeyNames = key.GetSubKeyNames();
                    foreach (var keyname in SubKeyNames)
                    {
                        // Only subkey names that contain a dot are checked, so "v15.0" is
                        // considered and a name such as "Setup" is not.
                        if (keyname.Contains("."))
                        {
                            // The two characters after the first, so "v15.0" gives "15". A key
                            // name shorter than three characters would throw here and be caught
                            // below.
                            string sVersion = keyname.Substring(1, 2);
                            // The comparison is exact on those two characters. "v14.3" gives "14"
                            // and "v8.0" gives "8.", so neither counts.
                            if (sVersion == "15")
                            {
                                bVersion = true;
                            }
                        }
                    }
                    key.Close();
                    test.Close();
                }
                // The second check runs even if the first has already found 15. The two are
                // independent, and either one is enough to return true.
                key = Registry.LocalMachine;
                test = key.OpenSubKey(@"SOFTWARE\Microsoft\exchangeserver");
                if (test != null)
                {
                    key = key.OpenSubKey(@"SOFTWARE\Microsoft\exchangeserver");
                    var SubKeyNames = key.GetSubKeyNames();
                    foreach (var keyname in SubKeyNames)
                    {
                        // Here the test is a plain substring match with no dot needed, so a subkey
                        // named "v15" sets the flag.
                        if (keyname.Contains("15"))
                        {
                            bVersion = true;
                        }
                    }
                    key.Close();
                    test.Close();
                }

            }
            catch (Exception)
            {
            }
            return bVersion;
        }
        /// <summary>
        /// Returns the OWA version from the Exchange 15 Setup key in the form "Version X (Build
        /// Y)". It returns an empty string when the key is absent, and the value reached so far
        /// when an exception occurs.
        /// </summary>
        public string GetSeverVersionFromRegistry()
        {
            string sServerVersion = "";
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\ExchangeServer\v15\Setup");
                if (key != null)
                {
                    // The default is used when the key exists but has no OwaVersion value. It
                    // already contains "Version", so it is returned unchanged.
                    object value = key.GetValue("OwaVersion", "Version 15.0 (Build 000.00)");
                    sServerVersion = value.ToString();
                    // A value that already contains "Version" is taken to be in the target form
                    // and is not reshaped.
                    if (!sServerVersion.Contains("Version"))
                    {
                        int nVersionCount = 0;
                        // The loop counts dots and splits at the second one. For 15.0.1234.5 it
                        // reaches the second dot at index 4, builds "(Build 1234.5)" from the text
                        // after it and "Version 15.0" from the text before it, and returns
                        // "Version 15.0 (Build 1234.5)".
                        for (int i = 0; i < sServerVersion.Length; i++)
                        {
                            if (sServerVersion[i] == '.')
                            {
                                nVersionCount++;
                                // After the rebuild the loop goes on over the new, longer string.
                                // The counter is already past 2 for every later dot, so the
                                // reshaping happens at most once. A value with fewer than two
                                // dots, such as 15.0, is returned as read.
                                if (nVersionCount == 2)
                                {

                                    // Substring(i + 1) takes all text after the second dot,
                                    // including any further dots, so the build part keeps its own
                                    // dotted form.
                                    string sBuild = "(Build " + sServerVersion.Substring(i + 1) + ")";
                                    string sVersionP = "Version " + sServerVersion.Remove(i);
                                    sServerVersion = sVersionP + " " + sBuild;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return sServerVersion;
        }
        /// <summary>
        /// Runs Get-ExchangeServer -Status and keeps the admindisplayversion property. If several
        /// servers are returned, the last non-null value wins because each one overwrites the
        /// previous, and any exception gives an empty string.
        /// </summary>
        private string GetServerVersion()
        {
            string sCommand = "";
            string sExchangeServerVersion = "";
            try
            {
                using Runspace runspaceGetDb = RunspaceFactory.CreateRunspace();
                // The runspace is opened before the version check, so a server that fails the
                // check still opens a runspace and invokes an empty script, which yields an empty
                // string.
                runspaceGetDb.Open();
                if (isExchangeServer2013())
                {
                    sCommand = "Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue\n" +
                               "Get-ExchangeServer -Status | Select admindisplayversion";

                }
                Pipeline pipelineGetDb = runspaceGetDb.CreatePipeline();
                pipelineGetDb.Commands.AddScript(sCommand);
                Collection<PSObject> versionCollection = pipelineGetDb.Invoke();
                runspaceGetDb.Close();

                foreach (PSObject psObject in versionCollection)
                {
                    if (psObject.Properties["admindisplayversion"].Value != null)
                    {
                        sExchangeServerVersion = psObject.Properties["admindisplayversion"].Value.ToString();
                    }
                }
            }
            catch (Exception)
            {
                sExchangeServerVersion = "";
            }
            return sExchangeServerVersion;
        }
        /// <summary>
        /// Writes an XML-like file listing every user with all of their properties, excluding Name
        /// and ProtocolSettings. The output is one Server element holding User elements. On any
        /// failure the file is closed with what was written so far, and the exception is passed on
        /// to the caller.
        /// </summary>
        public void GetUserAccountInformation(string strUserInfoXMLPath)
        {
            try
            {
                //---stream writer to fill the file
                using StreamWriter userStreamWriter = new StreamWriter(strUserInfoXMLPath, false);
                string strData = "";
                // The version check runs once, and its result gates both the list script and every
                // per-user detail script below.
                bool bVersion = isExchangeServer2013();
                string sCommand = "";

                //--get all users on local server
                if (bVersion)
                {
                    sCommand = "Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue\n" +
                                "get-user\n";
                }
                
                // The Server element is written before the runspace is opened, so a file from a
                // failed run can begin with this tag and have no matching close.
                string sCurrentServerName = System.Net.Dns.GetHostName();
                using Runspace runspaceListUsers = RunspaceFactory.CreateRunspace();
                strData = "<Server Name=\"" + sCurrentServerName + "\">";
                userStreamWriter.WriteLine(strData);
                runspaceListUsers.Open();
                Pipeline pipelineListUsers = runspaceListUsers.CreatePipeline();
                pipelineListUsers.Commands.AddScript(sCommand);
                // When the version check failed, the list script is empty, so no users come back
                // and the file ends up holding only the Server element.
                Collection<PSObject> usersCollection = pipelineListUsers.Invoke();
                runspaceListUsers.Close();

                foreach (PSObject psObjectUser in usersCollection)
                {
                    // The user object's text form is used as the identity, and only the part after
                    // the last "/" is kept. For example, corp.local/Users/User1 gives User1.
                    // Without a slash, LastIndexOf returns -1 and Substring(0) keeps the whole
                    // text.
                    string userName = psObjectUser.ToString();
                    int nIndexLastSlash = userName.LastIndexOf('/');
                    userName = userName.Substring(nIndexLastSlash + 1);
                    // This opening tag is written without a line end, so it shares a line with the
                    // first UserInformation element, and a user whose detail query returns nothing
                    // still gets it before the closing </User>.
                    strData = "<User Name=\"" + SecurityElement.Escape(userName) + "\">";
                    userStreamWriter.Write(strData);
                    strData = "";


                    // The detail script is built from a template whose *username* placeholder is
                    // replaced below. When the version check failed the template stays empty, and
                    // Replace leaves an empty script.
                    string UserInformation = "";

                    if (bVersion)
                    {
                        UserInformation = "Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue\n" +
                                          "Get-user \"*username*\"";
                    }

                    // The name is escaped before it is substituted because the placeholder sits
                    // inside double quotes in the script.
                    UserInformation = UserInformation.Replace("*username*", EscapePowerShellValue(userName));

                    using Runspace runspaceGetUserInformation = RunspaceFactory.CreateRunspace();
                    runspaceGetUserInformation.Open();
                    Pipeline pipelineGetUserInformation = runspaceGetUserInformation.CreatePipeline();
                    pipelineGetUserInformation.Commands.AddScript(UserInformation);
                    Collection<PSObject> userInformationCollection = pipelineGetUserInformation.Invoke();
                    runspaceGetUserInformation.Close();

                    // Each object returned by Get-User produces one UserInformation line written
                    // to the file, and each starts with "<UserInformation ".
                    foreach (PSObject psObjectUserInformation in userInformationCollection)
                    {
                        string sProperty;
                        string sPropertyValue;
                        strData += "<UserInformation ";
                        // All properties PowerShell exposes on the object are visited. Name and
                        // ProtocolSettings are left out, and any property whose value is null is
                        // skipped without writing an attribute.
                        foreach (PSPropertyInfo pro in psObjectUserInformation.Properties)
                        {
                            sProperty = "";
                            sPropertyValue = "";
                            sProperty = pro.Name;
                            string sName = "Name";
                            if (!sProperty.Equals(sName) && (!sProperty.Equals("ProtocolSettings")))
                            {
                                if (pro.Value != null)
                                {
                                    var prop = pro.Value;

                                    // A collection value is flattened into one attribute by
                                    // joining its elements with commas. For example, the elements
                                    // a and b build "a,b," and the trailing comma is trimmed next.
                                    if (prop is ICollection)
                                    {
                                        ICollection collection = (ICollection)prop;
                                        foreach (var value in collection)
                                        {
                                            sPropertyValue += value + ",";
                                        }
                                        // Only a final comma is removed, leaving "a,b". An empty
                                        // collection builds an empty string, which is still
                                        // written as an empty attribute.
                                        int Propertylength = sPropertyValue.Length;
                                        if (Propertylength > 0)
                                        {
                                            char lastCharacter = sPropertyValue[Propertylength - 1];
                                            if (lastCharacter.Equals(','))
                                            { 
                                                sPropertyValue = sPropertyValue.Remove(Propertylength - 1,1);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A value that is not a collection is written as its
                                        // ToString text.
                                        sPropertyValue = pro.Value.ToString();
                                    }
                                    // The ampersand must be replaced first. Otherwise the & inside
                                    // the &lt; and &gt; written by the next lines would be escaped
                                    // again as &amp;lt;. Double quotes are escaped too, so a value
                                    // containing " cannot end the attribute early.
                                    sPropertyValue = sPropertyValue.Replace("&", "&amp;");
                                    // After the ampersand step, the remaining replacements turn <
                                    // and > into entities so that no raw angle bracket appears
                                    // inside the attribute text.
                                    sPropertyValue = sPropertyValue.Replace("<", "&lt;");
                                    sPropertyValue = sPropertyValue.Replace(">", "&gt;");
                                    sPropertyValue = sPropertyValue.Replace("\"", "&quot;");
                                    // § is written as the character reference &#167;, which any
                                    // XML parser reads back as §.
                                    sPropertyValue = sPropertyValue.Replace("§", "&#167;");
                                    // The closing quote is added to the value, and the attribute
                                    // is written as Prop = "value" followed by a space. XML allows
                                    // spaces around "=" in an attribute.
                                    string writestring = sPropertyValue + "\"";
                                    strData = strData + sProperty + " = \"";
                                    strData = strData + writestring + " ";
                                    sPropertyValue = "";
                                }
                            }
                        }
                        // The start tag is ended and the element closed at once, so each line
                        // reads like <UserInformation City = "Paris" ></UserInformation>.
                        strData += "></UserInformation>";
                        userStreamWriter.WriteLine(strData);
                    }
                    // </User> follows all detail lines for that user, closing the tag that was
                    // opened without a line end.
                    strData = "</User>";
                    userStreamWriter.WriteLine(strData);
                }
                strData = "</Server>";
                userStreamWriter.WriteLine(strData);
                // The explicit Close flushes the file before the using declaration disposes the
                // writer. Disposing a writer that is already closed does nothing more.
                userStreamWriter.Close();
            }
            catch (Exception)
            {
                // A bare throw passes the original exception on with its stack trace unchanged,
                // after the using declarations have released the writer and runspaces.
                throw;
            }
        }

        /// <summary>
        /// This mirrors GetUserAccountInformation, but it lists mailboxes through Get-Mailbox and
        /// writes to a separate file. Failures are passed on in the same way.
        /// </summary>
        public void GetMailboxInformation(string strMailboxInfoXMLPath)
        {
            try
            {
                //---stream writer to fill the file
                using StreamWriter userStreamWriter = new StreamWriter(strMailboxInfoXMLPath, false);
                string strData = "";
                bool bVersion = isExchangeServer2013();
                string sCommand = "";

                //--get all mailboxes on local server
                if (bVersion)
                {
                    // PowerShell cmdlet names are not case-sensitive, so get-Mailbox runs
                    // Get-Mailbox. It lists mailboxes instead of users.
                    sCommand = "Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue\n" +
                                "get-Mailbox\n";
                }

                string sCurrentServerName = System.Net.Dns.GetHostName();
                using Runspace runspaceListUsers = RunspaceFactory.CreateRunspace();
                strData = "<Server Name=\"" + sCurrentServerName + "\">";
                userStreamWriter.WriteLine(strData);
                runspaceListUsers.Open();
                Pipeline pipelineListUsers = runspaceListUsers.CreatePipeline();
                pipelineListUsers.Commands.AddScript(sCommand);
                Collection<PSObject> usersCollection = pipelineListUsers.Invoke();
                runspaceListUsers.Close();

                // The same name trimming as in GetUserAccountInformation applies. The mailbox
                // object's text form is cut after its last "/".
                foreach (PSObject psObjectUser in usersCollection)
                {
                    string userName = psObjectUser.ToString();
                    int nIndexLastSlash = userName.LastIndexOf('/');
                    userName = userName.Substring(nIndexLastSlash + 1);
                    // The element names stay User and UserInformation even though the records are
                    // mailboxes, so both files can be read by the same code.
                    strData = "<User Name=\"" + SecurityElement.Escape(userName) + "\">";
                    userStreamWriter.Write(strData);
                    strData = "";


                    string UserInformation = "";

                    if (bVersion)
                    {
                        // The identity placeholder is filled with the escaped name below, inside
                        // double quotes, as for users.
                        UserInformation = "Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue\n" +
                                          "Get-Mailbox \"*username*\"";
                    }

                    UserInformation = UserInformation.Replace("*username*", EscapePowerShellValue(userName));

                    using Runspace runspaceGetUserInformation = RunspaceFactory.CreateRunspace();
                    runspaceGetUserInformation.Open();
                    Pipeline pipelineGetUserInformation = runspaceGetUserInformation.CreatePipeline();
                    pipelineGetUserInformation.Commands.AddScript(UserInformation);
                    Collection<PSObject> userInformationCollection = pipelineGetUserInformation.Invoke();
                    runspaceGetUserInformation.Close();

                    foreach (PSObject psObjectUserInformation in userInformationCollection)
                    {
                        string sProperty;
                        string sPropertyValue;
                        strData += "<UserInformation ";
                        foreach (PSPropertyInfo pro in psObjectUserInformation.Properties)
                        {
                            sProperty = "";
                            sPropertyValue = "";
                            sProperty = pro.Name;
                            string sName = "Name";
                            if (!sProperty.Equals(sName) && (!sProperty.Equals("ProtocolSettings")))
                            {
                                if (pro.Value != null)
                                {
                                    var prop = pro.Value;

                                    if (prop is ICollection)
                                    {
                                        ICollection collection = (ICollection)prop;
                                        foreach (var value in collection)
                                        {
                                            sPropertyValue += value + ",";
                                        }
                                        int Propertylength = sPropertyValue.Length;
                                        if (Propertylength > 0)
                                        {
                                            char lastCharacter = sPropertyValue[Propertylength - 1];
                                            if (lastCharacter.Equals(','))
                                            {
                                                sPropertyValue = sPropertyValue.Remove(Propertylength - 1, 1);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        sPropertyValue = pro.Value.ToString();
                                    }
                                    // Same order as in GetUserAccountInformation: the ampersand
                                    // comes first, so the entities added by the later replacements
                                    // are not escaped a second time.
                                    sPropertyValue = sPropertyValue.Replace("&", "&amp;");
                                    sPropertyValue = sPropertyValue.Replace("<", "&lt;");
                                    sPropertyValue = sPropertyValue.Replace(">", "&gt;");
                                    sPropertyValue = sPropertyValue.Replace("\"", "&quot;");
                                    sPropertyValue = sPropertyValue.Replace("§", "&#167;");
                                    string writestring = sPropertyValue + "\"";
                                    strData = strData + sProperty + " = \"";
                                    strData = strData + writestring + " ";
                                    sPropertyValue = "";
                                }
                            }
                        }
                        strData += "></UserInformation>";
                        userStreamWriter.WriteLine(strData);
                    }
                    strData = "</User>";
                    userStreamWriter.WriteLine(strData);
                }
                strData = "</Server>";
                userStreamWriter.WriteLine(strData);
                userStreamWriter.Close();
            }
            catch (Exception)
            {
                // Failures reach the caller with their stack trace, after the writer and runspaces
                // are disposed.
                throw;
            }
        }

        /// <summary>
        /// Builds a New-Mailbox call from attributes in an XML file and runs it with the given
        /// password. It returns an empty string on success and the exception message on failure.
        /// </summary>
        public string CreateMailbox(string strMailboxTagXmlPath, string strpassword)
        {
            string errormessage = "";
            try
            {
                string sPassword = strpassword;
                InitialSessionState rsc = InitialSessionState.CreateDefault();
                if (isExchangeServer2013())
                {
                    // The snap-in is imported by the initial session state instead of being loaded
                    // by script, so New-Mailbox can be added as a Command object. An import
                    // failure does not stop the runspace from opening and is never checked.
                    rsc.ImportPSModule(new[] { "Microsoft.Exchange.Management.PowerShell.E2010" });
                }
                using Runspace rs = RunspaceFactory.CreateRunspace(rsc);
                rs.Open();
                Pipeline pipe = rs.CreatePipeline();
                // The password is copied character by character into a SecureString, the type
                // New-Mailbox takes for its password parameter. For example, "Ab1" becomes a
                // SecureString of three characters.
                char[] pchars = sPassword.ToCharArray();
                SecureString securepchars = new SecureString();
                foreach (char p in pchars)
                {
                    securepchars.AppendChar(p);
                }
                // Wrapping the pipeline in using disposes it when the XML reading and the
                // invocation finish, before the runspace is closed.
                using (Pipeline createUserPipe = pipe)
                {

                    using XmlTextReader xmlTextReader = new XmlTextReader(strMailboxTagXmlPath);
                    // With no resolver set, the reader does not fetch external DTDs or entities
                    // named in the file.
                    xmlTextReader.XmlResolver = null;

                    // Parameters are attached to a Command object, not written into script text.
                    // Values are bound as they are and are not parsed by PowerShell, so no
                    // escaping is needed here.
                    Command commandNewMailUser = new Command("new-mailbox");
                    string currentName = null;
                    string currentValue = null;
                    // Attributes are collected from every element regardless of its name or
                    // nesting. For example, <Mailbox Name="A" Database="DB1"/> adds -Name A and
                    // -Database DB1.
                    while (xmlTextReader.Read())
                    {
                        currentName = "";
                        currentValue = "";
                        switch (xmlTextReader.NodeType)
                        {
                            case XmlNodeType.Element:
                                currentName = xmlTextReader.Name;
                                while (xmlTextReader.MoveToNextAttribute())
                                {
                                    currentName = xmlTextReader.Name;
                                    currentValue = xmlTextReader.Value;
                                    // An attribute with an empty value is skipped, so an empty
                                    // value cannot be passed to the cmdlet.
                                    if (!string.IsNullOrEmpty(currentName) && (!string.IsNullOrEmpty(currentValue)))
                                    {
                                        // Only the names listed in this chain are passed on, and
                                        // the comparison is case-sensitive, so an attribute
                                        // written as alias or NAME is ignored.
                                        if (currentName == "Alias")
                                        {
                                            currentValue = xmlTextReader.Value;
                                            commandNewMailUser.Parameters.Add(currentName, currentValue);
                                        }
                                        else if (currentName == "Database")
                                        {
                                            currentValue = xmlTextReader.Value;
                                            commandNewMailUser.Parameters.Add(currentName, currentValue);
                                        }
                                        else if (currentName == "Name")
                                        {
                                            currentValue = xmlTextReader.Value;
                                            commandNewMailUser.Parameters.Add(currentName, currentValue);
                                        }
                                        else if (currentName == "DisplayName")
                                        {
                                            currentValue = xmlTextReader.Value;
                                            commandNewMailUser.Parameters.Add(currentName, currentValue);
                                        }
                                        else if (currentName == "UserPrincipalName")
                                        {
                                            currentValue = xmlTextReader.Value;
                                            commandNewMailUser.Parameters.Add(currentName, currentValue);
                                        }
                                        else if (currentName == "Equipment")
                                        {
                                            currentValue = xmlTextReader.Value;
                                            commandNewMailUser.Parameters.Add(currentName, currentValue);
                                        }
                                        else if (currentName == "LinkedDomainController")
                                        {
                                            currentValue = xmlTextReader.Value;
                                            commandNewMailUser.Parameters.Add(currentName, currentValue);
                                        }
                                        else if (currentName == "LinkedMasterAccount")
                                        {
                                            currentValue = xmlTextReader.Value;
                                            commandNewMailUser.Parameters.Add(currentName, currentValue);
                                        }
                                        else if (currentName == "Room")
                                        {
                                            currentValue = xmlTextReader.Value;
                                            commandNewMailUser.Parameters.Add(currentName, currentValue);
                                        }
                                        else if (currentName == "Shared")
                                        {
                                            currentValue = xmlTextReader.Value;
                                            commandNewMailUser.Parameters.Add(currentName, currentValue);
                                        }
                                        else if (currentName == "ActiveSyncMailboxPolicy")
                                        {
                                            currentValue = xmlTextReader.Value;
                                            commandNewMailUser.Parameters.Add(currentName, currentValue);
                                        }
                                        else if (currentName == "DomainController")
                                        {
                                            currentValue = xmlTextReader.Value;
                                            commandNewMailUser.Parameters.Add(currentName, currentValue);
                                        }
                                        else if (currentName == "Confirm")
                                        {
                                            currentValue = xmlTextReader.Value;
                                            commandNewMailUser.Parameters.Add(currentName, currentValue);
                                        }
                                        else if (currentName == "FirstName")
                                        {
                                            currentValue = xmlTextReader.Value;
                                            commandNewMailUser.Parameters.Add(currentName, currentValue);
                                        }
                                        else if (currentName == "Initials")
                                        {
                                            currentValue = xmlTextReader.Value;
                                            commandNewMailUser.Parameters.Add(currentName, currentValue);
                                        }
                                        else if (currentName == "LastName")
                                        {
                                            currentValue = xmlTextReader.Value;
                                            commandNewMailUser.Parameters.Add(currentName, currentValue);
                                        }
                                        else if (currentName == "LinkedCredential")
                                        {
                                            currentValue = xmlTextReader.Value;
                                            commandNewMailUser.Parameters.Add(currentName, currentValue);
                                        }
                                        else if (currentName == "ManagedFolderMailboxPolicy")
                                        {
                                            currentValue = xmlTextReader.Value;
                                            commandNewMailUser.Parameters.Add(currentName, currentValue);
                                        }
                                        else if (currentName == "ManagedFolderMailboxPolicyAllowed")
                                        {
                                            currentValue = xmlTextReader.Value;
                                            commandNewMailUser.Parameters.Add(currentName, currentValue);
                                        }
                                        else if (currentName == "OrganizationalUnit")
                                        {
                                            currentValue = xmlTextReader.Value;
                                            commandNewMailUser.Parameters.Add(currentName, currentValue);
                                        }
                                        else if (currentName == "ResetPasswordOnNextLogon")
                                        {
                                            // Convert.ToBoolean accepts True or False in any
                                            // letter case. Any other text throws a
                                            // FormatException, which the catch returns as the
                                            // error message.
                                            bool bCurrentValue = System.Convert.ToBoolean(xmlTextReader.Value);
                                            commandNewMailUser.Parameters.Add(currentName, bCurrentValue);
                                        }
                                        else if (currentName == "SamAccountName")
                                        {
                                            currentValue = xmlTextReader.Value;
                                            commandNewMailUser.Parameters.Add(currentName, currentValue);
                                        }
                                        else if (currentName == "TemplateInstance")
                                        {
                                            currentValue = xmlTextReader.Value;
                                            commandNewMailUser.Parameters.Add(currentName, currentValue);
                                        }
                                        else if (currentName == "UseRusServer")
                                        {
                                            currentValue = xmlTextReader.Value;
                                            commandNewMailUser.Parameters.Add(currentName, currentValue);
                                        }
                                        else if (currentName == "WhatIf")
                                        {
                                            currentValue = xmlTextReader.Value;
                                            commandNewMailUser.Parameters.Add(currentName, currentValue);
                                        }
                                    }
                                }
                                break;
                            case XmlNodeType.Text:
                                currentValue = xmlTextReader.Value;
                                break;
                            case XmlNodeType.EndElement:
                                currentName = xmlTextReader.Name;
                                break;
                            case XmlNodeType.Attribute:
                                break;
                        }
                    }
                    // The password is added after the whole file is read, so it is passed on every
                    // call, under the name password; PowerShell matches parameter names without
                    // regard to case.
                    commandNewMailUser.Parameters.Add("password", securepchars);
                    pipe.Commands.Add(commandNewMailUser);
                    // The cmdlet output is discarded. A terminating error throws and becomes the
                    // return value, and the pipeline's error stream is not read.
                    pipe.Invoke();
                }
                rs.Close();
            }
            catch (Exception e)
            {
                // The message is all that is returned, so the caller gets text, not an exception
                // type.
                errormessage = e.Message;
                return errormessage;
            }
            return errormessage;
        }

        /// <summary>
        /// Returns true only when Get-Mailbox returns at least one object for the given name. An
        /// empty result, a non-2013 server or any exception gives false.
        /// </summary>
        public bool IsMailboxExist(string MailboxName)
        {
            bool bReturn = false;
            try
            {
                string sCommand = "";
                if (isExchangeServer2013())
                {
                    sCommand = "Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue\n" +
                    "Get-Mailbox \"*username*\"";
                }

                // The name is escaped and substituted inside double quotes. When the version check
                // failed, sCommand is empty and Replace leaves it empty.
                sCommand = sCommand.Replace("*username*", EscapePowerShellValue(MailboxName));
                using Runspace runspaceGetUserInformation = RunspaceFactory.CreateRunspace();
                runspaceGetUserInformation.Open();
                Pipeline pipelineGetUserInformation = runspaceGetUserInformation.CreatePipeline();
                pipelineGetUserInformation.Commands.AddScript(sCommand);
                Collection<PSObject> userInformationCollection = pipelineGetUserInformation.Invoke();
                // Any non-empty result counts as existing. The objects themselves are not
                // examined.
                if (userInformationCollection.Count != 0)
                {
                    bReturn = true;
                }
                runspaceGetUserInformation.Close();
            }
            catch (Exception)
            {
                // An exception returns false, so a failing query cannot be told apart from a
                // missing mailbox.
                return bReturn;
            }
            return bReturn;
        }

        /// <summary>
        /// Applies Set-User with the whitelisted attributes read from the XML file. All values are
        /// passed as strings, and errors are passed on to the caller.
        /// </summary>
        public void SetUserInformation(string strUserTagXmlPath)
        {
            try
            {
                // The snap-in is imported through the initial session state, as in CreateMailbox,
                // so Set-User can be added as a Command object. The import is skipped on a
                // non-2013 server.
                InitialSessionState rsc = InitialSessionState.CreateDefault();
                if (isExchangeServer2013())
                {
                    rsc.ImportPSModule(new[] { "Microsoft.Exchange.Management.PowerShell.E2010" });
                }
                using Runspace rs = RunspaceFactory.CreateRunspace(rsc);
                rs.Open();
                Pipeline pipe = rs.CreatePipeline();
                using (Pipeline createUserPipe = pipe)
                {
                    using XmlTextReader xmlTextReader = new XmlTextReader(strUserTagXmlPath);
                    // The resolver is cleared here as in CreateMailbox, so external DTDs and
                    // entities are not fetched while the file is read.
                    xmlTextReader.XmlResolver = null;

                    // One Set-User Command gathers parameters from every element in the file and
                    // runs once, after the whole file has been read.
                    Command commandNewMailUser = new Command("Set-User");
                    string currentName = null;
                    string currentValue = null;

                    while (xmlTextReader.Read())
                    {
                        switch (xmlTextReader.NodeType)
                        {
                            case XmlNodeType.Element:

                                currentName = xmlTextReader.Name;
                                while (xmlTextReader.MoveToNextAttribute())
                                {
                                    // The name and value are reset for each attribute so that
                                    // nothing from the previous attribute carries over.
                                    currentName = "";
                                    currentValue = "";
                                    currentName = xmlTextReader.Name;
                                    currentValue = xmlTextReader.Value;

                                    // An attribute with an empty value is skipped, so this method
                                    // cannot clear a field by passing an empty string.
                                    if (!string.IsNullOrEmpty(currentName) && (!string.IsNullOrEmpty(currentValue)))
                                    {
                                        // The comparisons are ordinal and case-sensitive. An
                                        // attribute name that is not in this list is silently
                                        // ignored.
                                        if (currentName.Equals("Identity"))
                                        {
                                            commandNewMailUser.Parameters.Add("Identity", currentValue);
                                        }
                                        else if (currentName.Equals("AssistantName"))
                                        {
                                            commandNewMailUser.Parameters.Add("AssistantName", currentValue);
                                        }
                                        else if (currentName.Equals("City"))
                                        {
                                            commandNewMailUser.Parameters.Add("City", currentValue);
                                        }
                                        else if (currentName.Equals("Company"))
                                        {
                                            commandNewMailUser.Parameters.Add("Company", currentValue);
                                        }
                                        else if (currentName.Equals("Confirm"))
                                        {
                                            commandNewMailUser.Parameters.Add("Confirm", currentValue);
                                        }
                                        else if (currentName.Equals("CountryOrRegion"))
                                        {
                                            commandNewMailUser.Parameters.Add("CountryOrRegion", currentValue);
                                        }
                                        else if (currentName.Equals("CreateDTMFMap"))
                                        {
                                            commandNewMailUser.Parameters.Add("CreateDTMFMap", currentValue);
                                        }
                                        else if (currentName.Equals("Department"))
                                        {
                                            commandNewMailUser.Parameters.Add("Department", currentValue);
                                        }
                                        else if (currentName.Equals("DisplayName"))
                                        {
                                            commandNewMailUser.Parameters.Add("DisplayName", currentValue);
                                        }
                                        else if (currentName.Equals("DomainController"))
                                        {
                                            commandNewMailUser.Parameters.Add("DomainController", currentValue);
                                        }
                                        else if (currentName.Equals("Fax"))
                                        {
                                            commandNewMailUser.Parameters.Add("Fax", currentValue);
                                        }
                                        else if (currentName.Equals("FirstName"))
                                        {
                                            commandNewMailUser.Parameters.Add("FirstName", currentValue);
                                        }
                                        else if (currentName.Equals("HomePhone"))
                                        {
                                            commandNewMailUser.Parameters.Add("HomePhone", currentValue);
                                        }
                                        else if (currentName.Equals("IgnoreDefaultScope"))
                                        {
                                            commandNewMailUser.Parameters.Add("IgnoreDefaultScope", currentValue);
                                        }
                                        else if (currentName.Equals("Initials"))
                                        {
                                            commandNewMailUser.Parameters.Add("Initials", currentValue);
                                        }
                                        else if (currentName.Equals("Instance"))
                                        {
                                            commandNewMailUser.Parameters.Add("Instance", currentValue);
                                        }
                                        else if (currentName.Equals("LastName"))
                                        {
                                            commandNewMailUser.Parameters.Add("LastName", currentValue);
                                        }
                                        else if (currentName.Equals("Manager"))
                                        {
                                            commandNewMailUser.Parameters.Add("Manager", currentValue);
                                        }
                                        else if (currentName.Equals("MobilePhone"))
                                        {
                                            commandNewMailUser.Parameters.Add("MobilePhone", currentValue);
                                        }
                                        else if (currentName.Equals("Name"))
                                        {
                                            commandNewMailUser.Parameters.Add("Name", currentValue);
                                        }
                                        else if (currentName.Equals("Notes"))
                                        {
                                            commandNewMailUser.Parameters.Add("Notes", currentValue);
                                        }
                                        else if (currentName.Equals("Office"))
                                        {
                                            commandNewMailUser.Parameters.Add("Office", currentValue);
                                        }
                                        else if (currentName.Equals("OtherFax"))
                                        {
                                            commandNewMailUser.Parameters.Add("OtherFax", currentValue);
                                        }
                                        else if (currentName.Equals("OtherTelephone"))
                                        {
                                            commandNewMailUser.Parameters.Add("OtherTelephone", currentValue);
                                        }
                                        else if (currentName.Equals("Pager"))
                                        {
                                            commandNewMailUser.Parameters.Add("Pager", currentValue);
                                        }
                                        else if (currentName.Equals("OtherHomePhone"))
                                        {
                                            commandNewMailUser.Parameters.Add("OtherHomePhone", currentValue);
                                        }
                                        else if (currentName.Equals("Phone"))
                                        {
                                            commandNewMailUser.Parameters.Add("Phone", currentValue);
                                        }
                                        else if (currentName.Equals("PhoneticDisplayName"))
                                        {
                                            commandNewMailUser.Parameters.Add("PhoneticDisplayName", currentValue);
                                        }
                                        else if (currentName.Equals("PostalCode"))
                                        {
                                            commandNewMailUser.Parameters.Add("PostalCode", currentValue);
                                        }
                                        else if (currentName.Equals("PostOfficeBox"))
                                        {
                                            commandNewMailUser.Parameters.Add("PostOfficeBox", currentValue);
                                        }
                                        else if (currentName.Equals("SamAccountName"))
                                        {
                                            commandNewMailUser.Parameters.Add("SamAccountName", currentValue);
                                        }
                                        else if (currentName.Equals("SimpleDisplayName"))
                                        {
                                            commandNewMailUser.Parameters.Add("SimpleDisplayName", currentValue);
                                        }
                                        else if (currentName.Equals("StateOrProvince"))
                                        {
                                            commandNewMailUser.Parameters.Add("StateOrProvince", currentValue);
                                        }
                                        else if (currentName.Equals("StreetAddress"))
                                        {
                                            commandNewMailUser.Parameters.Add("StreetAddress", currentValue);
                                        }
                                        else if (currentName.Equals("TelephoneAssistant"))
                                        {
                                            commandNewMailUser.Parameters.Add("TelephoneAssistant", currentValue);
                                        }
                                        else if (currentName.Equals("Title"))
                                        {
                                            commandNewMailUser.Parameters.Add("Title", currentValue);
                                        }
                                        else if (currentName.Equals("UMDialPlan"))
                                        {
                                            commandNewMailUser.Parameters.Add("UMDialPlan", currentValue);
                                        }
                                        else if (currentName.Equals("UserPrincipalName"))
                                        {
                                            commandNewMailUser.Parameters.Add("UserPrincipalName", currentValue);
                                        }
                                        else if (currentName.Equals("UMDtmfMap"))
                                        {
                                            commandNewMailUser.Parameters.Add("UMDtmfMap", currentValue);
                                        }
                                        else if (currentName.Equals("UseRusServer"))
                                        {
                                            commandNewMailUser.Parameters.Add("UseRusServer", currentValue);
                                        }
                                        else if (currentName.Equals("WebPage"))
                                        {
                                            commandNewMailUser.Parameters.Add("WebPage", currentValue);
                                        }
                                    }
                                }
                                break;
                            case XmlNodeType.Attribute:
                                break;
                            case XmlNodeType.Text:
                                break;
                            case XmlNodeType.EndElement:
                                break;
                        }
                    }
                    // The Command is added only after the whole file is read, so parameters from
                    // all elements apply to the one Set-User call.
                    pipe.Commands.Add(commandNewMailUser);
                    pipe.Invoke();
                }
                rs.Close();
            }
            catch (Exception)
            {
                // Exceptions from reading the XML, opening the runspace or invoking Set-User are
                // passed on with their original stack trace.
                throw;
            }
        }
        /// <summary>
        /// Gives Domain Admins and Administrator FullAccess to the named mailbox. For each of the
        /// two, a deny entry is removed first and the allow entry is added after.
        /// </summary>
        public void SetAdminRights(string UserName)
        {
            string szErrorMessage = "";
            string administratorcommand = "";
            string UserNameVariables = "";
            string szLog = "";
            if (isExchangeServer2013())
            {
                // The four commands share the *user* placeholder, which is filled below.
                // PowerShell treats the typographic quotes around the principal names as ordinary
                // double quotes.
                administratorcommand = "Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue\n" +
                                       "Remove-MailboxPermission *user* -user “Domain Admins” -Deny -InheritanceType 'All' -AccessRights FullAccess -Confirm: $False\n" +
                                       "Add-MailboxPermission *user* -user “Domain Admins” -AccessRights FullAccess\n" +
                                       "Remove-MailboxPermission *user* -user “Administrator” -Deny -InheritanceType 'All' -AccessRights FullAccess -Confirm: $False\n" +
                                       "Add-MailboxPermission *user* -user “Administrator” -AccessRights FullAccess\n";
            }
            try
            {
                UserNameVariables = "";
                // The user name is escaped and wrapped in straight double quotes. For example, a"b
                // becomes "a`"b", which then replaces every *user* in the script.
                UserNameVariables = UserNameVariables + "\"" + EscapePowerShellValue(UserName) + "\"";

                String mycommand = "";
                mycommand = administratorcommand;
                // Replace fills all four placeholders at once. When the version check failed, the
                // script is empty and the runspace runs nothing.
                mycommand = mycommand.Replace("*user*", UserNameVariables);
                using Runspace runspaceSetRights = RunspaceFactory.CreateRunspace();
                runspaceSetRights.Open();
                Pipeline pipelineSetRights = runspaceSetRights.CreatePipeline();
                pipelineSetRights.Commands.AddScript(mycommand);
                // Out-String collects the output of all four commands as text, and that output is
                // not examined.
                pipelineSetRights.Commands.Add("Out-String");
                Collection<PSObject> rightsCollection = pipelineSetRights.Invoke();
                runspaceSetRights.Close();
            }
            catch (Exception e)
            {
                // Exceptions stop here and are not passed on, and the method returns nothing, so
                // the caller cannot tell whether the permissions changed.
                szErrorMessage += e.Message;
                szLog += "\n";
                szLog += UserNameVariables;
                szLog += "\n";
                szLog += "\n";
                szLog += szErrorMessage;
                szLog += "\n";
            }
        }
        /// <summary>
        /// Sets AllowFileRestore on the database so that a restore can overwrite it. The
        /// bPrivateDatabase flag is not used. On a server that is not an Exchange 2013 one, nothing
        /// runs and the result is false, as it is for each update below.
        /// </summary>
        public bool SetRestoreOverwrittenFlag(string strDatabaseIdentity, bool bPrivateDatabase, Boolean OverwriteDatabase)
        {
            bool isSucess = true;
            string sBoolean = "";

            // The flag is turned into a PowerShell boolean literal, placed outside quotes in the
            // script, so it needs no escaping.
            if (OverwriteDatabase == true)
            {
                sBoolean = "$true";
            }
            else
            {
                sBoolean = "$false";
            }
            string sSetDbCommand = "";
            if (isExchangeServer2013())
            {
                // Only the identity is user-supplied; it sits escaped inside double quotes,
                // followed by -AllowFileRestore and the literal.
                sSetDbCommand = "Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue\n" +
                                "Set-MailboxDatabase -Identity \"" + EscapePowerShellValue(strDatabaseIdentity) + "\" -AllowFileRestore " + sBoolean;
            }

            try
            {
                using Runspace runspaceSetDb = RunspaceFactory.CreateRunspace();
                runspaceSetDb.Open();
                Pipeline pipelineSetDb = runspaceSetDb.CreatePipeline();
                pipelineSetDb.Commands.AddScript(sSetDbCommand);
                pipelineSetDb.Commands.Add("Out-String");
                Collection<PSObject> databaseCollection = pipelineSetDb.Invoke();
                // Failure here means an empty script or a thrown exception. Unlike MountDatabase,
                // errors the cmdlet writes to the pipeline's error stream do not change the
                // result.
                if (sSetDbCommand == "")
                {
                    isSucess = false;
                }
                runspaceSetDb.Close();

                StringBuilder stringBuilderSetDb = new StringBuilder();
                foreach (PSObject psObject in databaseCollection)
                {
                    stringBuilderSetDb.AppendLine(psObject.ToString());
                }
            }
            catch (Exception)
            {
                isSucess = false;
            }
            return isSucess;
        }
        /// <summary>
        /// Re-applies every email address policy by piping the output of Get-EmailAddressPolicy
        /// into Update-EmailAddressPolicy. It returns false on a non-2013 server or on any
        /// exception.
        /// </summary>
        private bool UpdateEmailAddressPolicy()
        {
            bool isSucess = true;
            string sUpdateCommand = "";

            if (isExchangeServer2013())
            {
                sUpdateCommand = "Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue\nGet-EmailAddressPolicy | Update-EmailAddressPolicy";
            }
            try
            {
                using Runspace runspaceUpdate = RunspaceFactory.CreateRunspace();
                runspaceUpdate.Open();
                Pipeline pipelineUpdate = runspaceUpdate.CreatePipeline();
                pipelineUpdate.Commands.AddScript(sUpdateCommand);
                pipelineUpdate.Commands.Add("Out-String");
                Collection<PSObject> updateCollection = pipelineUpdate.Invoke();
                // As in SetRestoreOverwrittenFlag, the result reflects only the empty-script test
                // and exceptions, not errors the cmdlet writes.
                if (sUpdateCommand == "")
                {
                    isSucess = false;
                }
                runspaceUpdate.Close();
                StringBuilder stringBuilderUpdate = new StringBuilder();
                foreach (PSObject psObject in updateCollection)
                {
                    stringBuilderUpdate.AppendLine(psObject.ToString());
                }
            }
            catch (Exception)
            {
                isSucess = false;
            }
            return isSucess;
        }
        /// <summary>
        /// Updates every address list by piping the output of Get-AddressList into
        /// Update-AddressList. The result follows the same rules as UpdateEmailAddressPolicy.
        /// </summary>
        private bool UpdateAddressList()
        {
            bool isSucess = true;
            string sUpdateCommand = "";

            if (isExchangeServer2013())
            {
                sUpdateCommand = "Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue\nGet-AddressList | Update-AddressList";
            }

            try
            {
                using Runspace runspaceUpdate = RunspaceFactory.CreateRunspace();
                runspaceUpdate.Open();
                Pipeline pipelineUpdate = runspaceUpdate.CreatePipeline();
                pipelineUpdate.Commands.AddScript(sUpdateCommand);
                pipelineUpdate.Commands.Add("Out-String");
                Collection<PSObject> updateCollection = pipelineUpdate.Invoke();
                if (sUpdateCommand == "")
                {
                    isSucess = false;
                }
                runspaceUpdate.Close();
                StringBuilder stringBuilderUpdate = new StringBuilder();
                foreach (PSObject psObject in updateCollection)
                {
                    stringBuilderUpdate.AppendLine(psObject.ToString());
                }
            }
            catch (Exception)
            {
                isSucess = false;
            }
            return isSucess;
        }
        /// <summary>
        /// Updates every global address list by piping the output of Get-GlobalAddressList into
        /// Update-GlobalAddressList, with the same result rules as the other two updates.
        /// </summary>
        private bool UpdateGlobalAddressList()
        {
            bool isSucess = true;
            string sUpdateCommand = "";

            if (isExchangeServer2013())
            {
                sUpdateCommand = "Add-PSSnapin Microsoft.Exchange.Management.Powershell.E2010 -erroraction silentlyContinue\nGet-GlobalAddressList | Update-GlobalAddressList";
            }

            try
            {
                using Runspace runspaceUpdate = RunspaceFactory.CreateRunspace();
                runspaceUpdate.Open();
                Pipeline pipelineUpdate = runspaceUpdate.CreatePipeline();
                pipelineUpdate.Commands.AddScript(sUpdateCommand);
                pipelineUpdate.Commands.Add("Out-String");
                Collection<PSObject> updateCollection = pipelineUpdate.Invoke();
                if (sUpdateCommand == "")
                {
                    isSucess = false;
                }
                runspaceUpdate.Close();
                StringBuilder stringBuilderUpdate = new StringBuilder();
                foreach (PSObject psObject in updateCollection)
                {
                    stringBuilderUpdate.AppendLine(psObject.ToString());
                }
            }
            catch (Exception)
            {
                isSucess = false;
            }
            return isSucess;
        }
        /// <summary>
        /// The three updates always all run, in this order, before any result is checked, so a
        /// failed policy update does not stop the list updates.
        /// </summary>
        public bool UpdateRecipientPolicy()
        {
            bool bsuccess = UpdateEmailAddressPolicy();
            bool baddresssuccess = UpdateAddressList();
            bool bglobaladdresssuccess = UpdateGlobalAddressList();
            // True only when all three succeed. For example, results true, false, true give false.
            if (bsuccess == true)
            {
                if (baddresssuccess == true)
                {
                    if (bglobaladdresssuccess == true)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Prefixes PowerShell's escape character, the backtick, before each character that would
        /// end or expand a double-quoted string, so the value stays literal text inside "...".
        /// </summary>
        private static string EscapePowerShellValue(string value)
        {
            // A null value is returned as null, and the callers then concatenate it as empty text.
            if (value == null)
            {
                return value;
            }
            StringBuilder escapedValue = new StringBuilder();
            foreach (char character in value)
            {
                // The curly and low double quotes are escaped too because PowerShell also accepts
                // them as string delimiters. For example, x$y”z becomes x`$y`”z.
                if (character == '`' || character == '$' || character == '"' ||
                    character == '\u201C' || character == '\u201D' || character == '\u201E')
                {
                    escapedValue.Append('`');
                }
                escapedValue.Append(character);
            }
            return escapedValue.ToString();
        }
    }
}
