/*
 * Exercises RSystemTransaction's audit log against the database. Rows are written, read back,
 * updated in place, listed by user or by a date range, and deleted by a date range. Each test uses
 * a random day and user, and the second test pins down that both ends of a date range are widened
 * to whole days.
 */
using System;
using System.Data;
using System.Linq;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using Xunit;

namespace LobbyCentral.Tests
{
    public class AuditTests : DbTest
    {
        /// <summary>A day no other test writes audit rows on.</summary>
        private static DateTime Day()
        {
            // Offsets of up to 20000 days span about fifty-five years of days. The time part is
            // midnight, which the whole-day range test relies on.
            return new DateTime(2040, 1, 1).AddDays(Rnd.Next(0, 20000));
        }

        private static int[] Ids(DataView view)
        {
            // Sorting the IDs lets a test compare against an expected array without depending on
            // the order in which the view returns its rows.
            return view.Cast<DataRowView>().Select(r => (int)r["auditID"]).OrderBy(i => i).ToArray();
        }

        [Fact]
        public void AuditWriteReadListByUserAndDatesDelete()
        {
            var rt = new RSystemTransaction();
            DateTime day = Day().AddHours(9).AddMinutes(30);
            int user = Rnd.Next(1, int.MaxValue);
            int id = rt.WriteTransaction(new AuditTransactionModel { TranDateTime = day, Activity = "login", UserID = user, LogType = SystemTransactionAuditType.Security });
            Assert.True(id > 0);

            AuditTransactionModel tran = rt.GetTransaction(id);
            Assert.Equal(day, tran.TranDateTime);
            Assert.Equal("login", tran.Activity);
            Assert.Equal(user, tran.UserID);
            Assert.Equal(SystemTransactionAuditType.Security, tran.LogType);

            tran.Activity = "logout";
            tran.LogType = SystemTransactionAuditType.Error;
            // Writing a model that already carries an ID updates that row and returns the same ID
            // rather than inserting a new one.
            Assert.Equal(id, rt.WriteTransaction(tran));
            Assert.Equal(SystemTransactionAuditType.Error, rt.GetTransaction(id).LogType);
            // This row lies on the next day, so it appears in the per-user list but not in the
            // single-day range below. Its LogType is left at the model's default.
            int second = rt.WriteTransaction(new AuditTransactionModel { TranDateTime = day.AddDays(1), Activity = "x", UserID = user });

            Assert.Equal(new[] { id, second }, Ids(rt.GetTransactions(user)));
            Assert.Equal(new[] { id }, Ids(rt.GetTransactions(day.Date, day.Date)));
            Assert.Equal("logout", (string)rt.GetTransactions(day.Date, day.Date)[0]["activity"]);

            // The range from the test day through the next day covers both rows, so 2 rows are
            // deleted.
            Assert.Equal(2, rt.DeleteTransaction(day.Date, day.Date.AddDays(1)));
            Assert.Null(rt.GetTransaction(id));
            Assert.Empty(Ids(rt.GetTransactions(user)));
        }

        [Fact]
        public void DateRangeCoversWholeDaysFromStartToEnd()
        {
            var rt = new RSystemTransaction();
            DateTime day = Day();
            int user = Rnd.Next(1, int.MaxValue);
            int before = rt.WriteTransaction(new AuditTransactionModel { TranDateTime = day.AddSeconds(-1), UserID = user });
            int first = rt.WriteTransaction(new AuditTransactionModel { TranDateTime = day, UserID = user });
            int last = rt.WriteTransaction(new AuditTransactionModel { TranDateTime = day.AddDays(2).AddSeconds(-1), UserID = user });
            int after = rt.WriteTransaction(new AuditTransactionModel { TranDateTime = day.AddDays(2), UserID = user });

            // The range starts mid-afternoon and ends early the next morning, yet it returns rows
            // from midnight of the start day through the last second of the end day. The rows one
            // second before and at midnight two days on fall outside.
            Assert.Equal(new[] { first, last }, Ids(rt.GetTransactions(day.AddHours(15), day.AddDays(1).AddHours(3))));
            // Deleting widens the range the same way, so it removes the same two rows even though
            // the end is midnight.
            Assert.Equal(2, rt.DeleteTransaction(day.AddHours(15), day.AddDays(1)));
            Assert.Equal(new[] { before, after }, Ids(rt.GetTransactions(user)));
            // Removes the two remaining rows by covering the day before through the day after.
            rt.DeleteTransaction(day.AddDays(-1), day.AddDays(2));
        }
    }
}
