/*
 * Checks the Exchange 2007/2010 class on a registry export that holds the Exchange v14 Setup key:
 * version detection, and the layout in which databases are listed without storage groups.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace cytabex.Tests
{
    /// <summary>
    /// The Exchange 2007/2010 class on a server whose registry shows Exchange 2010.
    /// </summary>
    public class ExchangeServer2010Tests
    {
        /// <summary>
        /// One key line and one MsiInstallPath value, with each backslash doubled as the export
        /// format escapes it.
        /// </summary>
        private const string Registry2010 = "[HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\ExchangeServer\\v14\\Setup]\r\n\"MsiInstallPath\"=\"C:\\\\Program Files\\\\Microsoft\\\\Exchange Server\\\\V14\\\\\"\r\n";

        private readonly CCylarelLocalServerBackup backup = new CCylarelLocalServerBackup();

        [Fact]
        public void GetServerDetailDataGivesTheDatabaseOnlyLayout()
        {
            using (StubEnvironment stub = new StubEnvironment(Registry2010))
            {
                // The v14 key is enough for the class to treat the server as 2010.
                Assert.True(backup.isExchangeServer2010());
                // A database of another server is not listed.
                stub.Add("MailboxDatabases", "{\"Name\":\"Remote Database\",\"Server\":\"MAIL02\"}");

                XElement server = XElement.Parse(backup.GetServerDetailData());

                // In this layout no StorageGroup element is written, and databases sit directly
                // under the server element.
                Assert.Empty(server.Elements("StorageGroup"));
                Assert.Equal(new[] { "Mailbox Database|True", "Public Folder Database|True" },
                    server.Elements("Database").Select(d => d.Attribute("Name").Value + "|" + d.Attribute("Mounted").Value));
                // The database's .edb path is expected as a full path that still includes the
                // storage group folder.
                Assert.Equal(@"C:\Program Files\Microsoft\Exchange Server\Mailbox\First Storage Group\Mailbox Database.edb",
                    (string)server.Elements("Database").First().Attribute("EdbFilePath"));
            }
        }

        [Fact]
        public void IsExchangeServer2010IsFalseWithoutTheV14Key()
        {
            // A key under ExchangeServer other than v14 does not count as 2010.
            using (new StubEnvironment("[HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\ExchangeServer\\v8.0]\r\n"))
            {
                Assert.False(backup.isExchangeServer2010());
            }
        }
    }
}
