/*
 * Declares an interface with a fixed COM identifier for server administration: database mounting,
 * mailbox creation and lookup, user and mailbox information passed by XML file path, and restore
 * and policy settings.
 */
using System;


using System.Net.Mail;
using System.Runtime.InteropServices;

namespace CytaBex
{
    /// <summary>
    /// The fixed GUID gives the interface a stable COM identity, so changing it breaks clients
    /// bound to the old identifier.
    /// </summary>
    [Guid("F331F837-67F3-4783-BAE1-90ED196951BB")]
    public interface IIxneZa
    {
        string GetServerDetailData();
        bool MountDatabase(string strDatabaseIdentity);
        bool DisMountDatabase(string strDatabaseIdentity);

        void GetUserAccountInformation(string strUserInfoXMLPath);
        
        // Exchange mailbox information and settings backup
        void GetMailboxInformation(string strMailboxInfoXMLPath);
        
        string CreateMailbox(string strMailboxTagXmlPath, string strpassword);
        bool IsMailboxExist(string MailboxName);
        void SetUserInformation(string strUserTagXmlPath);
        bool isExchangeServer2013();
        void SetAdminRights(string UserName);
        bool SetRestoreOverwrittenFlag(string strDatabaseIdentity, bool bPrivateDatabase, bool OverwriteDatabase);
        bool UpdateRecipientPolicy();
    }
}
