/*
 * Tests RServiceRequest across requests, the active queue, ticket-based consistency checks,
 * request services and cross sells. Each test makes its own location, queue and customer through
 * the helpers here, which RequestTicketTests also calls. The status test depends on its writes
 * running in order, since each write moves the same request to a new status and the counts after
 * it reflect that step. Dates use today because the active-queue queries take a day or a range.
 */
using System;
using System.Data;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using Xunit;

namespace LobbyCentral.Tests
{
    public class ServiceRequestTests : DbTest
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own
        /// RServiceRequest.
        /// </summary>
        private readonly RServiceRequest rs = new RServiceRequest();
        /// <summary>
        /// Today is read once when the class is initialized; NoDate, 1900-01-01, fills
        /// ScheduledDate, DateOfBirth and TimeOut where no real date is set.
        /// </summary>
        private static readonly DateTime Today = DateTime.Today, NoDate = new DateTime(1900, 1, 1);

        internal static ServiceRequestDS NewRequest(int customerID, int queueID, RequestStatusType status)
        {
            // ScheduledDate starts at NoDate; tests that need a schedule set it afterwards.
            return new ServiceRequestDS { CustomerID = customerID, QueueID = queueID, Status = status, Note = "",
                DateCreated = DateTime.Now, TimeIn = DateTime.Now, ScheduledDate = NoDate };
        }

        internal static int NewLocation()
        {
            string name = Unique("Loc");
            new RLocation().WriteLocation(new LocationDS { LocationName = name, TimezoneID = "Eastern Standard Time" });
            // The new location's id is found by filtering GetLocations on its unique name, which
            // is quoted inside the filter expression.
            return Convert.ToInt32(new RLocation().GetLocations().Select("locationName = '" + name + "'")[0]["locationID"]);
        }

        internal static int NewQueue(int locationID)
        {
            return new RLMQueue().WriteQueue(new LMQueueDS { QueueName = Unique("Q"), LocationID = locationID });
        }

        private static int NewCustomer(string first, string last)
        {
            return new RCustomer().WriteCustomer(new CustomerDS { FirstName = first, LastName = last, DateOfBirth = NoDate, InternalCustomerID = last });
        }

        [Fact]
        public void WriteReadListAndDeleteRequest()
        {
            int loc = NewLocation(), q = NewQueue(loc);
            string last = Unique("Req");
            int cust = NewCustomer("Cy", last);
            var sr = NewRequest(cust, q, RequestStatusType.Pending);
            sr.SpecialNeeds = new[] { "3", "5" }; sr.ImageFilename = "face.png"; sr.NotifyBySMS = true;
            int id = rs.WriteRequest(sr);
            Assert.True(id > 0);

            ServiceRequestDS back = rs.GetRequest(id);
            // A new request is its own originating request.
            Assert.Equal(id, back.OriginatingRequestID);
            // CustomerName is the first and last names joined by a space.
            Assert.Equal("Cy " + last, back.CustomerName);
            Assert.Equal(new[] { "3", "5" }, back.SpecialNeeds);
            Assert.Equal("face.png", back.ImageFilename);
            Assert.True(back.NotifyBySMS);

            // The active-queue row carries the queue's location.
            DataView active = rs.GetActiveRequestsByLocation(loc, Today, Today, null);
            Assert.Single(active);
            Assert.Equal(id, Convert.ToInt32(active[0]["requestID"]));
            Assert.Single(rs.GetActiveRequestsByQueue(q, Today, Today, RequestStatusType.Pending));
            Assert.Empty(rs.GetActiveRequestsByQueue(q, Today, Today, RequestStatusType.InService));
            // RequestStatusType.All and a null status both count the request; the second call
            // takes a start date and an end date.
            Assert.Equal(1, rs.GetActiveQueueCount(q, Today, RequestStatusType.All));
            Assert.Equal(1, rs.GetActiveQueueCount(q, Today.AddDays(-1), Today, null));
            Assert.Single(rs.GetActiveVisitorRequests(loc, Today, Today));

            Assert.Single(rs.GetRequests(q, RequestStatusType.All, Today, Today).Rows);
            Assert.Single(rs.GetCustomerRequests(cust).Rows);
            // The request is found both by customer id and by the last-name string.
            Assert.Single(rs.GetCustomerRequests(last).Rows);
            Assert.Single(rs.GetRequests(RequestStatusType.Pending, Today, Today).Select("requestID = " + id));
            Assert.Single(rs.GetRequestsForLocation(loc, RequestStatusType.All, Today, Today).Table.Select("requestID = " + id));
            Assert.Single(rs.GetSummaryForDateRange(Today, Today.AddDays(2), (int)RequestStatusType.Pending, loc));
            Assert.Single(rs.GetSummaryForDateRange(Today, Today.AddDays(2), null, null).Table.Select("queueID = " + q));

            new RRequestTicket().WriteRequestTicket(new RequestTicketDS { RequestID = id, QueueID = q, TimeSeen = DateTime.Now, TimeOut = NoDate, Comments = "" });
            // The search uses the letter C, which starts the first name Cy, and the last name
            // without its first four characters; it runs after a ticket has been written for the
            // request.
            var search = new SearchParam { StartDate = Today, EndDate = Today, SearchBucket1 = "C", SearchBucket2 = last.Substring(4), SearchBucket3 = "", LocationID = loc };
            Assert.Single(rs.SearchRequests(search).Rows);

            Assert.True(rs.DeleteRequest(id));
            Assert.Equal(0, rs.GetRequest(id).RequestID);
            // Deleting the request also removes it from the active queue.
            Assert.Empty(rs.GetActiveRequestsByLocation(loc, Today, Today, null));
        }

