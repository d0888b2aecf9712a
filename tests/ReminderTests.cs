/*
 * Tests RReminder writes, reads, listing by user and by day, and deletion for one random user. The
 * two reminders fall on either side of midnight, so the day filter can be checked against a
 * reminder on the next day.
 */
using System;
using System.Data;
using System.Linq;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using Xunit;

#pragma warning disable 612 // RReminder is marked obsolete
namespace LobbyCentral.Tests
{
    public class ReminderTests : DbTest
    {
        [Fact]
        public void ReminderWriteReadListAllAndOneDayDelete()
        {
            RReminder rr = new RReminder();
            int user = new Random().Next(100000, 999999);
            DateTime day = new DateTime(2030, 6, 3);
            Assert.True(rr.WriteReminder(new ReminderDS { UserID = user, CustomerID = 8, EventDateTime = day.AddDays(1).AddHours(8), ReminderMsg = "Renewal" }));
            Assert.True(rr.WriteReminder(new ReminderDS { UserID = user, CustomerID = 8, EventDateTime = day.AddHours(23.5), ReminderMsg = "Call back" }));

            DataTable all = rr.GetReminders(user);
            // The user's list is ordered by event time: 23:30 on the day comes before 08:00 on the
            // next day.
            Assert.Equal(new[] { "Call back", "Renewal" }, all.Rows.Cast<DataRow>().Select(r => (string)r["reminderMsg"]));
            int id = (int)all.Rows[0]["reminderID"];
            ReminderDS read = rr.GetReminder(id);
            Assert.Equal(8, read.CustomerID);
            Assert.Equal(day.AddHours(23.5), read.EventDateTime);

            read.Status = 1;
            Assert.True(rr.WriteReminder(read));
            DataRow onDay = rr.GetReminders(day.AddHours(17), user).Rows.Cast<DataRow>().Single();   // the time of day is dropped
            Assert.Equal(id, (int)onDay["reminderID"]);
            Assert.Equal(1, (int)onDay["status"]);
            // The day before holds neither reminder.
            Assert.Empty(rr.GetReminders(day.AddDays(-1), user).Rows);

            Assert.True(rr.DeleteReminder(id));
            // A second delete of the same id returns false.
            Assert.False(rr.DeleteReminder(id));
            Assert.Equal(0, rr.GetReminder(id).ReminderID);
            Assert.False(rr.WriteReminder(read));   // an update of a deleted reminder writes nothing
            // The next-day reminder is the only one left, and it is removed here.
            Assert.True(rr.DeleteReminder((int)rr.GetReminders(user).Rows[0]["reminderID"]));
        }
    }
}
