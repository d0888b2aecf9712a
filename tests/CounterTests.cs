/*
 * Runs RCounter through a counter's whole life: insert, lookup by ID and by location plus assigned
 * user, update, listing by location and overall, and delete. A random location ID keeps this
 * test's counters apart in the per-location list.
 */
using System;
using System.Data;
using System.Linq;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using Xunit;

namespace LobbyCentral.Tests
{
    public class CounterTests : DbTest
    {
        [Fact]
        public void CountersWriteReadListDelete()
        {
            var rc = new RCounter();
            int location = new Random().Next(1000, int.MaxValue), user = new Random().Next(1, int.MaxValue);
            string name = Unique("Window");
            int id = rc.WriteCounter(new CounterDS { LocationID = location, CounterName = name, Status = GeneralStatusType.Active, AssignedTo = user });
            Assert.True(id > 0);

            CounterDS counter = rc.GetCounter(id);
            Assert.Equal(name, counter.CounterName);
            Assert.Equal(GeneralStatusType.Active, counter.Status);
            // The location-and-user lookup finds the counter assigned to that user, and a
            // different user gives null.
            Assert.Equal(id, rc.GetCounter(location, user).CounterID);
            Assert.Null(rc.GetCounter(location, user + 1));

            counter.Status = GeneralStatusType.Inactive;
            counter.CounterName = name + "b";
            Assert.Equal(id, rc.WriteCounter(counter));
            Assert.Equal(GeneralStatusType.Inactive, rc.GetCounter(id).Status);
            // AssignedTo 0 leaves this counter unassigned, and its Status is left at the default.
            int second = rc.WriteCounter(new CounterDS { LocationID = location, CounterName = name + "c", AssignedTo = 0 });

            DataView listed = rc.GetCounters(location);
            Assert.Equal(new[] { id, second }, listed.Cast<DataRowView>().Select(r => (int)r["counterID"]).OrderBy(i => i));
            // The listing joins in the assigned user's name and the location's name.
            Assert.True(listed.Table.Columns.Contains("assignedToName") && listed.Table.Columns.Contains("locationName"));
            Assert.Contains(rc.GetCounters().Cast<DataRowView>(), r => (int)r["counterID"] == second);

            Assert.Equal(1, rc.DeleteCounter(id));
            // A second delete finds no row and returns 0.
            Assert.Equal(0, rc.DeleteCounter(id));
            Assert.Null(rc.GetCounter(id));
            // Writing the deleted counter again returns 0, so an update of a missing row inserts
            // nothing.
            Assert.Equal(0, rc.WriteCounter(counter));
        }
    }
}