        [Fact]
        public void StatusKeepsTheActiveQueueInStep()
        {
            int loc = NewLocation(), q = NewQueue(loc);
            var sr = NewRequest(0, q, RequestStatusType.Appointment);
            sr.ScheduledDate = Today.AddHours(10);
            sr.RequestID = rs.WriteRequest(sr);
            // An appointment enters the active queue only when it is checked in.
            Assert.Equal(0, rs.GetActiveQueueCount(q, Today, null));
            Assert.Single(rs.GetAppointments(Today, Today, loc));

            // Switching to Pending and writing again puts the request into the active queue.
            sr.Status = RequestStatusType.Pending;
            rs.WriteRequest(sr);
            Assert.Equal(1, rs.GetActiveQueueCount(q, Today, RequestStatusType.Pending));
            // Pending requests are listed by their scheduled date.
            Assert.Single(rs.GetRequests(0, RequestStatusType.Pending, Today, Today).Select("requestID = " + sr.RequestID));
            sr.Status = RequestStatusType.InService;
            rs.WriteRequest(sr);
            Assert.Equal(1, rs.GetActiveQueueCount(q, Today, RequestStatusType.InService));
            // Moving to InService changes the status of the active row instead of adding a new
            // row, so Pending now counts 0.
            Assert.Equal(0, rs.GetActiveQueueCount(q, Today, RequestStatusType.Pending));

            sr.Status = RequestStatusType.Completed;
            Assert.Equal(sr.RequestID, rs.WriteRequest(sr));
            // A completed request leaves the active queue, while the request row keeps its
            // Completed status.
            Assert.Equal(0, rs.GetActiveQueueCount(q, Today, null));
            Assert.Equal(RequestStatusType.Completed, rs.GetRequest(sr.RequestID).Status);
            // Deleting with an id that no request has returns false.
            Assert.False(rs.DeleteRequest(-1));
        }

        [Fact]
        public void OrphanedAndInconsistentRequests()
        {
            int loc = NewLocation(), q = NewQueue(loc), user = new Random().Next(100000, 900000);
            var sr = NewRequest(0, q, RequestStatusType.Pending);
            sr.RequestID = rs.WriteRequest(sr);
            sr.Status = RequestStatusType.InService;
            rs.WriteRequest(sr);
            var call = NewRequest(0, q, RequestStatusType.Working_Call);
            call.RequestID = rs.WriteRequest(call);
            var rt = new RRequestTicket();
            // Both the InService request and the Working_Call request get a ticket for user whose
            // TimeOut is NoDate.
            rt.WriteRequestTicket(new RequestTicketDS { RequestID = sr.RequestID, UserID = user, TimeSeen = DateTime.Now, TimeOut = NoDate, Comments = "" });
            rt.WriteRequestTicket(new RequestTicketDS { RequestID = call.RequestID, UserID = user, TimeSeen = DateTime.Now, TimeOut = NoDate, Comments = "" });

            // The InService request with user's open ticket is found at its location, while loc +
            // 1 returns 0.
            Assert.Equal(sr.RequestID, rs.FindOrphanedUserRequest(user, loc));
            Assert.Equal(0, rs.FindOrphanedUserRequest(user, loc + 1));
            // The Working_Call request is found for user alone; any other user gets 0.
            Assert.Equal(call.RequestID, rs.FindOrphanedUserCallRequest(user));
            Assert.Equal(0, rs.FindOrphanedUserCallRequest(user + 1));

            // Consistency checks: a closed request without a closing ticket, a ticket that ends before it starts.
            int closed = rs.WriteRequest(NewRequest(0, q, RequestStatusType.Completed));
            Assert.Single(rs.GetClosedRequestsWithoutTicket().Table.Select("requestID = " + closed));
            // The completing ticket ends an hour before it starts, which moves the request from
            // the no-ticket list into the mismatch list.
            rt.WriteRequestTicket(new RequestTicketDS { RequestID = closed, TimeSeen = DateTime.Now, TimeOut = DateTime.Now.AddHours(-1), Comments = "", TicketAction = TicketActionType.Completed });
            Assert.Empty(rs.GetClosedRequestsWithoutTicket().Table.Select("requestID = " + closed));
            Assert.Single(rs.GetMismatchRequests().Table.Select("requestID = " + closed));
            // sr is InService with a ticket, so it is not among the broken pending requests.
            Assert.Empty(rs.ReturnBrokenPendingServiceRequests().Table.Select("requestID = " + sr.RequestID));
        }

