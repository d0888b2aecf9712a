/*
 * Tests the classes that store records as JSON text in lookup table rows: badges, card swipe
 * profiles, kiosk profiles, monitor ads and ad sets, restricted-access people, routing rules and
 * report tasks, plus the daily report query over service requests. Most follow one pattern: a
 * write with no ID, or an ID of 0, adds a row and returns its new ID, while a write with the ID
 * rewrites that row. Reads, lists and deletes then show the change. Names, tokens, days and
 * location IDs are made unique or random so rows from other runs don't interfere.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using Xunit;

namespace LobbyCentral.Tests
{
    /// <summary>The objects that keep their records as JSON in tblLUT.</summary>
    public class LookupItemTests : DbTest
    {
        [Fact]
        public void BadgeWriteReadListDelete()
        {
            FSBadge fs = new FSBadge();
            string number = Unique("B");
            // The "b" badge is written first, so the list check below can show that order comes
            // from the number and not from insertion.
            int second = fs.WriteBadge(new GuestBadge { Number = number + "b" });
            int id = fs.WriteBadge(new GuestBadge { Number = number + "a", AccessArea = "Lobby", Status = BadgeStatus.Issued });
            GuestBadge read = fs.GetBadge(id);
            Assert.Equal(id, read.BadgeID);
            Assert.Equal("Lobby", read.AccessArea);
            Assert.Equal(BadgeStatus.Issued, read.Status);

            read.Status = BadgeStatus.Revoked;
            // Writing a badge that already carries an ID updates it and returns the same ID.
            Assert.Equal(id, fs.WriteBadge(read));
            List<GuestBadge> mine = fs.GetBadges().Where(b => b.Number.StartsWith(number)).ToList();
            Assert.Equal(new[] { id, second }, mine.Select(b => b.BadgeID));   // sorted by number
            Assert.Equal(BadgeStatus.Revoked, mine[0].Status);

            Assert.True(fs.DeleteBadge(id));
            Assert.True(fs.DeleteBadge(second));
            Assert.Null(fs.GetBadge(id));
            Assert.False(fs.DeleteBadge(id));
            Assert.Equal(0, fs.WriteBadge(read));   // an update of a deleted badge writes nothing
        }

        [Fact]
        public void SwipeSplitsIntoFieldsOnDelimitersJoinsAndLines()
        {
            // Both characters of Delimiter split fields, as does "/" from FieldJoins.
            FSCardCapture fs = new FSCardCapture { Profile = new CardProfile { Delimiter = "^=", FieldJoins = new List<string> { "/", "" } } };
            // Tracing the swipe: the first track splits on ^ and / into %B4111, DOE, JOHN and
            // 2512?. The empty line between tracks adds no field. The second track splits on =
            // into ;4111 and 2512?. The six fields are indexed 0 to 5 and all start as Ignore.
            Assert.True(fs.InitProfile("%B4111^DOE/JOHN^2512?\r\n\r\n;4111=2512?"));
            Assert.Equal(new[] { "%B4111", "DOE", "JOHN", "2512?", ";4111", "2512?" }, fs.Profile.CardFields.Select(f => f.Data));
            Assert.Equal(Enumerable.Range(0, 6), fs.Profile.CardFields.Select(f => f.Index));
            Assert.All(fs.Profile.CardFields, f => Assert.Equal(FieldType.Ignore, f.Type));

            // An empty swipe returns false and leaves the profile with no fields.
            Assert.False(fs.InitProfile(""));
            Assert.Empty(fs.Profile.CardFields);
            Assert.ThrowsAny<Exception>(() => new FSCardCapture().InitProfile("x"));   // no profile set
        }

        [Fact]
        public void CardProfileWriteReadListDelete()
        {
            string name = Unique("Card");
            FSCardCapture fs = new FSCardCapture { Profile = new CardProfile { Name = name, Delimiter = "^" } };
            // The swipe splits on ^ into three fields, so index 1 holds DOE, which is marked next
            // as the last name to match on.
            fs.InitProfile("%B4111^DOE^2512?");
            fs.Profile.CardFields[1].Type = FieldType.LastName;
            fs.Profile.CardFields[1].MatchOn = true;
            int id = fs.WriteProfile(fs.Profile);

            CardProfile read = fs.GetProfile(id);
            Assert.Equal(id, read.ID);
            Assert.Equal("^", read.Delimiter);
            Assert.Equal(3, read.CardFields.Count);
            Assert.Equal(FieldType.LastName, read.CardFields[1].Type);
            Assert.True(read.CardFields[1].MatchOn);

            read.Delimiter = "|";
            Assert.Equal(id, fs.WriteProfile(read));
            Assert.Equal("|", fs.GetProfiles().Single(p => p.Name == name && p.ID == id).Delimiter);
            Assert.True(fs.DeleteProfile(id));
            Assert.DoesNotContain(fs.GetProfiles(), p => p.ID == id);
            // Unlike a badge, reading a deleted card profile throws instead of returning null.
            Assert.ThrowsAny<Exception>(() => fs.GetProfile(id));
        }

        [Fact]
        public void KioskProfileWriteReadListDelete()
        {
            FSKioskProfile fs = new FSKioskProfile();
            string token = Unique("T");
            // The second argument is the ID to write: 0 adds a new profile, and the update below
            // passes the existing ID.
            int id = fs.WriteProfile(new KioskProfile { ProfileName = "Front", Token = token, LocationID = 3, Queues = new List<int> { 4, 5 }, CardSwipe = true }, 0);

            KioskProfile read = fs.GetProfile(id);
            Assert.Equal(token, read.Token);
            Assert.Equal(new[] { 4, 5 }, read.Queues);
            Assert.True(read.CardSwipe);
            // BackgroundOption was not set above but reads back as "1".
            Assert.Equal("1", read.BackgroundOption);

            read.ProfileName = "Front desk";
            Assert.Equal(id, fs.WriteProfile(read, id));
            KioskProfileItem item = fs.GetProfiles().Single(p => p.Token == token);
            Assert.Equal(id, item.ProfileID);
            Assert.Equal("Front desk", item.ProfileName);
            Assert.True(fs.DeleteProfile(id));
            Assert.DoesNotContain(fs.GetProfiles(), p => p.ProfileID == id);
        }

        [Fact]
        public void AdSetsAdsAndImageFiles()
        {
            FSQMonitorDSAd fs = new FSQMonitorDSAd();
            string setName = Unique("Set");
            // ID 0 creates a new ad set; the returned lutID is what the ads below point at.
            int setID = fs.WriteAdSet(0, setName);
            Assert.Contains(fs.GetAdSets().Cast<DataRowView>(), r => (int)r["lutID"] == setID && (string)r["itemName"] == setName);

            string dir = Path.Combine(Path.GetTempPath(), Unique("ads"));
            string path = Path.Combine(dir, "ad.png");
            string file = fs.UploadAdImage(new byte[] { 1, 2, 3 }, path);   // creates the folder
            // The upload returns the path the bytes were stored under, here the one asked for.
            Assert.Equal(path, file);
            string copy = fs.UploadAdImage(new byte[] { 4 }, path);        // the name is taken: a numbered one
            Assert.EndsWith("ad_1.png", copy);
            Assert.Equal(new byte[] { 1, 2, 3 }, fs.DownloadAdImage(file));
            Assert.Equal(new byte[] { 4 }, fs.DownloadAdImage(copy));
            Assert.ThrowsAny<Exception>(() => fs.UploadAdImage(null, path));

            // ID 0 adds an ad to the set. The row keeps the image path in extDesc and the text in
            // itemValue.
            int adID = fs.WriteAd(0, setID, file, "Spring");
            DataRowView ad = fs.GetAds(setID).Cast<DataRowView>().Single();
            Assert.Equal(setName, ad["adSetName"]);
            Assert.Equal("Spring", ad["itemValue"]);
            Assert.Equal(file, ad["extDesc"]);

            Assert.True(fs.DeleteAdSet(setID));   // its ads go back to "Unassigned"
            // With the set gone, the ad is found only in the unfiltered list: its itemTypeID is 0
            // and its set name shows Unassigned.
            ad = fs.GetAds().Cast<DataRowView>().Single(r => (int)r["lutID"] == adID);
            Assert.Equal("Unassigned", ad["adSetName"]);
            Assert.Equal(0, ad["itemTypeID"]);
            Assert.DoesNotContain(fs.GetAdSets().Cast<DataRowView>(), r => (int)r["lutID"] == setID);

            // Deleting the ad also removes its image file, so a later download throws. The folder
            // itself stays and is removed by hand.
            Assert.True(fs.DeleteAd(adID));
            Assert.False(File.Exists(file));
            Assert.ThrowsAny<Exception>(() => fs.DownloadAdImage(file));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void RestrictedAccessWriteReadListSearchDelete()
        {
            FSRestrictedAccess fs = new FSRestrictedAccess();
            string last = Unique("Smith");
            DateTime created = new DateTime(2024, 3, 1, 10, 0, 0);
            int uid = fs.WriteRestrictedAccess(new RestrictedAccessDS { FirstName = "John", LastName = last, DateCreated = created,
                Instructions = "Call security", ImageFilename = "john.jpg" });

            RestrictedAccessDS read = fs.GetRestrictedIndividual(uid);
            Assert.Equal(uid, read.UID);
            Assert.Equal("Call security", read.Instructions);
            Assert.Equal("john.jpg", read.ImageFilename);
            // Both sides are converted to UTC before comparing, so the check needs only the same
            // instant, not the same DateTime Kind.
            Assert.Equal(created.ToUniversalTime(), read.DateCreated.ToUniversalTime());

            read.Instructions = "Escort";
            read.ImageFilename = "";
            Assert.Equal(uid, fs.WriteRestrictedAccess(read));
            // a record whose text is not JSON is left out of the list
            int bad = new LookupTable().WriteLUTToReturnID(new LookupTableModel { LutTableID = (int)LUTTableID.RestrictedAccess, ExtDesc = "not json" });
            List<RestrictedAccessDS> list = fs.GetRestrictedList();
            Assert.DoesNotContain(list, r => r.UID == bad);
            // Names match without regard to case, so "JOHN" and the lower-cased last name still
            // find the record. The record shows the rewritten instructions and the cleared image
            // name.
            RestrictedAccessDS found = fs.SearchForName("JOHN", last.ToLower(), list).Single();
            Assert.Equal(uid, found.UID);
            Assert.Equal("Escort", found.Instructions);
            Assert.Equal("", found.ImageFilename);
            Assert.Empty(fs.SearchForName("Jane", last, list));
            // A null list gives null, not an empty result.
            Assert.Null(fs.SearchForName("John", last, null));

            Assert.True(fs.DeleteRestrictedAccessRecord(uid));
            Assert.True(fs.DeleteRestrictedAccessRecord(bad));
            Assert.DoesNotContain(fs.GetRestrictedList(), r => r.UID == uid);
        }

        [Fact]
        public void RoutingRulesWriteReadListByLocationAndActive()
        {
            FSRoutingRule fs = new FSRoutingRule();
            // A random location ID keeps this test's rules apart from rules that other runs left
            // in the table.
            int loc = Rnd.Next(100000, 999999);
            fs.WriteRule(new RuleDS { RuleName = "A-M", Qualifier = RuleType.CustomerLastName, Condition1 = "A", Condition2 = "M",
                RuleCondition = RuleCondition.BetweenCondition1and2, Action = RuleAction.RouteToUserID, RouteToID = 5, IsActive = true, LocationID = loc });
            fs.WriteRule(new RuleDS { RuleName = "off", IsActive = false, LocationID = loc });

            // The flag asks for active rules only: false lists both rules, and true lists only
            // A-M.
            Assert.Equal(2, fs.GetRules(loc, false).Count);
            RuleDS active = fs.GetRules(loc, true).Single();
            RuleDS read = fs.GetRule(active.LutItemID);
            Assert.Equal("A-M", read.RuleName);
            Assert.Equal("M", read.Condition2);
            Assert.Equal(RuleCondition.BetweenCondition1and2, read.RuleCondition);
            Assert.Equal(RuleAction.RouteToUserID, read.Action);
            Assert.Equal(5, read.RouteToID);

            read.IsActive = false;
            fs.WriteRule(read);   // rewrites the same row
            // After the rewrite, no rule at this location is active.
            Assert.Empty(fs.GetRules(loc, true));
            List<RuleDS> all = fs.GetRules(false).Where(r => r.LocationID == loc).ToList();   // location 0: every location
            Assert.Equal(2, all.Count);
            // Cleanup goes through LookupTable directly, and afterwards GetRule gives null for the
            // deleted ID.
            foreach (RuleDS r in all)
                Assert.True(new LookupTable().DeleteLUTItem(r.LutItemID));
            Assert.Null(fs.GetRule(read.LutItemID));
        }

        [Fact]
        public void ReportTaskWriteReadListDelete()
        {
            FSTask fs = new FSTask();
            TaskDS task = new TaskDS { Task = LobbyCentralTask.MonthlyReport, Email = new List<string> { "a@example.com" }, Period = 1,
                PeriodType = LobbyCentralTaskPeriod.Days, StartDate = new DateTime(2024, 1, 1), EndDate = new DateTime(2024, 12, 31),
                FailureNotification = new List<string>(), QueueID = 3, LocationID = 2, IsActive = true };
            // 0 adds a task, and passing its ID back to WriteTask rewrites the same row, as the
            // next write shows.
            int id = fs.WriteTask(task, 0);
            TaskDS read = fs.GetTask(id);
            Assert.Equal(LobbyCentralTask.MonthlyReport, read.Task);
            Assert.Equal("a@example.com", read.Email.Single());

            read.Period = 7;
            Assert.Equal(id, fs.WriteTask(read, id));
            Assert.Equal(7, fs.GetTasksForType(LobbyCentralTask.MonthlyReport).Single(t => t.LutID == id).Period);
            // GetTasksForType filters on the task type, so the monthly task is absent from the
            // daily list.
            Assert.DoesNotContain(fs.GetTasksForType(LobbyCentralTask.DailyReport), t => t.LutID == id);

            Assert.True(fs.DeleteTask(id));
            Assert.Null(fs.GetTask(id));
        }

        [Fact]
        public void DailyReportListsServedRequestsOfTheDays()
        {
            RServiceRequest rs = new RServiceRequest();
            // A random day, so this run's requests rarely share a date with requests from other
            // runs.
            DateTime day = new DateTime(2032, 1, 1).AddDays(Rnd.Next(0, 3000));
            Func<double, RequestStatusType, int> write = (hours, status) => rs.WriteRequest(new ServiceRequestDS { TimeIn = day.AddHours(hours),
                DateCreated = day, ScheduledDate = day, Status = status, Note = "" });
            // Traced against the range asked for below, the start day and the day after: the
            // 9-hour Completed and 47.9-hour Abandonded requests are listed. The 10-hour Pending
            // one is left out by its status, and the 48.1-hour one falls past the end of the
            // second day.
            int done = write(9, RequestStatusType.Completed), left = write(47.9, RequestStatusType.Abandonded);
            write(10, RequestStatusType.Pending);
            write(48.1, RequestStatusType.Completed);

            DataView rows = new FSTask().GetDailyReportData(day, day.AddDays(1));
            Assert.Equal(new[] { done, left }, rows.Cast<DataRowView>().Select(r => (int)r["requestID"]).OrderBy(i => i));
            Assert.Equal(DBNull.Value, rows[0]["locationName"]);   // no location row: the left join keeps the request
        }
    }
}
