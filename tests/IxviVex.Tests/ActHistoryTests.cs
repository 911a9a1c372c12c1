using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Act.Framework.Activities;
using Act.Framework.CustomEntities;
using Act.Framework.Histories;
using Xunit;
using static IxviVex.Tests.ActTestDatabase;

namespace IxviVex.Tests
{
    /// <summary>Histories, activities, custom tables and text merge of the Act! helper library, on a stand-in database.</summary>
    [Collection("Act")]
    public class ActHistoryTests
    {
        [Fact]
        public void CreatesALibraryDocumentWithItsFileAttached()
        {
            string path = Create(), file = Path.Combine(TestFiles.NewFolder(), "plan.docx");
            File.WriteAllText(file, "the plan");
            var al = LogOn(path);

            al.Histories.NewLibraryDocument(al.Contacts.GetContactBy_Id(AnnLee), null, null, null, file, false, true, "Plan");

            al = LogOn(path);
            History doc = al.Histories.GetLibraryDocument(al.Contacts.GetContactBy_Id(AnnLee), "plan.docx");
            Assert.Equal("Plan", doc.Regarding);
            Assert.Equal("the plan", File.ReadAllText(doc.AttachmentFileName));
            Assert.StartsWith(Path.GetDirectoryName(path), doc.AttachmentFileName);
            Assert.False(File.Exists(file));
            Assert.Throws<FileNotFoundException>(() => al.Histories.NewLibraryDocument(al.Contacts.GetContactBy_Id(AnnLee), null, null, null, file, false));
        }

        [Fact]
        public void FindsAContactsHistoriesByTypeRegardingAndDate()
        {
            var al = LogOn(Create());
            var ann = al.Contacts.GetContactBy_Id(AnnLee);
            var calls = new List<HistoryType> { al.Histories.GetCompletedHistoryType(al.Activities.GetActivityType("Call")) };

            Assert.Equal(new[] { "Follow-up", "Quote" }, al.Histories.GetContactHistories(ann).Select(h => h.Regarding));
            Assert.Equal(new[] { "Follow-up" }, al.Histories.GetContactHistories(ann, calls).Select(h => h.Regarding));
            Assert.Equal("Quote", al.Histories.GetCompanyHistories(al.Companies.getCompany("Acme"), Act.Framework.ComponentModel.AggregationType.PrimaryAndSecondary, null, "Quote").Single().Regarding);
            Assert.Empty(al.Histories.GetContactHistories(ann, null, "Quote", new DateTime(2024, 3, 1), new DateTime(2024, 4, 1)));
            Assert.Equal("Call Attempted", al.Histories.GetNotCompletedHistoryType(al.Activities.GetActivityType("Call")).Name);
            Assert.Equal("Quote", al.Histories.GetLibraryDocuments(al.Companies.getCompany("Acme")).Single().Regarding);
        }

        [Fact]
        public void SchedulesAnActivityAndFindsItOnTheCalendar()
        {
            string path = Create();
            var al = LogOn(path);
            var call = al.Activities.GetActivityType("Call");
            var start = new DateTime(2030, 5, 6, 10, 0, 0);

            al.Activities.schedule_Activity(al.actfwk.Contacts.GetContactAsContactList(al.Contacts.GetContactBy_Id(AnnLee)), null, call, start, 30, "Demo", "Show the <b>site</b>", al.actfwk.CurrentUser);

            al = LogOn(path);
            ActivityList found = al.Activities.GetActivities(start.Date, start.Date.AddDays(1), new List<ActivityType> { call });
            Assert.Equal("Demo", al.Activities.GetField_String(found.Single(), "WHAT"));
            Assert.Equal("Chris Huffman", al.Activities.GetField_String(found[0], "SCHEDULED_TO"));
            Assert.Equal("Ann Lee", al.Activities.GetContactNames(found[0]));
            Assert.Empty(al.Activities.GetActivities(start.Date, start.Date.AddDays(1), new List<ActivityType> { al.Activities.GetActivityType("Meeting") }));

            al.Activities.delete_Activity(found[0]);
            Assert.Empty(LogOn(path).Activities.GetActivities(start.Date, start.Date.AddDays(1), null));

            al.Activities.schedule_Activity(al.Contacts.GetContactBy_Id(AnnLee), call, start.AddDays(1), 30, "Visit", "", al.actfwk.CurrentUser, false, false, 0, "Office");
            Assert.False(LogOn(path).Activities.GetActivitiesEnding(start.Date, start.Date.AddDays(3), null, null).Single().IsTimeless);
        }

        [Fact]
        public void CreatesACustomTableAndKeepsItsRows()
        {
            string path = Create();
            var al = LogOn(path);
            var create = new CreateCustomTables(al);
            var visits = create.createCustomEntity("Visits");
            Assert.True(create.addFieldToCustomEntity_Character(visits, "Purpose"));
            Assert.False(create.addFieldToCustomEntity_Character(visits, "Purpose"));

            var table = new CustomTables<CustomSubEntity>(al);
            table.InitialiseEntity("Visits");
            var ann = al.Contacts.GetContactBy_Id(AnnLee);
            var row = table.NewSubEntity(contact: ann);
            table.setField(row, "Purpose", "Demo");
            row.Update();

            table = new CustomTables<CustomSubEntity>(LogOn(path));
            table.InitialiseEntity("visits");
            Assert.Equal(1, table.GetRecordCount());
            Assert.Equal("Demo", table.getField_String(table.GetSubEntities(ann)[0], "Purpose"));
        }

        [Fact]
        public void MergesRecordFieldsIntoATemplate()
        {
            var al = LogOn(Create());
            var ann = al.Contacts.GetContactBy_Id(AnnLee);

            string text = new TextMerge(al).MergeText("Dear «Contact|First Name» of «Company|Company» in «Group|Group Name», from «My|Contact»", ann, al.Companies.getCompany("Acme"), al.Groups.getGroup("Customers"));

            Assert.Equal("Dear Ann of Acme in Customers, from Chris Huffman", text);
        }
    }
}