        [Fact]
        public void RequestServicesAndCrossSells()
        {
            int cust = NewCustomer("Xs", Unique("Xs"));
            // This overload takes a queue type, two flags and a date besides the request; the
            // request has no queue.
            int req = rs.WriteRequest(NewRequest(cust, 0, RequestStatusType.Completed), QueueType.Call, false, false, DateTime.Now);
            int svc = new RService().WriteService(new ServiceDS { ServiceName = Unique("Svc") });
            int first = rs.WriteRequestService(new ServiceTicketDS { RequestID = req, ServiceID = svc, ServiceDescOvrd = "", TimeStart = DateTime.Now, TimeEnd = DateTime.Now });
            // The second service has no ServiceID and an end time of NoDate, so it is still open.
            int open = rs.WriteRequestService(new ServiceTicketDS { RequestID = req, ServiceDescOvrd = "other", TimeStart = DateTime.Now, TimeEnd = NoDate });
            Assert.True(first > 0 && open > first);

            ServiceTicketDS st = rs.GetRequestService(open);
            // Ordinals follow write order from 0: the first service is 0 and the open one is 1.
            Assert.Equal(1, st.Ordinal);
            Assert.Equal(open, rs.GetLastRequestService(req).ReqServID);
            Assert.Equal(0, rs.GetRequestService(first).Ordinal);
            Assert.Equal(2, rs.GetRequestServices(req).Rows.Count);
            st.TimeEnd = DateTime.Now;
            // Updating a service returns the request id, not the new service id that an insert
            // returns.
            Assert.Equal(req, rs.WriteRequestService(st));
            // Once its end time is set, no service is open and GetLastRequestService returns an
            // object with ReqServID 0.
            Assert.Equal(0, rs.GetLastRequestService(req).ReqServID);
            Assert.True(rs.DeleteRequestService(first));
            // Only the open service remained after the first was deleted, and deleting all
            // services for the request clears it.
            Assert.True(rs.DeleteAllRequestService(req));
            Assert.Empty(rs.GetRequestServices(req).Rows);

            // The item comes from the CrossSell lookup table, and its name is joined into the
            // request's cross-sell rows.
            int item = new LookupTable().WriteLUTToReturnID(new LookupTableModel { LutTableID = (int)LUTTableID.CrossSell, ItemName = Unique("Card") });
            var xs = new CrossSellDS { ItemID = item, RequestID = req, UserID = 5, SellDate = DateTime.Now, Status = CrossSellStatus.Column2 };
            xs.SellID = rs.WriteCrossSell(xs);
            Assert.True(xs.SellID > 0);
            xs.Comments = "sold";
            // An update returns 1 rather than the SellID that an insert returns.
            Assert.Equal(1, rs.WriteCrossSell(xs));
            DataTable sells = rs.GetCrossSellItemsByRequest(req);
            Assert.Equal("sold", sells.Rows[0]["comments"]);
            Assert.Equal(new LookupTable().GetItemName(item), sells.Rows[0]["itemName"]);
            Assert.Single(rs.GetCrossSellItemsByUser(5).Select("sellID = " + xs.SellID));
            // The request's customer links the sale to cust.
            Assert.Single(rs.GetCrossSellItemsByCustomer(cust).Rows);
            Assert.True(rs.DeleteCrossSellItem(xs.SellID));
            Assert.Empty(rs.GetCrossSellItemsByRequest(req).Rows);
        }
    }
}
