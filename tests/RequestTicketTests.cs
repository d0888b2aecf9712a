/*
 * Tests RRequestTicket on a pending request in a new queue built with the ServiceRequestTests
 * helpers. One working ticket is written, checked against the active-queue row, and later updated
 * to completed. A comment ticket is added beside it before tickets are deleted one at a time and
 * then for the whole request.
 */
using System;
using System.Data;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using Xunit;

namespace LobbyCentral.Tests
{
    public class RequestTicketTests : DbTest
    {
        [Fact]
        public void WriteReadListAndDeleteTickets()
        {
            var rs = new RServiceRequest();
            var rt = new RRequestTicket();
            int loc = ServiceRequestTests.NewLocation(), q = ServiceRequestTests.NewQueue(loc);
            int req = rs.WriteRequest(ServiceRequestTests.NewRequest(0, q, RequestStatusType.Pending));
            DateTime seen = DateTime.Today.AddHours(9);

            // TimeOut is the 1900-01-01 date at first; only the completing update below sets a
            // real end time.
            var ticket = new RequestTicketDS { RequestID = req, QueueID = q, UserID = 77, TimeSeen = seen,
                TimeOut = new DateTime(1900, 1, 1), Comments = "first", TicketAction = TicketActionType.Working };
            ticket.TicketID = rt.WriteRequestTicket(ticket);
            Assert.True(ticket.TicketID > 0);
            // Saving the ticket stamps the active-queue row with its user and time seen.
            DataRowView active = rs.GetActiveRequestsByQueue(q, DateTime.Today, DateTime.Today, null)[0];
            Assert.Equal(77, Convert.ToInt32(active["userID"]));
            Assert.Equal(seen, Convert.ToDateTime(active["timeSeen"]));

            RequestTicketDS back = rt.GetTicket(ticket.TicketID);
            Assert.Equal("first", back.Comments);
            Assert.Equal(q, back.QueueID);

            int comment = rt.WriteRequestTicket(new RequestTicketDS { RequestID = req, QueueID = q, UserID = 78, TimeSeen = seen.AddMinutes(5),
                TimeOut = seen.AddMinutes(5), Comments = "note", TicketAction = TicketActionType.Comment });
            // Comment tickets are not the last ticket.
            Assert.Equal(ticket.TicketID, rt.GetLastTicket(req).TicketID);

            ticket.TicketAction = TicketActionType.Completed;
            ticket.TimeOut = seen.AddMinutes(20);
            // Writing a ticket that has an id updates it and returns the same id.
            Assert.Equal(ticket.TicketID, rt.WriteRequestTicket(ticket));
            Assert.Equal(TicketActionType.Completed, rt.GetLastTicket(req).TicketAction);
            DataTable all = rt.GetTickets(req);
            // Both tickets belong to the request, the working one first and the comment second.
            Assert.Equal(2, all.Rows.Count);
            Assert.Equal(comment, Convert.ToInt32(all.Rows[1]["ticketID"]));

            Assert.True(rt.DeleteRequestTicket(comment));
            // Deleting the same ticket again returns false.
            Assert.False(rt.DeleteRequestTicket(comment));
            Assert.True(rt.DeleteRequestTickets(req));
            Assert.Empty(rt.GetTickets(req).Rows);
            // With no tickets left, GetLastTicket and GetTicket return objects whose TicketID is
            // 0.
            Assert.Equal(0, rt.GetLastTicket(req).TicketID);
            Assert.Equal(0, rt.GetTicket(ticket.TicketID).TicketID);
        }
    }
}
