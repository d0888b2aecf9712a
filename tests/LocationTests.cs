/*
 * Covers RLocation and RLMQueue against the database: writing, reading, renaming and deleting a
 * location, finding it through a queue, and what lookups of unknown IDs return. NewLocation and
 * NewQueue are shared helpers that create rows under unique names.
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
    public class LocationTests : DbTest
    {
        /// <summary>Writes a location and finds its ID by name, as WriteLocation returns none.</summary>
        internal static int NewLocation(string name)
        {
            var rl = new RLocation();
            Assert.True(rl.WriteLocation(new LocationDS { LocationName = name, MaxWaitTime = 15, Status = 1, Timezone = -5, TimezoneID = "Eastern Standard Time" }));
            // Single() relies on the name being unique, which the callers ensure by building it
            // with Unique.
            return rl.GetLocations().Select().Where(r => r["locationName"].ToString() == name).Select(r => (int)r["locationID"]).Single();
        }

        internal static int NewQueue(int locationID, string name)
        {
            return new RLMQueue().WriteQueue(new LMQueueDS { QueueName = name, LocationID = locationID, QueueStatus = GeneralStatusType.Active });
        }

        [Fact]
        public void LocationWriteReadListByQueueInUseDelete()
        {
            var rl = new RLocation();
            string name = Unique("Loc");
            int id = NewLocation(name);
            LocationDS loc = rl.GetLocation(id);
            // Assert.Equal on object arrays compares boxed values, so MaxWaitTime must be given as
            // 15.0. It reads back as a double, and a boxed int 15 would not match.
            Assert.Equal(new object[] { id, name, 15.0, 1, -5, "Eastern Standard Time" },
                new object[] { loc.LocationID, loc.LocationName, loc.MaxWaitTime, loc.Status, loc.Timezone, loc.TimezoneID });

            loc.LocationName = name + "b";
            loc.Status = 0;
            Assert.True(rl.WriteLocation(loc));
            Assert.Equal(name + "b", rl.GetLocationName(id));
            Assert.Equal(0, rl.GetLocation(id).Status);

            int queueID = NewQueue(id, Unique("Q"));
            Assert.Equal(name + "b", rl.GetLocationByQueue(queueID).LocationName);
            // A location counts as in use while a queue points at it, and deleting the queue
            // clears that.
            Assert.True(rl.IsLocationInUse(id));
            Assert.True(new RLMQueue().DeleteQueue(queueID));
            Assert.False(rl.IsLocationInUse(id));

            Assert.True(rl.DeleteLocation(id));
            // After deletion, GetLocation returns an empty LocationDS with ID 0 rather than null.
            Assert.Equal(0, rl.GetLocation(id).LocationID);
            Assert.DoesNotContain(rl.GetLocations().Select(), r => (int)r["locationID"] == id);
        }

        [Fact]
        public void UnknownLocationOrQueueGivesEmptyResults()
        {
            var rl = new RLocation();
            Assert.Equal(0, rl.GetLocationByQueue(-1).LocationID);
            Assert.Null(rl.GetLocationName(-1));
            Assert.False(rl.DeleteLocation(-1));
            Assert.False(rl.IsLocationInUse(-1));
        }
    }
}
