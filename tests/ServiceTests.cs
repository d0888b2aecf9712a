/*
 * Exercises RService against a live database: a service is written, read back field by field,
 * renamed, listed, linked to a queue at a fresh location, unlinked and deleted. The first test is
 * one ordered sequence in which each step relies on the state the previous step left.
 * IsServiceInUse turns true only after RLMQueue links the service to a queue, and false again once
 * that link is removed, which is what allows the final DeleteService. The second test checks that
 * an inactive service with no email list stays out of the active listing, and deletes it in a
 * finally block.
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
    public class ServiceTests : DbTest
    {
        /// <summary>
        /// Convert.ToInt32 accepts whatever integer type the serviceID column comes back as. An
        /// empty table gives false.
        /// </summary>
        private static bool Has(DataTable dt, int serviceID)
        {
            return dt.Select().Any(r => Convert.ToInt32(r["serviceID"]) == serviceID);
        }

        [Fact]
        public void ServiceWriteReadListByLocationAndQueueInUseDelete()
        {
            var rs = new RService();
            string name = Unique("Svc");
            // WriteService returns the new identity for a service without an ID. Called again with
            // the read-back model, it returns the same ID and updates the row in place.
            int id = rs.WriteService(new ServiceDS { ServiceName = name, Status = GeneralStatusType.Active, Priority = 2, ColorCode = "#00ff00",
                EmailList = new[] { "a@example.com", "b@example.com" }, Notes = "bring ID", ShowInKiosk = false, KioskDescription = "Loans", Duration = 15 });
            ServiceDS s = rs.GetService(id);
            // Packing nine fields into two object arrays checks them all in one assertion. Boxed
            // ints and enums compare by value.
            Assert.Equal(new object[] { id, name, GeneralStatusType.Active, 2, "#00ff00", "bring ID", false, "Loans", 15 },
                new object[] { s.ServiceID, s.ServiceName, s.Status, s.Priority, s.ColorCode, s.Notes, s.ShowInKiosk, s.KioskDescription, s.Duration });
            Assert.Equal(new[] { "a@example.com", "b@example.com" }, s.EmailList);
            s.ServiceName = name + "b";
            Assert.Equal(id, rs.WriteService(s));
            Assert.Equal(name + "b", rs.GetServiceName(id));
            Assert.True(Has(rs.GetServices(), id));
            // Queue ID -1 is passed while no queue link exists yet, and the service must still
            // appear under the Active filter.
            Assert.True(Has(rs.GetServicesByQueue(-1, GeneralStatusType.Active), id));
            Assert.False(rs.IsServiceInUse(id));

            int loc = LocationTests.NewLocation(Unique("Loc"));
            int queueID = LocationTests.NewQueue(loc, Unique("Q"));
            Assert.True(new RLMQueue().WriteQueueServices(queueID, id));
            Assert.True(Has(rs.GetServicesByQueue(queueID, GeneralStatusType.Active), id));
            // The Inactive filter must leave this active service out, and the All filter must
            // include it.
            Assert.False(Has(rs.GetServicesByQueue(queueID, GeneralStatusType.Inactive), id));
            Assert.True(Has(rs.GetServicesByQueue(queueID, GeneralStatusType.All), id));
            // The location is brand new, so both flag values must return exactly this one service.
            // The direct (int) cast means the column must come back as Int32.
            Assert.Equal(new[] { id }, rs.GetServicesByLocation(loc, false).Select().Select(r => (int)r["serviceID"]));
            Assert.Equal(new[] { id }, rs.GetServicesByLocation(loc, true).Select().Select(r => (int)r["serviceID"]));
            Assert.True(rs.IsServiceInUse(id));

            // The queue link is removed by service ID before DeleteService, and in-use reads false
            // again.
            Assert.True(new RLMQueue().DeleteServiceQueueRelationship(id));
            Assert.False(rs.IsServiceInUse(id));
            Assert.True(rs.DeleteService(id));
            // A deleted service reads back as an empty ServiceDS with ID 0 rather than null, and
            // its name reads back as an empty string.
            Assert.Equal(0, rs.GetService(id).ServiceID);
            Assert.Equal("", rs.GetServiceName(id));
        }

        [Fact]
        public void InactiveServiceWithoutEmailsIsLeftOutOfActiveList()
        {
            var rs = new RService();
            // Only the name and the Inactive status are set, so EmailList is never written and
            // must read back as null.
            int id = rs.WriteService(new ServiceDS { ServiceName = Unique("Svc"), Status = GeneralStatusType.Inactive });
            try
            {
                ServiceDS s = rs.GetService(id);
                Assert.Null(s.EmailList);
                Assert.Equal(GeneralStatusType.Inactive, s.Status);
                Assert.False(Has(rs.GetServicesByQueue(-1, GeneralStatusType.Active), id));
            }
            finally
            {
                // The service is deleted even when an assertion above fails.
                rs.DeleteService(id);
            }
        }
    }
}
