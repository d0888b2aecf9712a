/*
 * Drives RVisitor through a visit's life: written with a customer tied to a company, read back
 * including binary image data, updated to set a time out and clear the image, listed by date range
 * and location, and deleted. Locations are random numbers and days are random dates far ahead, so
 * rows from other runs or tests rarely fall inside the same filter. The second test pins how the
 * date range matches. A visit qualifies by either its visit date or its scheduled time, and the
 * end day counts in full.
 */
using System;
using System.Data;
using System.Linq;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using Xunit;

namespace LobbyCentral.Tests
{
    public class VisitorTests : DbTest
    {
        private static VisitorDS Visit(int location, DateTime visitDate, DateTime scheduled)
        {
            // Assigned to TimeSeen and TimeOut, and TimeOut must read back equal to it until it is
            // updated.
            var none = new DateTime(1900, 1, 1);
            return new VisitorDS { LocationID = location, VisitDate = visitDate, TimeIn = visitDate, TimeSeen = none, TimeOut = none,
                ScheduledDateTime = scheduled, VisitReason = "meeting", Status = 1, HostEmployee = 0, HostStatus = 2, CreatedBy = 3 };
        }

        /// <summary>
        /// The IDs are sorted so row order doesn't matter, and the (int) cast needs an Int32
        /// column.
        /// </summary>
        private static int[] Ids(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(r => (int)r["visitorID"]).OrderBy(i => i).ToArray();
        }

        [Fact]
        public void VisitsWriteReadListByDatesDelete()
        {
            var rv = new RVisitor();
            int company = new RCompany().WriteCompany(new CompanyDS { CompanyName = Unique("Co") });
            var customer = new CustomerDS { FirstName = "Vera", LastName = Unique("Guest"), CompanyID = company };
            int customerID = new RCustomer().WriteCustomer(customer);
            // Random.Next excludes its upper bound, so location + 1 below stays within int range.
            int location = Rnd.Next(1000, int.MaxValue);
            // A random day up to 20000 days ahead, at 10:00.
            DateTime day = new DateTime(2035, 1, 1).AddDays(Rnd.Next(0, 20000)).AddHours(10);

            VisitorDS visit = Visit(location, day, day);
            visit.CustomerID = customerID;
            visit.IsPrivate = true;
            visit.BadgeNumber = "B-7";
            // Bytes 0 and 255 check that binary data survives the round trip unchanged.
            visit.ImageData = new byte[] { 1, 2, 3, 0, 255 };
            int id = rv.WriteVisit(visit);
            Assert.True(id > 0);

            VisitorDS read = rv.GetVisitor(id);
            Assert.Equal(id, read.VisitorID);
            Assert.Equal(customerID, read.CustomerID);
            Assert.Equal(day, read.TimeIn);
            Assert.Equal(new DateTime(1900, 1, 1), read.TimeOut);
            Assert.True(read.IsPrivate);
            Assert.Equal("B-7", read.BadgeNumber);
            Assert.Equal(new byte[] { 1, 2, 3, 0, 255 }, read.ImageData);

            read.TimeOut = day.AddHours(1);
            // Writing a null image must clear the stored bytes, and the image reads back as null.
            read.ImageData = null;
            Assert.Equal(id, rv.WriteVisit(read));
            Assert.Null(rv.GetVisitor(id).ImageData);
            Assert.Equal(day.AddHours(1), rv.GetVisitor(id).TimeOut);
            // The second visit falls on the same day at the neighbouring location, so only the
            // location filter separates the two.
            int elsewhere = rv.WriteVisit(Visit(location + 1, day, day));

            // Location 0 lists every location. Both IDs must appear in ascending order, which
            // holds because the second insert gets the larger identity.
            DataTable all = rv.GetVisitors(day.Date, day.Date, 0);
            Assert.Equal(new[] { id, elsewhere }, Ids(all).Where(i => i == id || i == elsewhere));
            // Exactly one row at the first location, carrying the customer's first and last name
            // joined with a space, plus the company ID.
            DataRow row = rv.GetVisitors(day.Date, day.Date, location).Rows.Cast<DataRow>().Single();
            Assert.Equal("Vera " + customer.LastName, row["visitorName"]);
            Assert.Equal(customer.LastName, row["lastName"]);
            Assert.Equal(company, row["companyID"]);

            rv.DeleteVisit(id);
            Assert.Equal(0, rv.GetVisitor(id).VisitorID);
            // After deletion nothing is left for that location and day.
            Assert.Empty(Ids(rv.GetVisitors(day.Date, day.Date, location)));
        }

        [Fact]
        public void DateRangeMatchesVisitDateOrScheduledTimeThroughTheEndDay()
        {
            var rv = new RVisitor();
            int location = Rnd.Next(1000, int.MaxValue);
            DateTime day = new DateTime(2035, 1, 1).AddDays(Rnd.Next(0, 20000));
            // late is at 23:00 on the next day, yet it falls inside a range ending at 01:00 that
            // day, so the end day is matched whole. booked is scheduled at 08:00 on the start day,
            // before the 12:00 start, and still matches.
            int late = rv.WriteVisit(Visit(location, day.AddDays(1).AddHours(23), day.AddDays(1).AddHours(23)));
            int booked = rv.WriteVisit(Visit(location, day.AddDays(9), day.AddHours(8)));
            int next = rv.WriteVisit(Visit(location, day.AddDays(2), day.AddDays(2)));

            Assert.Equal(new[] { late, booked }, Ids(rv.GetVisitors(day.AddHours(12), day.AddDays(1).AddHours(1), location)));
            // booked is found by its visit date alone, even though its scheduled time lies days
            // earlier.
            Assert.Equal(new[] { booked }, Ids(rv.GetVisitors(day.AddDays(9), day.AddDays(9), location)));
            // Only next falls in this range, and late, one day earlier, is left out.
            Assert.Equal(new[] { next }, Ids(rv.GetVisitors(day.AddDays(2), day.AddDays(3), location)));
        }
    }
}
