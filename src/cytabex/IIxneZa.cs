/*
 * Declares, without implementing, operations for managing a mail server: its databases, storage
 * groups, mailboxes, user accounts and rights. Several methods read from or write to XML files
 * whose paths they take.
 */
using System;
using System.Management.Automation.Runspaces;
using System.Runtime.InteropServices;
using System.Management.Automation;
using System.Net.Mail;

namespace cytabex
{
    /// <summary>
    /// The fixed Guid identifies this interface to COM clients, so changing it breaks any client
    /// bound to the old value.
    /// </summary>
    [Guid("F331F837-67F3-4783-BAE1-90ED196951BB")]
    public interface IIxneZa
    {
        string GetServerDetailData();

        bool MountDatabase(string strDatabaseIdentity);

        bool DisMountDatabase(string strDatabaseIdentity);

        void GetUserAccountInformation(string strUserInfoXMLPath);

        void GetMailboxInformation(string strMailboxInfoXMLPath);

        string CreateMailbox(string strMailboxTagXmlPath, string strpassword);

        bool IsMailboxExist(string MailboxName);

        void SetUserInformation(string strUserTagXmlPath);

        bool isExchangeServer2010();

        void SetAdminRights(string UserName);

        bool SetRestoreOverwrittenFlag(string strDatabaseIdentity, bool bPrivateDatabase, bool OverwriteDatabase);

        void CreateStorageGroup(string strStorageGroupName, string strLogFolderPath);

        /// <summary>
        /// This variant places the database in a named storage group, while the 2010 variant below
        /// takes the database file and log folder paths instead.
        /// </summary>
        void CreateMailboxDatabase2007(string strMailBoxDatabase, string strStorageGroupName);

        void CreateMailboxDatabase2010(string strMailBoxDatabase, string strEdbPath, string strLogFolderPath);
    }
}
