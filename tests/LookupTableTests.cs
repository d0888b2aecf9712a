/*
 * Exercises LookupTable against the database: items are written, read back by id, by name and by
 * name plus type, updated, counted where other records use them, and deleted. Each test makes its
 * own items from unique names and ids. The first test must run its steps in order, because later
 * reads depend on earlier writes and the usage count depends on a service that points at the item.
 */
using System;
using System.Linq;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using Xunit;

namespace LobbyCentral.Tests
{
    public class LookupTableTests : DbTest
    {
        /// <summary>
        /// The first test writes every item under this table id and passes the same value to the
        /// lookups that take a LUTTableID.
        /// </summary>
        private const LUTTableID Category = LUTTableID.ServiceCategory;

        [Fact]
        public void ItemsWriteReadByNameAndTypeUsageDelete()
        {
            var lut = new LookupTable();
            int type = QueueTests.UniqueID();
            string name = Unique("Cat");
            int id = lut.WriteLUTToReturnID(new LookupTableModel { LutTableID = (int)Category, ItemName = name, ItemStatus = 1, ItemValue = "v",
                ItemTypeID = type, ExtDesc = "e", Data = new byte[] { 1, 2, 3 } });
            LookupTableModel item = lut.GetItem(id);
            Assert.Equal(new object[] { id, (int)Category, name, 1, "v", type, "e" },
                new object[] { item.LutItemID, item.LutTableID, item.ItemName, item.ItemStatus, item.ItemValue, item.ItemTypeID, item.ExtDesc });
            Assert.Equal(new byte[] { 1, 2, 3 }, item.Data);
            // A lookup with the name in upper case still finds the item, so matching by name
            // ignores case.
            Assert.Equal(id, lut.GetItem(Category, name.ToUpper()).LutItemID);
            Assert.Equal(id, lut.GetItem((int)Category, name, type).LutItemID);
            // A miss returns a model whose LutItemID is 0 rather than null; here the type is off
            // by one.
            Assert.Equal(0, lut.GetItem((int)Category, name, type + 1).LutItemID);
            Assert.Equal(name, lut.GetItemName(id));

            item.ItemValue = "w";
            // Setting Data to null and saving clears the stored bytes, as the read after the write
            // shows.
            item.Data = null;
            Assert.True(lut.WriteLUTItem(item));
            Assert.Equal("w", lut.GetItem(id).ItemValue);
            Assert.Null(lut.GetItem(id).Data);
            Assert.True(lut.WriteLUTItem(new LookupTableModel { LutTableID = (int)Category, ItemName = name + "2", ItemTypeID = type }));
            // DataTable.Select with an empty filter and an "itemName" sort orders the rows
            // ascending, so name comes before name + "2", which only adds one character.
            Assert.Equal(new[] { name, name + "2" }, lut.GetItems(Category, type).Tables[0].Select("", "itemName").Select(r => r["itemName"].ToString()));
            Assert.Contains(lut.GetItems(Category).Tables[0].Select(), r => (int)r["lutID"] == id);

            var rs = new RService();
            int svc = rs.WriteService(new ServiceDS { ServiceName = Unique("Svc"), CategoryID = id });
            // The service takes the item as its CategoryID, which raises the item's usage count
            // from 0 to 1; deleting the service brings it back to 0.
            Assert.Equal(1, lut.ItemUsageCount(id, Category));
            rs.DeleteService(svc);
            Assert.Equal(0, lut.ItemUsageCount(id, Category));

            Assert.True(lut.DeleteLUTItem(id));
            Assert.Equal(0, lut.GetItem(id).LutItemID);
            Assert.Equal("", lut.GetItemName(id));
            // Only the second item is left with this type, so deleting by type reports one row.
            Assert.Equal(1, lut.DeleteByItemTypeID(type, Category));
            Assert.Empty(lut.GetItems(Category, type).Tables[0].Rows);
        }

        [Fact]
        public void SpecialNeedsUsageMatchesWholeIDsInTheList()
        {
            var lut = new LookupTable();
            int id = lut.WriteLUTToReturnID(new LookupTableModel { LutTableID = (int)LUTTableID.SpecialNeeds, ItemName = Unique("Need") });
            string s = id.ToString();
            var rs = new RServiceRequest();
            // Taking id 42 as an example, the lists hold it first, in the middle, last and alone,
            // and the fifth holds 142 and 420, which contain the digits but not the whole id; the
            // expected count of 4 shows that those entries do not match.
            var reqs = new[] { new[] { "3", s, "9" }, new[] { s, "9" }, new[] { "3", s }, new[] { s }, new[] { "1" + s, s + "0" } }
                .Select(needs => rs.WriteRequest(new ServiceRequestDS { Status = RequestStatusType.Appointment, Note = "", SpecialNeeds = needs,
                    DateCreated = DateTime.Now, TimeIn = DateTime.Now, ScheduledDate = DateTime.Now })).ToList();
            // Cleanup runs in finally, so a failed assert still removes the five requests and the
            // item.
            try
            {
                Assert.Equal(4, lut.ItemUsageCount(id, LUTTableID.SpecialNeeds));
            }
            finally
            {
                reqs.ForEach(r => rs.DeleteRequest(r));
                lut.DeleteLUTItem(id);
            }
        }

        [Fact]
        public void UsageOfUnusedItemIsZeroInEveryTable()
        {
            var lut = new LookupTable();
            // This id is a fresh random number that no item was written for, so each listed table
            // kind must report zero uses.
            int id = QueueTests.UniqueID();
            foreach (LUTTableID t in new[] { LUTTableID.AccountTypeCode, LUTTableID.CrossSell, LUTTableID.MobileProviders,
                LUTTableID.UnavailableReasonCodes, LUTTableID.RequiredRequestFields })
                Assert.Equal(0, lut.ItemUsageCount(id, t));
        }
    }
}
