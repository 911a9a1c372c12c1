using System;
using System.Linq;
using Act.Framework.Contacts;
using Xunit;
using static IxviVex.Tests.ActTestDatabase;

namespace IxviVex.Tests
{
    /// <summary>The Act! helper library on a stand-in database: one test per job, then the rules they rest on.</summary>
    [Collection("Act")]
    public class ActLibraryTests
    {
        [Fact]
        public void LogsOnAndReadsTheDatabasesUsersTeamsAndSessions()
        {
            string path = Create();
            var al = LogOn(path);

            Assert.True(al.isLoggedIn());
            Assert.Equal("Chris Huffman", al.Users.GetMyRecord().FullName);
            Assert.Equal("Allison Mikola", al.Users.getUser("allison").DisplayName);
            Assert.True(al.Users.isAdimistrator());
            Assert.False(al.Users.isAdimistratorOrManager(al.Users.getUser(Allison)));
            Assert.True(al.Teams.isUserInTeam(al.actfwk.CurrentUser, "Sales"));
            Assert.Equal(new[] { "Sales" }, al.Teams.GetMyTeams(al.Users.getUser(Chris)).Select(t => t.Name));
            Assert.Equal(1, al.actDB.NumberOfLoggedInUsers);
            Assert.Equal("Chris", al.actDB.LoggedInUserNames.Trim());
            Assert.True(al.actDB.isDBUnlocked);

            var allison = new ActLibrary(path, null, "Allison", null, true);
            Assert.Equal("Allison Mikola", allison.actfwk.CurrentUser.DisplayName);
            Assert.Equal("Chris", allison.actDB.OtherLoggedInUserNames.Trim());
        }

        [Fact]
        public void LogOnIsRefusedForAWrongPasswordOrAMissingDatabase()
        {
            string path = Create();
            Assert.Throws<UnauthorizedAccessException>(() => new ActLibrary(path, null, "Chris", "wrong"));
            Assert.Throws<System.IO.FileNotFoundException>(() => new ActLibrary(path + ".missing", null, "Chris", "secret"));
            Assert.Throws<Act.Framework.NotLoggedOnException>(() => new ActLibrary(new Act.Framework.ActFramework()).isLoggedIn());
        }

        [Fact]
        public void FindsContactsByAFieldValue()
        {
            var al = LogOn(Create());

            Assert.Equal("Ann Lee", al.Contacts.GetContact(al.Contacts.fdEmail, "ANN@acme.example").FullName);
            var byCompany = al.Contacts.lookupContacts("E-mail", "@acme.example", Act.Framework.Lookups.OperatorEnum.Contains);
            Assert.Equal(new[] { "Ann Lee", "Bob Stone" }, byCompany.Select(c => c.FullName));
            Assert.Equal(new[] { "Bob Stone", "Chris Huffman" }, al.Contacts.GetContacts(al.Contacts.fdEmail, new object[] { "chris@ch.example", "bob@acme.example" }, sortCriterias: al.Contacts.SortBy_ContactName).Select(c => c.FullName));
            Assert.DoesNotContain("Chris Huffman", al.Contacts.GetContacts(al.Contacts.fdContactName, "Chris Huffman", includeUsers: false).Select(c => c.FullName));
        }

        [Fact]
        public void FindsContactsByDateRange()
        {
            var al = LogOn(Create());

            Assert.Equal(new[] { "Bob Stone" }, al.Contacts.lookupContacts_CreatedAfter(new DateTime(2024, 2, 1)).Select(c => c.FullName));
            var january = al.Contacts.lookupContacts_DateRange("Create Date", new DateTime(2023, 12, 1), new DateTime(2024, 1, 31));
            Assert.Equal(new[] { "Ann Lee" }, january.Select(c => c.FullName));
        }

        [Fact]
        public void WritesTypedFieldValuesThatAnotherLogOnReadsBack()
        {
            string path = Create();
            var al = LogOn(path);
            Contact ann = al.Contacts.GetContactBy_Id(AnnLee);

            al.Contacts.setField(ann, "Customer Number", 42, null);
            al.Contacts.setField(ann, "Last Visit", "30/06/2024", "dd/MM/yyyy");
            ann.Update();

            var again = LogOn(path).Contacts;
            ann = again.GetContactBy_Id(AnnLee);
            Assert.Equal("42", again.getField_String(ann, "Customer Number"));
            Assert.Equal(new DateTime(2024, 6, 30), again.getField_DateTime(ann, "Last Visit"));
            Assert.Equal("2024-06-30", again.getField_String(ann, "Last Visit", "yyyy-MM-dd"));
            Assert.Equal("Acme", again.GetLinkedCompany(ann).Name);
            Assert.Throws<Exception>(() => again.getFieldDescriptor("No Such Field"));
        }

