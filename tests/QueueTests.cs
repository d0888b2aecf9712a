/*
 * Tests RLMQueue: queue records with their metadata, links from queues to services and to member
 * users, copying a queue, and counts of waiting requests per queue. User and service ids come from
 * UniqueID and are only stored as references, while locations and queues are created through
 * LocationTests helpers. The first test takes one queue through its whole life, and IsQueueInUse
 * is checked again after that queue's members and services have been removed.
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
    public class QueueTests : DbTest
    {
        /// <summary>An ID no row uses yet, for users and services that the queue tables only reference.</summary>
        internal static int UniqueID()
        {
            // Random is not thread-safe, so the shared instance is locked; Next excludes its upper
            // bound, so results run from 1,000,000 up to int.MaxValue - 1.
            lock (Rnd) return Rnd.Next(1000000, int.MaxValue);
        }

        private static int[] Ids(DataTable dt, string column)
        {
            // Reads one integer column from every row; Convert.ToInt32 accepts whichever numeric
            // type the column holds.
            return dt.Select().Select(r => Convert.ToInt32(r[column])).ToArray();
        }

        [Fact]
        public void QueueWriteReadListCopyMembersServicesDelete()
        {
            var rq = new RLMQueue();
            int loc = LocationTests.NewLocation(Unique("Loc")), user = UniqueID(), s1 = UniqueID(), s2 = UniqueID();
            string name = Unique("Q");
            var ds = new LMQueueDS { QueueName = name, LocationID = loc, QueueStatus = GeneralStatusType.Active, MaxWaitTime = 12, HideFromQMonitor = true };
            ds.Metadata.EscalateRequestMin = 5;
            int id = rq.WriteQueue(ds);
            LMQueueDS q = rq.GetQueue(id);
            // QueueType was not set on ds, so the read shows Lobby as the default.
            Assert.Equal(new object[] { id, name, GeneralStatusType.Active, loc, QueueType.Lobby, 12, true, 5 },
                new object[] { q.QueueID, q.QueueName, q.QueueStatus, q.LocationID, q.QueueType, q.MaxWaitTime, q.HideFromQMonitor, q.Metadata.EscalateRequestMin });
            q.QueueName = name + "b";
            // Writing a queue that has an id updates it and returns that id.
            Assert.Equal(id, rq.WriteQueue(q));
            Assert.Equal(name + "b", rq.GetQueueName(id));
            // The location is new, so its only active queue is this one.
            Assert.Equal(new[] { id }, Ids(rq.GetQueues(loc, GeneralStatusType.Active), "queueID"));
            Assert.Contains(id, Ids(rq.GetQueues(), "queueID"));

            rq.WriteQueueServices(id, new QueueServiceCollection { s1, s2 });
            Assert.Equal(new[] { id }, Ids(rq.GetQueuesByServiceID(s1).ToTable(), "queueID"));
            Assert.True(rq.WriteUserQueue(user, id));
            Assert.Equal(new[] { id }, Ids(rq.GetQueueMembers(id), "queueID"));
            Assert.Equal(new[] { id }, Ids(rq.GetUserQueues(user, loc), "queueID"));
            Assert.True(rq.IsQueueInUse(id));

            // Copying with true brings the members and services along: the copy is listed for s2,
            // has its own member row, and is Active.
            int copy = rq.CopyQueue(id, name + "c", loc, true);
            Assert.Equal(new[] { id, copy }, Ids(rq.GetQueuesByServiceID(s2).ToTable(), "queueID").OrderBy(i => i));
            Assert.Equal(new[] { copy }, Ids(rq.GetQueueMembers(copy), "queueID"));
            Assert.Equal(GeneralStatusType.Active, rq.GetQueue(copy).QueueStatus);

            // Removing the user from one queue leaves the user's membership in the copy.
            Assert.True(rq.DeleteUserQueues(user, id));
            Assert.Equal(new[] { copy }, Ids(rq.GetAllUserQueues(user), "queueID"));
            Assert.True(rq.DeleteQueueMembers(copy));
            // Service links are removed per queue and then per service; s2 still links to the
            // copy, so the copy is the only queue left for it.
            Assert.True(rq.DeleteQueueServices(id));
            Assert.True(rq.DeleteServiceQueueRelationship(s1));
            Assert.Equal(new[] { copy }, Ids(rq.GetQueuesByServiceID(s2).ToTable(), "queueID"));
            Assert.False(rq.IsQueueInUse(id));
            Assert.True(rq.DeleteQueue(id));
            Assert.True(rq.DeleteQueue(copy));
            // A deleted queue reads back as an object with QueueID 0 and an empty name.
            Assert.Equal(0, rq.GetQueue(id).QueueID);
            Assert.Equal("", rq.GetQueueName(id));
        }

        [Fact]
        public void QueueCountsAndPendingRequests()
        {
            var rq = new RLMQueue();
            int loc = LocationTests.NewLocation(Unique("Loc")), user = UniqueID();
            int q1 = LocationTests.NewQueue(loc, Unique("A")), q2 = LocationTests.NewQueue(loc, Unique("B"));
            rq.WriteUserQueue(user, q1);
            rq.WriteUserQueue(user, q2);
            var rs = new RServiceRequest();
            var sr = new ServiceRequestDS { QueueID = q1, Status = RequestStatusType.Pending, LocationID = loc, Note = "",
                DateCreated = DateTime.Now, TimeIn = DateTime.Now, ScheduledDate = DateTime.Now };
            int req = rs.WriteRequest(sr);
            // A Call queue is added beside the two lobby queues, and the same request object is
            // then written into it with status Pending_Call.
            int call = rq.WriteQueue(new LMQueueDS { QueueName = Unique("C"), LocationID = loc, QueueStatus = GeneralStatusType.Active, QueueType = QueueType.Call });
            rq.WriteUserQueue(user, call);
            sr.QueueID = call;
            sr.Status = RequestStatusType.Pending_Call;
            int callReq = rs.WriteRequest(sr);
            try
            {
                // Only the call queue appears here, with its one Pending_Call request.
                DataRow callRow = rq.GetUserCallQueuesWithCount(user).Rows.Cast<DataRow>().Single();
                Assert.Equal(new[] { call, 1 }, new[] { (int)callRow["queueID"], Convert.ToInt32(callRow["queueCount"]) });
                Assert.Equal(1, rq.GetPendingRequestsInQueue(q1));
                Assert.Equal(0, rq.GetPendingRequestsInQueue(q2));
                Assert.Equal(1, Convert.ToInt32(rq.GetPendingRequestsInQueueData(q1).Rows[0]["queueCount"]));

                DataTable counts = rq.GetQueuesWithCount(loc, DateTime.Today);
                // All three queues at the location are listed; the call queue shows 0 even though
                // it holds a Pending_Call request.
                Assert.Equal(new[] { 1, 0, 0 }, counts.Select("", "queueName").Select(r => Convert.ToInt32(r["queueCount"])));

                DataTable withAll = rq.GetUserQueuesWithCount(user, loc, DateTime.Today, true);
                DataRow[] rows = withAll.Select("", "ordinal");
                // Passing true adds a row with queueID -1 that sorts first by ordinal and carries
                // 1, the sum of the two lobby counts.
                Assert.Equal(new[] { -1, q1, q2 }, rows.Select(r => Convert.ToInt32(r["queueID"])));
                Assert.Equal(new[] { 1, 1, 0 }, rows.Select(r => Convert.ToInt32(r["queueCount"])));
                // Without the flag only the two lobby queues are returned and the call queue is
                // left out.
                Assert.Equal(2, rq.GetUserQueuesWithCount(user, loc, DateTime.Today).Rows.Count);
            }
            finally
            {
                // Cleanup removes both requests and the user's memberships even when an assert
                // fails; the final check shows q1 is empty again.
                rs.DeleteRequest(req);
                rs.DeleteRequest(callReq);
                rq.DeleteUserQueues(user);
            }
            Assert.Equal(0, rq.GetPendingRequestsInQueue(q1));
        }
    }
}
