/*
 * Tests the Exchange 2013 class against the stubbed organisation. Each test builds its own
 * StubEnvironment, and most give it a registry export with the v15 Setup key and an OwaVersion
 * value. The registry decides both the version string the class reports and whether it runs any
 * cmdlet: the last test shows that without the v15 key nothing reaches the state file. The other
 * tests check how users, mailboxes, databases, permissions and address policies are read and
 * written, through the saved JSON state or the XML files the class writes.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Xunit;
using Backup2013 = CytaBex.CCylarelLocalServerBackup;

namespace cytabex.Tests
{
    /// <summary>
    /// The Exchange 2013 class, on a server whose registry shows Exchange 2013 unless a test says
    /// otherwise.
    /// </summary>
    public class ExchangeServer2013Tests
    {
        /// <summary>
        /// The Setup key line with no values; tests append value lines to it to vary OwaVersion.
        /// </summary>
        private const string SetupKey = "[HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\ExchangeServer\\v15\\Setup]\r\n";
        /// <summary>
        /// The plain dotted form of OwaVersion, which the class is expected to reformat.
        /// </summary>
        private const string Registry2013 = SetupKey + "\"OwaVersion\"=\"15.0.1497.2\"\r\n";

        private readonly Backup2013 backup = new Backup2013();

        [Fact]
        public void GetSeverVersionFromRegistryFormatsOwaVersion()
        {
            using (new StubEnvironment(Registry2013))
            {
                Assert.True(backup.isExchangeServer2013());
                // The first two parts become the version and the rest the build, so 15.0.1497.2
                // gives Version 15.0 (Build 1497.2).
                Assert.Equal("Version 15.0 (Build 1497.2)", backup.GetSeverVersionFromRegistry());
            }
            // A value already in the formatted form is expected to pass through unchanged.
            using (new StubEnvironment(SetupKey + "\"OwaVersion\"=\"Version 15.1 (Build 225.42)\"\r\n"))
            {
                Assert.Equal("Version 15.1 (Build 225.42)", backup.GetSeverVersionFromRegistry());
            }
            // With the Setup key but no OwaVersion, a fixed Version 15.0 with build 000.00 is
            // expected.
            using (new StubEnvironment(SetupKey))
            {
                Assert.Equal("Version 15.0 (Build 000.00)", backup.GetSeverVersionFromRegistry());
            }
            // With no registry export at all, the server is not 2013 and the version string is
            // empty.
            using (new StubEnvironment())
            {
                Assert.False(backup.isExchangeServer2013());
                Assert.Equal("", backup.GetSeverVersionFromRegistry());
            }
        }

        [Fact]
        public void GetServerDetailDataListsTheMailboxDatabases()
        {
            using (StubEnvironment stub = new StubEnvironment(Registry2013))
            {
                // A database of another server is not listed.
                stub.Add("MailboxDatabases", "{\"Name\":\"Remote Database\",\"Server\":\"MAIL02\"}");
                // Only the local server's mailbox database is expected. The database added on
                // MAIL02 is left out, and so is the seeded public folder database that the 2010
                // layout lists.
                XElement server = XElement.Parse(backup.GetServerDetailData());

                Assert.Equal(Dns.GetHostName(), (string)server.Attribute("Name"));
                // The version attribute is OwaVersion from the registry, formatted as in the test
                // above.
                Assert.Equal("Version 15.0 (Build 1497.2)", (string)server.Attribute("admindisplayversion"));
                XElement database = server.Elements("Database").Single();
                Assert.Equal("Mailbox Database", (string)database.Attribute("Name"));
                Assert.Equal("True", (string)database.Attribute("Mounted"));
            }
        }

        [Fact]
        public void DisMountDatabaseAndMountDatabaseSwitchMounted()
        {
            using (StubEnvironment stub = new StubEnvironment(Registry2013))
            {
                // This class takes a bare database name, and the result is checked in the saved
                // state rather than in the XML.
                Assert.True(backup.DisMountDatabase("Mailbox Database"));
                Assert.False((bool)stub.State()["MailboxDatabases"][0]["Mounted"]);
                Assert.True(backup.MountDatabase("Mailbox Database"));
                Assert.True((bool)stub.State()["MailboxDatabases"][0]["Mounted"]);
                // An unknown name gives false, not an exception.
                Assert.False(backup.MountDatabase("Nothing"));
            }
        }

        [Fact]
        public void GetUserAccountInformationWritesEveryUser()
        {
            using (StubEnvironment stub = new StubEnvironment(Registry2013))
            {
                // Two users named alike: the query by name finds neither, and each is written empty.
                stub.Add("Users", "{\"Name\":\"Jane Doe\",\"OrganizationalUnit\":\"contoso.com/Sales\"}");
                backup.GetUserAccountInformation(stub.PathOf("users.xml"));

                XElement server = XElement.Parse(File.ReadAllText(stub.PathOf("users.xml")));
                // The added Jane Doe repeats a seeded name, so both are listed; the added one
                // comes last.
                Assert.Equal(new[] { "Administrator", "Jane Doe", "John Smith", "Jane Doe" }, server.Elements("User").Select(u => (string)u.Attribute("Name")));
                // The duplicate name makes the lookup fail, so the last entry has no details.
                Assert.Null(server.Elements("User").Last().Element("UserInformation"));
                // Index 2 is the seeded John Smith, whose details include a title but no Name
                // attribute.
                XElement john = server.Elements("User").ElementAt(2).Element("UserInformation");
                Assert.Equal("Engineer", (string)john.Attribute("Title"));
                Assert.Null(john.Attribute("Name"));
            }
        }

        [Fact]
        public void GetMailboxInformationWritesOnlyMailboxes()
        {
            using (StubEnvironment stub = new StubEnvironment(Registry2013))
            {
                stub.Add("Users", "{\"Name\":\"Administrator\",\"OrganizationalUnit\":\"contoso.com/Sales\",\"Alias\":\"admin2\"}");
                backup.GetMailboxInformation(stub.PathOf("mailboxes.xml"));

                XElement server = XElement.Parse(File.ReadAllText(stub.PathOf("mailboxes.xml")));
                // Only users with mailboxes are listed, seed order first; John Smith is left out,
                // and the duplicate Administrator is added last.
                Assert.Equal(new[] { "Administrator", "Jane Doe", "Administrator" }, server.Elements("User").Select(u => (string)u.Attribute("Name")));
                Assert.Null(server.Elements("User").Last().Element("UserInformation"));
                // A user's addresses are joined with commas into one attribute.
                Assert.Equal("SMTP:jdoe@contoso.com,smtp:jane.doe@contoso.com",
                    (string)server.Elements("User").ElementAt(1).Element("UserInformation").Attribute("EmailAddresses"));
            }
        }

        [Fact]
        public void CreateMailboxCreatesTheUserAndMailbox()
        {
            using (StubEnvironment stub = new StubEnvironment(Registry2013))
            {
                // All settings sit on the single Mailbox element. The lower-case true is expected
                // to be saved as a JSON boolean.
                string xml = stub.WriteFile("mailbox.xml",
                    "<Mailbox Name=\"Ann Lee\" Alias=\"alee\" Database=\"Mailbox Database\" ResetPasswordOnNextLogon=\"true\" Title=\"Boss\" />");

                Assert.Equal("", backup.CreateMailbox(xml, "P@ssw0rd"));

                Assert.True((bool)stub.User("Ann Lee")["ResetPasswordOnNextLogon"]);
                // A second call with the same file returns the duplicate-name message instead of
                // throwing.
                Assert.Contains("'Ann Lee' is already in use", backup.CreateMailbox(xml, "P@ssw0rd"));
            }
        }

        [Fact]
        public void IsMailboxExistIsTrueOnlyForMailboxes()
        {
            using (new StubEnvironment(Registry2013))
            {
                Assert.True(backup.IsMailboxExist("Jane Doe"));
                // John Smith is a user without a mailbox.
                Assert.False(backup.IsMailboxExist("John Smith"));
            }
        }

        [Fact]
        public void SetUserInformationAppliesTheListedAttributes()
        {
            using (StubEnvironment stub = new StubEnvironment(Registry2013))
            {
                // Office contains a slash and Manager is a plain user name; Shoe is not a user
                // attribute.
                string xml = stub.WriteFile("user.xml", "<User Identity=\"Jane Doe\" Office=\"12/3\" Manager=\"John Smith\" Shoe=\"42\" />");

                backup.SetUserInformation(xml);

                Assert.Equal("12/3", (string)stub.User("Jane Doe")["Office"]);
                // The manager is expected to be stored as John Smith's full organisational unit
                // path, not as the name given.
                Assert.Equal("contoso.com/Users/John Smith", (string)stub.User("Jane Doe")["Manager"]);
            }
        }

        [Fact]
        public void SetAdminRightsReplacesTheDenyWithFullAccess()
        {
            using (StubEnvironment stub = new StubEnvironment(Registry2013))
            {
                backup.SetAdminRights("Jane Doe");

                // After the call, the user is expected to have exactly two permission entries, for
                // Domain Admins and Administrator, and neither of them denies.
                Assert.Equal(new[] { "Domain Admins|False", "Administrator|False" },
                    stub.User("Jane Doe")["Permissions"].AsArray().Select(p => (string)p["User"] + "|" + (bool)p["Deny"]));
            }
        }

        [Fact]
        public void SetRestoreOverwrittenFlagSetsTheMailboxDatabase()
        {
            using (StubEnvironment stub = new StubEnvironment(Registry2013))
            {
                // The mailbox database is found even with false as the second argument.
                Assert.True(backup.SetRestoreOverwrittenFlag("Mailbox Database", false, true));
                Assert.True((bool)stub.State()["MailboxDatabases"][0]["AllowFileRestore"]);
                // The same arguments that succeed in the 2007 class find no public folder database
                // here.
                Assert.False(backup.SetRestoreOverwrittenFlag("Public Folder Database", false, true));
            }
        }

        [Fact]
        public void UpdateRecipientPolicyAppliesPoliciesAndLists()
        {
            using (StubEnvironment stub = new StubEnvironment(Registry2013))
            {
                // One call is expected to apply the email address policies, fill the address list
                // and apply the global address lists.
                Assert.True(backup.UpdateRecipientPolicy());

                JsonNode state = stub.State();
                Assert.True((bool)state["EmailAddressPolicies"][0]["RecipientFilterApplied"]);
                // The expected members are the two seeded mailbox users, given as full identities;
                // John Smith has no mailbox and is not among them.
                Assert.Equal(new[] { "contoso.com/Users/Administrator", "contoso.com/Users/Jane Doe" },
                    state["AddressLists"][0]["Members"].AsArray().Select(m => (string)m));
                Assert.True((bool)state["GlobalAddressLists"][0]["RecipientFilterApplied"]);
            }
        }

        [Fact]
        public void NamesWithDollarsAndQuotesReachTheCmdletIntact()
        {
            using (StubEnvironment stub = new StubEnvironment(Registry2013))
            {
                // The name holds a dollar sign, double quotes and a backtick, all of which
                // PowerShell treats specially in double-quoted strings, so the class must pass the
                // name through unchanged.
                string name = "Pay$roll \"A\" `x";
                // In the XML the quotes are written as &quot;, so the attribute value parses back
                // to exactly the name above.
                Assert.Equal("", backup.CreateMailbox(stub.WriteFile("mailbox.xml", "<Mailbox Name=\"Pay$roll &quot;A&quot; `x\" Alias=\"payroll\" />"), "P@ssw0rd"));

                Assert.True(backup.IsMailboxExist(name));
                backup.SetAdminRights(name);
                // Two permission entries show that SetAdminRights also found the user by this
                // name.
                Assert.Equal(2, stub.User(name)["Permissions"].AsArray().Count);
            }
        }

        [Fact]
        public void WithoutExchange2013AJobRunsNoCmdlet()
        {
            // The export has only a v14 key, so the class does not see 2013 and each call is
            // expected to return false.
            using (StubEnvironment stub = new StubEnvironment("[HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\ExchangeServer\\v14]\r\n"))
            {
                Assert.False(backup.DisMountDatabase("Mailbox Database"));
                Assert.False(backup.IsMailboxExist("Jane Doe"));
                // No state file appears, because no cmdlet ran and no record was added.
                Assert.False(File.Exists(stub.PathOf("state.json")));
            }
        }
    }
}
