/*
 * Tests RReservation for appointment slots and blackout times. Reservations are tied to a customer
 * created through RCustomer and are found by day, by request id, by email and by account number.
 * Blackouts are written for a bare location id. The shared Day is a fixed date, so the day queries
 * have known bounds.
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
    public class ReservationTests : DbTest
    {
        private static readonly DateTime Day = new DateTime(2031, 3, 4);

        [Fact]
        public void ReservationWriteReadByRequestListFindDelete()
        {
            var rr = new RReservation();
            int loc = LocationTests.NewLocation(Unique("Loc")), req = QueueTests.UniqueID();
            string email = Unique("r") + "@example.com";
            int cust = new RCustomer().WriteCustomer(new CustomerDS { FirstName = "Ann", LastName = "Lee", Email = email });
            // SlotTime carries only a time of day on the 1900-01-01 date, so the read compares
            // TimeOfDay; QueueID 3 is stored as given.
            int slot = rr.WriteReservation(new ReservationDS { RequestID = req, SlotDate = Day, SlotTime = new DateTime(1900, 1, 1, 9, 30, 0),
                CustID = cust, LocationID = loc, QueueID = 3, Status = RequestStatusType.Appointment });
            ReservationDS r = rr.GetReservation(slot);
            Assert.Equal(new object[] { slot, req, Day, new TimeSpan(9, 30, 0), cust, loc, 3, RequestStatusType.Appointment },
                new object[] { r.SlotID, r.RequestID, r.SlotDate, r.SlotTime.TimeOfDay, r.CustID, r.LocationID, r.QueueID, r.Status });
            r.Status = RequestStatusType.Appointment_Pending_Approval;
            // Writing with an existing SlotID updates the status and returns the same id.
            Assert.Equal(slot, rr.WriteReservation(r));
            Assert.Equal(RequestStatusType.Appointment_Pending_Approval, rr.GetReservationByRequestID(req).Status);

            // The 15:00 time is ignored: the day's list holds the 09:30 slot, joined to the
            // customer's first name.
            DataTable day = rr.GetReservations(Day.AddHours(15), loc);
            Assert.Equal(new[] { "Ann" }, day.Select().Select(x => x["firstName"].ToString()));
            Assert.Empty(rr.GetReservations(Day.AddDays(1), loc).Rows);
            // Mode 0 searches by email and matches this customer's address.
            Assert.Equal(new[] { slot }, rr.FindReservations(email, 0).Select().Select(x => (int)x["slotID"]));

            Assert.Equal(1, rr.DeleteReservationByRequestID(req));
            // The delete by request already removed the slot, so deleting it by id now returns
            // false.
            Assert.False(rr.DeleteReservation(slot));
            Assert.Equal(0, rr.GetReservation(slot).SlotID);
            // With SlotID reset to 0, the same object is inserted as a new slot.
            r.SlotID = 0;
            int again = rr.WriteReservation(r);
            Assert.True(rr.DeleteReservation(again));
            new RCustomer().DeleteCustomer(cust);
        }

        [Fact]
        public void FindReservationByAccountNumber()
        {
            var rr = new RReservation();
            string number = Unique("Acct");
            int cust = new RCustomer().WriteCustomer(new CustomerDS { FirstName = "Bo", LastName = "Li" });
            var ra = new RAccount();
            int acct = ra.WriteAccount(new AccountDS { AccountNumber = number });
            Assert.True(ra.WriteCustomerAccount(cust, acct));
            int slot = rr.WriteReservation(new ReservationDS { SlotDate = Day, SlotTime = Day, CustID = cust, Status = RequestStatusType.Appointment });
            try
            {
                // Mode 1 matches the account number linked to the customer, while mode 0 finds
                // nothing for it.
                Assert.Equal(new[] { "Bo" }, rr.FindReservations(number, 1).Select().Select(x => x["firstName"].ToString()));
                Assert.Empty(rr.FindReservations(number, 0).Rows);
            }
            finally
            {
                rr.DeleteReservation(slot);
            }
        }

        [Fact]
        public void BlackoutWriteReadListDelete()
        {
            var rr = new RReservation();
            int loc = QueueTests.UniqueID();
            int id = rr.WriteBlackoutDate(new BlackOutDateDS { BlackOutDate = Day.AddHours(10), StartTime = new DateTime(1900, 1, 1, 13, 15, 0), Duration = 60, LocationID = loc });
            BlackOutDateDS b = rr.GetBlackout(id);
            // BlackOutDate was written at 10:00 and reads back as Day, so only the date is kept.
            Assert.Equal(new object[] { id, Day, new TimeSpan(13, 15, 0), 60, loc },
                new object[] { b.BlackOutID, b.BlackOutDate, b.StartTime.TimeOfDay, b.Duration, b.LocationID });
            b.Duration = 90;
            Assert.Equal(id, rr.WriteBlackoutDate(b));
            DataTable list = rr.GetBlackoutTimes(Day, loc);
            Assert.Equal(new[] { 90 }, list.Select().Select(x => (int)x["duration"]));
            // Unlike GetReservations, the time part of the argument counts here: Day at 13:00
            // finds nothing, although the blackout is on Day.
            Assert.Empty(rr.GetBlackoutTimes(Day.AddHours(13), loc).Rows);
            Assert.True(rr.DeleteBlockOut(id));
            Assert.Equal(0, rr.GetBlackout(id).BlackOutID);
            // Deleting a blackout that is already deleted returns false.
            Assert.False(rr.DeleteBlockOut(id));
        }
    }
}