        [Fact]
        public void FindsACompanyAndItsContactsAndAddsOne()
        {
            string path = Create();
            var al = LogOn(path);

            var acme = al.Companies.getCompany("Acme");
            var contacts = al.Companies.getLinkedContacts(al.actfwk.Companies.GetCompanyAsCompanyList(acme));
            Assert.Equal(new[] { AnnLee, BobStone }, contacts.Select(c => c.ID).OrderBy(g => g));
            al.Companies.new_Company("Globex");

            Assert.NotNull(LogOn(path).Companies.getCompany("Globex"));
        }

        [Fact]
        public void CreatesASubGroupAndFindsAContactsGroups()
        {
            var al = LogOn(Create());
            var customers = al.Groups.getGroupBy_Id(Customers);

            var partners = al.Groups.getGroup("Partners", true, customers);

            Assert.Equal(new[] { "Customers", "Partners" }, al.Groups.GetAllSubGroups(customers).Select(g => g.Name));
            Assert.Equal(partners.ID, al.Groups.getGroup("Partners").ID);
            Assert.Equal(new[] { "Customers" }, al.Groups.getContactsGroups(al.Contacts.GetContactBy_Id(AnnLee)).Select(g => g.Name));
        }

        [Fact]
        public void TotalsAnOpportunitysDiscountAndKeepsItsNotes()
        {
            string path = Create();
            var al = LogOn(path);
            var website = al.Opportunities.getOppportunity(Website);

            Assert.Equal(20m, al.Opportunities.TotalDiscount(website));
            al.Opportunities.AddDetailsNote(website, "Kick-off on Monday");

            Assert.Equal("Kick-off on Monday", LogOn(path).Opportunities.GetDetailsText(website));
        }

        [Fact]
        public void ReadsAndFillsAPickList()
        {
            string path = Create();
            var al = LogOn(path);
            var status = al.PickLists.getPickList("ID/Status", false);

            Assert.Equal("Buys from us", al.PickLists.findDescription(status, "customer"));
            Assert.Equal("Customer", al.PickLists.findValue(status, "Buys from us"));
            al.PickLists.addItem("ID/Status", "Vendor", "Sells to us");
            al.PickLists.getPickList("Region", true);

            var again = LogOn(path).PickLists;
            Assert.Equal(new[] { "", "Customer", "Prospect", "Vendor" }, again.getPickListValues("ID/Status", true));
            Assert.NotNull(again.getPickList("Region", false));
            Assert.Null(again.getPickList("Nowhere", false));
        }

        [Fact]
        public void FindsRelatedContactsByRole()
        {
            var al = LogOn(Create());
            Contact ann = al.Contacts.GetContactBy_Id(AnnLee);

            Assert.True(al.Relationships.relationshipExists(ann, "Colleague"));
            Assert.Equal("Bob Stone", al.Relationships.getRelatedContact(ann, "Colleague").FullName);
            Assert.Empty(al.Relationships.getRelatedContacts(ann, "Partner"));
        }

        [Fact]
        public void DetailsLoseTheirRtfOrHtmlMarkup()
        {
            Assert.Equal(new[] { "Hello", "World" }, ActLibrary.clean_Details(@"{\rtf1\ansi{\fonttbl{\f0 Arial;}}\f0 Hello\par World}").Split('\r', '\n').Where(l => l != ""));
            Assert.Equal("Tom & Jerry\nsecond", ActLibrary.clean_Details("<html><body><p>Tom &amp; Jerry</p><p>second</p></body></html>"));
            Assert.Equal("plain <b", ActLibrary.clean_Details("plain <b"));
        }

        [Fact]
        public void EmailAddressTakesLettersAndDigitsBeforeTheAt()
        {
            Assert.True(ActLibrary.validate_EmailAddress("ann.lee2@acme.com"));
            Assert.True(ActLibrary.validate_EmailAddress("ann@mail.acme.co.uk"));
            Assert.False(ActLibrary.validate_EmailAddress("ann lee@acme.com"));
        }
    }
}
