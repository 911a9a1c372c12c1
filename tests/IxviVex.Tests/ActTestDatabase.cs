using System;
using System.IO;
using Newtonsoft.Json;

namespace IxviVex.Tests
{
    /// <summary>
    /// A small Act! database for the SDK stand-in (one JSON file, README "Stand-ins"): two users, three contacts,
    /// a company, a group, an opportunity with a product, history/activity types, a pick list, a relationship and
    /// a history whose attachment is a real file.
    /// </summary>
    internal static class ActTestDatabase
    {
        public static readonly Guid Chris = G(1), Allison = G(2), ChrisContact = G(11), AnnLee = G(12), BobStone = G(13), Acme = G(21), Customers = G(31), Website = G(41);

        static Guid G(int n) => new Guid(n.ToString("D32"));

        static object F(string table, string name, string display, string type = "Character", bool readOnly = false, string pickList = null)
            => new { RecordType = table, Name = name, DisplayName = display, Type = type, ReadOnly = readOnly, PickList = pickList };

        static object Contact(Guid id, string first, string last, string email, string created, params Guid[] companies) => new
        {
            ID = id, Links = new { Company = companies },
            Fields = new { CONTACT = first + " " + last, FIRSTNAME = first, LASTNAME = last, EMAILADDRESS = email, CREATEDATE = created, COUNTRY = "Australia" },
        };

        /// <summary>Writes the database into a new folder (with Attachments/quote.pdf) and returns the file's path.</summary>
        public static string Create()
        {
            string folder = TestFiles.NewFolder(), path = Path.Combine(folder, "Demo.json");
            Directory.CreateDirectory(Path.Combine(folder, "Attachments"));
            File.WriteAllText(Path.Combine(folder, "Attachments", "quote.pdf"), "%PDF quote");
            var db = new
            {
                Users = new[]
                {
                    new { ID = Chris, LoginName = "Chris", Password = "secret", DisplayName = "Chris Huffman", Role = "Administrator", ContactID = ChrisContact },
                    new { ID = Allison, LoginName = "Allison", Password = "", DisplayName = "Allison Mikola", Role = "Standard", ContactID = Guid.Empty },
                },
                Teams = new[] { new { Name = "Sales", UserIDs = new[] { Chris } } },
                Fields = new[]
                {
                    F("Contact", "CONTACT", "Contact"), F("Contact", "FIRSTNAME", "First Name"), F("Contact", "LASTNAME", "Last Name"),
                    F("Contact", "EMAILADDRESS", "E-mail", "Email"), F("Contact", "PHONE", "Phone", "Phone"), F("Contact", "CREATEDATE", "Create Date", "DateTime", true),
                    F("Contact", "ID_STATUS", "ID/Status", pickList: "ID/Status"), F("Contact", "CUST_NUMBER", "Customer Number"), F("Contact", "LAST_VISIT", "Last Visit", "Date"),
                    F("Company", "NAME", "Company"), F("Group", "GROUPNAME", "Group Name"), F("Opportunity", "NAME", "Opportunity Name"),
                    F("OpportunityProduct", "NAME", "Name"), F("OpportunityProduct", "PRICE", "Price", "Currency"),
                },
                Contacts = new[]
                {
                    Contact(ChrisContact, "Chris", "Huffman", "chris@ch.example", "2023-05-01"),
                    Contact(AnnLee, "Ann", "Lee", "ann@acme.example", "2024-01-10", Acme),
                    Contact(BobStone, "Bob", "Stone", "bob@acme.example", "2024-03-05", Acme),
                },
                Companies = new[] { new { ID = Acme, Fields = new { NAME = "Acme" } } },
                Groups = new[] { new { ID = Customers, Fields = new { GROUPNAME = "Customers" }, Links = new { Contact = new[] { AnnLee } } } },
                Opportunities = new[] { new { ID = Website, Fields = new { NAME = "Acme website" }, Links = new { Contact = new[] { AnnLee }, Company = new[] { Acme } } } },
                OpportunityProducts = new[] { new { Fields = new { NAME = "Design", PRICE = 100m, QUANTITY = 2m, DISCOUNT = 10m }, Links = new { Opportunity = new[] { Website } } } },
                HistoryTypes = new[]
                {
                    new { ID = 1, Name = "Library Document", ActivityType = (string)null, ClearType = 0 },
                    new { ID = 2, Name = "Call Completed", ActivityType = "Call", ClearType = 3 },
                    new { ID = 3, Name = "Call Attempted", ActivityType = "Call", ClearType = 4 },
                },
                ActivityTypes = new[] { new { ID = 1, Name = "Call" }, new { ID = 2, Name = "Meeting" }, new { ID = 3, Name = "To-do" } },
                PickLists = new[] { new { Name = "ID/Status", Items = new[] { new { Value = "Customer", Description = "Buys from us" }, new { Value = "Prospect", Description = "" } } } },
                Associations = new[] { new { ContactOne = AnnLee, ContactTwo = BobStone, Role = "Colleague" } },
                Histories = new[]
                {
                    new { HistoryTypeID = 1, StartTime = new DateTime(2024, 2, 1, 10, 0, 0), Regarding = "Quote", Details = "<p>Sent</p>",
                          Attachment = (object)new { FileName = "Attachments/quote.pdf", DisplayName = "quote.pdf" }, Links = new { Contact = new[] { AnnLee } } },
                    new { HistoryTypeID = 2, StartTime = new DateTime(2024, 2, 3, 9, 0, 0), Regarding = "Follow-up", Details = "Called",
                          Attachment = (object)null, Links = new { Contact = new[] { AnnLee } } },
                },
            };
            File.WriteAllText(path, JsonConvert.SerializeObject(db, Formatting.Indented));
            return path;
        }

        /// <summary>Logs on to the database as Chris, through the project's ActLibrary.</summary>
        public static ActLibrary LogOn(string path) => new ActLibrary(path, null, "Chris", "secret");
    }
}
