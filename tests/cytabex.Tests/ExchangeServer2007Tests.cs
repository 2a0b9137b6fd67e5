/*
 * Runs the Exchange 2007/2010 backup class against the stubbed Exchange organisation with no
 * registry export, so each test sees the server as not 2010 and gets the storage group layout.
 * Each test wraps its calls in its own StubEnvironment, which points the cmdlets at a fresh state
 * file in a temporary folder. Without an earlier write, that file starts from the shared seed.
 * Tests check either the XML that the class returns or writes, or the JSON state that the cmdlets
 * saved, and some first add records through stub.Add to build cases the seed lacks.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Xunit;

namespace cytabex.Tests
{
    /// <summary>
    /// The Exchange 2007/2010 class on a 2007 server: no Exchange registry keys, so the Admin
    /// snap-in and the storage group layout.
    /// </summary>
    public class ExchangeServer2007Tests
    {
        /// <summary>
        /// One instance serves every call in a test, and xUnit builds a new test class object for
        /// each test, so no instance state carries from one test to the next.
        /// </summary>
        private readonly CCylarelLocalServerBackup backup = new CCylarelLocalServerBackup();
        /// <summary>
        /// The class is expected to report this machine's host name as the server name and as the
        /// first part of every storage group and database identity.
        /// </summary>
        private readonly string host = Dns.GetHostName();

        /// <summary>
        /// Reparses the whole server detail XML on each call, so it reflects the latest mount or
        /// dismount. Single throws if no Database element, or more than one, carries the name.
        /// </summary>
        private XElement Database(string name)
        {
            return XElement.Parse(backup.GetServerDetailData()).Descendants("Database").Single(d => (string)d.Attribute("Name") == name);
        }

        [Fact]
        public void GetServerDetailDataListsStorageGroupsWithTheirDatabases()
        {
            // The StubEnvironment must exist before Add, because Add starts from the seed when
            // this test's state file is missing and then writes the result into this test's
            // folder.
            using (StubEnvironment stub = new StubEnvironment())
            {
                // A storage group of another server is not listed.
                stub.Add("StorageGroups", "{\"Name\":\"Remote Group\",\"Server\":\"MAIL02\"}");
                // Only the local server's storage groups are expected, so the added group on
                // MAIL02 must be left out; otherwise Single below throws.
                XElement server = XElement.Parse(backup.GetServerDetailData());

                Assert.Equal(host, (string)server.Attribute("Name"));
                Assert.Equal("Version 8.3 (Build 83.6)", (string)server.Attribute("admindisplayversion"));
                XElement group = server.Elements("StorageGroup").Single();
                Assert.Equal("First Storage Group", (string)group.Attribute("Name"));
                // Identity joins host and group name with a backslash, for example MYHOST\First
                // Storage Group; database identities add one more level.
                Assert.Equal(host + @"\First Storage Group", (string)group.Attribute("Identity"));
                // Each database is flattened to Name|DatabaseType|Mounted, so the order and all
                // three attributes are checked at once.
                Assert.Equal(new[] { "Mailbox Database|Private|True", "Public Folder Database|Public|True" },
                    group.Elements("Database").Select(d => d.Attribute("Name").Value + "|" + d.Attribute("DatabaseType").Value + "|" + d.Attribute("Mounted").Value));
            }
        }

        [Fact]
        public void DisMountDatabaseAndMountDatabaseSwitchMounted()
        {
            using (new StubEnvironment())
            {
                // In this layout a database is addressed by host, storage group and database name,
                // for example MYHOST\First Storage Group\Mailbox Database.
                string identity = host + @"\First Storage Group\Mailbox Database";

                // The database starts out mounted, as the first test shows. Dismounting and then
                // mounting, with the XML read after each call, shows that both calls change the
                // state that GetServerDetailData reads back.
                Assert.True(backup.DisMountDatabase(identity));
                Assert.Equal("False", (string)Database("Mailbox Database").Attribute("Mounted"));
                Assert.True(backup.MountDatabase(identity));
                Assert.Equal("True", (string)Database("Mailbox Database").Attribute("Mounted"));
            }
        }

        [Fact]
        public void GetUserAccountInformationWritesEveryUser()
        {
            using (StubEnvironment stub = new StubEnvironment())
            {
                // The output file goes into this test's temporary folder, which Dispose deletes
                // with everything in it.
                string path = stub.PathOf("users.xml");
                // The escaped JSON gives a name with embedded double quotes and a title with a
                // section sign, so both must survive XML escaping in the output.
                stub.Add("Users", "{\"Name\":\"Ann \\\"Al\\\" Lee\",\"OrganizationalUnit\":\"contoso.com/Users\",\"Title\":\"Lead § 1\"}");
                // Two users named alike: the query by name finds neither, and each is written empty.
                stub.Add("Users", "{\"Name\":\"John Smith\",\"OrganizationalUnit\":\"contoso.com/Sales\"}");

                backup.GetUserAccountInformation(path);

                XElement server = XElement.Parse(File.ReadAllText(path));
                // The seeded users come first in seed order: Administrator, Jane Doe and John
                // Smith. The added ones follow in the order they were added.
                Assert.Equal(new[] { "Administrator", "Jane Doe", "John Smith", "Ann \"Al\" Lee", "John Smith" }, server.Elements("User").Select(u => (string)u.Attribute("Name")));
                // Index 3 is the added Ann "Al" Lee, and her title is expected unchanged,
                // including the non-ASCII character.
                Assert.Equal("Lead § 1", (string)server.Elements("User").ElementAt(3).Element("UserInformation").Attribute("Title"));
                // A path under a folder that does not exist makes the write throw
                // DirectoryNotFoundException; the folder is not created.
                Assert.Throws<DirectoryNotFoundException>(() => backup.GetUserAccountInformation(stub.PathOf("missing/users.xml")));
                XElement jane = server.Elements("User").Single(u => (string)u.Attribute("Name") == "Jane Doe").Element("UserInformation");
                Assert.Equal("Sales & Marketing", (string)jane.Attribute("Department"));
                // Identity is expected as the organisational unit path followed by a slash and the
                // user name.
                Assert.Equal("contoso.com/Users/Jane Doe", (string)jane.Attribute("Identity"));
                // Name is on the User element only, and null properties are left out.
                Assert.Null(jane.Attribute("Name"));
                Assert.Null(jane.Attribute("Fax"));
            }
        }

        [Fact]
        public void GetMailboxInformationWritesOnlyMailboxesWithJoinedAddresses()
        {
            using (StubEnvironment stub = new StubEnvironment())
            {
                string path = stub.PathOf("mailboxes.xml");
                // A second Administrator in another unit makes the name ambiguous. The
                // expectations below require it to be listed, but without a UserInformation
                // element.
                stub.Add("Users", "{\"Name\":\"Administrator\",\"OrganizationalUnit\":\"contoso.com/Sales\",\"Alias\":\"admin2\"}");
                // The title holds escaped double quotes and a section sign, and it is read back
                // from the output below.
                stub.Add("Users", "{\"Name\":\"Ann Lee\",\"OrganizationalUnit\":\"contoso.com/Users\",\"Alias\":\"alee\",\"Title\":\"\\\"Acting\\\" § 2\"}");

                backup.GetMailboxInformation(path);

                XElement server = XElement.Parse(File.ReadAllText(path));
                // The seeded John Smith is absent because only users with mailboxes are written;
                // seed order comes first, then the added records.
                Assert.Equal(new[] { "Administrator", "Jane Doe", "Administrator", "Ann Lee" }, server.Elements("User").Select(u => (string)u.Attribute("Name")));
                // Index 2 is the added Administrator, whose details are expected to be missing.
                Assert.Null(server.Elements("User").ElementAt(2).Element("UserInformation"));
                Assert.Equal("\"Acting\" § 2", (string)server.Elements("User").Last().Element("UserInformation").Attribute("Title"));
                XElement jane = server.Elements("User").ElementAt(1).Element("UserInformation");
                // A user's addresses are joined with commas into one attribute, in stored order
                // and with their prefixes kept.
                Assert.Equal("SMTP:jdoe@contoso.com,smtp:jane.doe@contoso.com", (string)jane.Attribute("EmailAddresses"));
                Assert.Equal("Mailbox Database", (string)jane.Attribute("Database"));
            }
        }

        [Fact]
        public void CreateMailboxCreatesTheUserAndMailbox()
        {
            using (StubEnvironment stub = new StubEnvironment())
            {
                // The attributes are spread over two elements, User and Store. Unknown is not a
                // mailbox setting and Title is empty, yet creation is still expected to succeed.
                string xml = stub.WriteFile("mailbox.xml",
                    "<Mailbox><User Name=\"Ann Lee\" Alias=\"alee\" FirstName=\"Ann\" LastName=\"Lee\" Unknown=\"x\" Title=\"\" />" +
                    "<Store Database=\"Mailbox Database\" UserPrincipalName=\"alee@contoso.com\" ResetPasswordOnNextLogon=\"True\" /></Mailbox>");

                // An empty string means success; on failure the class returns the error text, as
                // the duplicate-name test below shows.
                Assert.Equal("", backup.CreateMailbox(xml, "P@ssw0rd"));

                Assert.True(backup.IsMailboxExist("Ann Lee"));
                // UserPrincipalName comes from the Store element and LastName from the User
                // element, so the class must read both elements.
                Assert.Equal("alee@contoso.com", (string)stub.User("Ann Lee")["UserPrincipalName"]);
                Assert.Equal("Lee", (string)stub.User("Ann Lee")["LastName"]);
                // The text True from the XML is expected to be saved as a JSON boolean.
                Assert.True((bool)stub.User("Ann Lee")["ResetPasswordOnNextLogon"]);
            }
        }

        [Fact]
        public void CreateMailboxReturnsTheMessageForADuplicateName()
        {
            using (StubEnvironment stub = new StubEnvironment())
            {
                // Here the attributes sit on the root Mailbox element, unlike the two-element form
                // above, and the name repeats the seeded Jane Doe.
                string xml = stub.WriteFile("mailbox.xml", "<Mailbox Name=\"Jane Doe\" Alias=\"jane2\" />");

                // The duplicate-name error comes back as the method's string result; it is not
                // thrown.
                Assert.Contains("'Jane Doe' is already in use", backup.CreateMailbox(xml, "P@ssw0rd"));
            }
        }

        [Fact]
        public void IsMailboxExistIsTrueOnlyForMailboxes()
        {
            using (new StubEnvironment())
            {
                // The lower-case jane doe still matches, so the lookup ignores case. John Smith is
                // a user without a mailbox, and Nobody does not exist.
                Assert.True(backup.IsMailboxExist("jane doe"));
                Assert.False(backup.IsMailboxExist("John Smith"));
                Assert.False(backup.IsMailboxExist("Nobody"));
            }
        }

        [Fact]
        public void SetUserInformationAppliesTheListedAttributes()
        {
            using (StubEnvironment stub = new StubEnvironment())
            {
                // Shoe is not a user attribute and Fax is empty; the call is expected to succeed
                // despite both.
                string xml = stub.WriteFile("user.xml", "<User Identity=\"John Smith\" City=\"Paris\" Title=\"Director\" Shoe=\"42\" Fax=\"\" />");

                backup.SetUserInformation(xml);

                Assert.Equal("Paris", (string)stub.User("John Smith")["City"]);
                Assert.Equal("Director", (string)stub.User("John Smith")["Title"]);
                // An unknown Identity is expected to throw, with the cmdlet's not-found text in
                // the exception message.
                Assert.Contains("'Nobody' was not found",
                    Assert.ThrowsAny<System.Exception>(() => backup.SetUserInformation(stub.WriteFile("nobody.xml", "<User Identity=\"Nobody\" City=\"Rome\" />"))).Message);
            }
        }

        [Fact]
        public void SetAdminRightsReplacesTheDenyWithFullAccess()
        {
            using (StubEnvironment stub = new StubEnvironment())
            {
                backup.SetAdminRights("Jane Doe");

                // After the call, the user is expected to have exactly two permission entries, for
                // Domain Admins and Administrator, and neither of them denies.
                Assert.Equal(new[] { "Domain Admins|False", "Administrator|False" },
                    stub.User("Jane Doe")["Permissions"].AsArray().Select(p => (string)p["User"] + "|" + (bool)p["Deny"]));
            }
        }

        [Fact]
        public void SetRestoreOverwrittenFlagSetsPrivateAndPublicDatabases()
        {
            using (StubEnvironment stub = new StubEnvironment())
            {
                // The second argument picks the kind of database. True looks among mailbox
                // databases and false among public folder databases, which is why the third call
                // finds nothing.
                Assert.True(backup.SetRestoreOverwrittenFlag("Mailbox Database", true, true));
                Assert.True(backup.SetRestoreOverwrittenFlag("Public Folder Database", false, true));
                // The wrong kind of database is not found.
                Assert.False(backup.SetRestoreOverwrittenFlag("Public Folder Database", true, false));

                // Both flags are expected set after the first two calls, whose last argument is
                // true.
                Assert.True((bool)stub.State()["MailboxDatabases"][0]["AllowFileRestore"]);
                Assert.True((bool)stub.State()["PublicFolderDatabases"][0]["AllowFileRestore"]);
            }
        }

        [Fact]
        public void CreateStorageGroupThenCreateMailboxDatabase2007()
        {
            using (new StubEnvironment())
            {
                // The storage group must exist before a database can be created in it, so these
                // two calls have to run in this order.
                backup.CreateStorageGroup("Second Storage Group", @"D:\Logs\SG2");
                backup.CreateMailboxDatabase2007("Sales", "Second Storage Group");

                // Last picks the new group, which is expected to follow the seeded First Storage
                // Group.
                XElement group = XElement.Parse(backup.GetServerDetailData()).Elements("StorageGroup").Last();
                Assert.Equal("Second Storage Group", (string)group.Attribute("Name"));
                Assert.Equal(@"D:\Logs\SG2", (string)group.Attribute("LogFolderPath"));
                Assert.Equal("Sales", (string)group.Element("Database").Attribute("Name"));
                // A newly created database is expected unmounted, unlike the seeded ones.
                Assert.Equal("False", (string)group.Element("Database").Attribute("Mounted"));
                // Creating either object again under the same name is expected to throw with the
                // cmdlet's already-in-use message.
                Assert.Contains("already in use", Assert.ThrowsAny<System.Exception>(() => backup.CreateStorageGroup("Second Storage Group", @"D:\Logs")).Message);
                Assert.Contains("already in use", Assert.ThrowsAny<System.Exception>(() => backup.CreateMailboxDatabase2007("Sales", "Second Storage Group")).Message);
            }
        }

        [Fact]
        public void CreateMailboxDatabase2010CreatesADatabaseOnThisServer()
        {
            using (StubEnvironment stub = new StubEnvironment())
            {
                // The 2010 form takes a database name, an .edb path and a log folder path, and no
                // storage group.
                backup.CreateMailboxDatabase2010("Archive", @"D:\Exchange DB\archive.edb", @"D:\Exchange Logs");

                // Mounting by the bare name succeeds, so a database created this way is addressed
                // without host or group.
                Assert.True(backup.MountDatabase("Archive"));
                // Index 1 because the new database is appended after the seeded mailbox database
                // in the state list.
                Assert.Equal(@"D:\Exchange DB\archive.edb", (string)stub.State()["MailboxDatabases"][1]["EdbFilePath"]);
                Assert.Contains("already in use", Assert.ThrowsAny<System.Exception>(() => backup.CreateMailboxDatabase2010("Archive", @"D:\a.edb", @"D:\Logs")).Message);
            }
        }

        [Fact]
        public void MountDatabaseIsFalseForAnUnknownDatabase()
        {
            using (new StubEnvironment())
            {
                // A well-formed identity that names no database is expected to give false, not an
                // exception.
                Assert.False(backup.MountDatabase(host + @"\First Storage Group\Nothing"));
            }
        }

        [Fact]
        public void NamesWithApostrophesReachTheCmdletIntact()
        {
            using (StubEnvironment stub = new StubEnvironment())
            {
                // Straight and typographic apostrophes appear in both names and the log path, so
                // the class must hand them to the cmdlet without breaking its quoting.
                backup.CreateStorageGroup("O'Brien’s Group", @"D:\Logs\O'Brien");
                backup.CreateMailboxDatabase2007("Sean's", "O'Brien’s Group");

                // Index 1 follows the seeded group, and the stored name must equal the input
                // character for character.
                Assert.Equal("O'Brien’s Group", (string)stub.State()["StorageGroups"][1]["Name"]);
                // Mounting through the identity built from both apostrophe names confirms that the
                // names work in later calls too.
                Assert.True(backup.MountDatabase(host + @"\O'Brien’s Group\Sean's"));
            }
        }
    }
}
