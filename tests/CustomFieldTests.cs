/*
 * Exercises RCustomField: field definitions tied to a screen type, and per-record values keyed by
 * field ID and a relation ID. The field write reports only success, so NewField follows a client's
 * order: write the field, then find its ID by name in that screen's list. A second value for the
 * same field and record replaces the first. Deleting a record's values treats Customer-screen
 * fields separately from all others.
 */
using System;
using System.Data;
using System.Linq;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using Xunit;

namespace LobbyCentral.Tests
{
    public class CustomFieldTests : DbTest
    {
        /// <summary>Writes a field and finds its new ID in the screen's list, as a client does.</summary>
        private static int NewField(RCustomField cf, string name, ScreenTypeID screen)
        {
            var field = new CustomFieldDS { FieldName = name, ScreenID = screen, Enabled = true, FieldType = CustomFieldType.DropDown };
            // FieldValue holds the drop-down's comma-separated choices and the ShowInService flag.
            field.FieldValue.FieldValues = "Gold,Silver";
            field.FieldValue.ShowInService = true;
            Assert.True(cf.WriteCustomField(field));
            // Single requires the name to appear once on that screen, which a fresh Unique name
            // gives.
            return cf.GetFields(screen).Tables[0].Rows.Cast<DataRow>().Where(r => (string)r["fieldName"] == name).Select(r => (int)r["fieldID"]).Single();
        }

        [Fact]
        public void FieldsAndValuesWriteReadListDelete()
        {
            var cf = new RCustomField();
            string name = Unique("Tier");
            int id = NewField(cf, name, ScreenTypeID.Customer);

            CustomFieldDS field = cf.GetField(id);
            Assert.Equal(name, field.FieldName);
            Assert.Equal(ScreenTypeID.Customer, field.ScreenID);
            Assert.Equal(CustomFieldType.DropDown, field.FieldType);
            Assert.True(field.Enabled);
            Assert.False(field.IsRequired);
            Assert.Equal("Gold,Silver", field.FieldValue.FieldValues);
            Assert.True(field.FieldValue.ShowInService);

            field.IsRequired = true;
            field.FieldName = name + "x";
            Assert.True(cf.WriteCustomField(field));
            Assert.True(cf.GetField(id).IsRequired);
            Assert.Contains(cf.GetFields().Tables[0].Rows.Cast<DataRow>(), r => (int)r["fieldID"] == id && (string)r["fieldName"] == name + "x");
            // The field belongs to the Customer screen, so the KioskOnly list leaves it out.
            Assert.DoesNotContain(cf.GetFields(ScreenTypeID.KioskOnly).Tables[0].Rows.Cast<DataRow>(), r => (int)r["fieldID"] == id);

            int relation = Rnd.Next(1, int.MaxValue);
            Assert.True(cf.WriteCustomFieldValue(id, relation, "Gold"));
            // The second write for the same field and record replaces the first, leaving one row
            // holding Silver.
            Assert.True(cf.WriteCustomFieldValue(id, relation, "Silver"));
            string fieldName;
            // The out parameter also returns the field's current name, which here is the renamed
            // one.
            Assert.Equal("Silver", cf.GetFieldValue(relation, id, out fieldName));
            Assert.Equal(name + "x", fieldName);
            DataTable values = cf.GetFieldValues(relation).Tables[0];
            Assert.Equal("Silver", (string)values.Rows.Cast<DataRow>().Single()["fieldValue"]);

            Assert.True(cf.DeleteCustomFieldValue(id, relation));
            // Deleting a value that is already gone returns false.
            Assert.False(cf.DeleteCustomFieldValue(id, relation));
            // A missing value reads as an empty string, not null.
            Assert.Equal("", cf.GetFieldValue(relation, id, out fieldName));
            Assert.True(cf.DeleteCustomField(id));
            // After the field is deleted, GetField still returns an object, but with FieldID 0.
            Assert.Equal(0, cf.GetField(id).FieldID);
        }

        [Fact]
        public void DeleteValuesOfARecordSplitsCustomerScreenFromTheOthers()
        {
            var cf = new RCustomField();
            int customerField = NewField(cf, Unique("Cust"), ScreenTypeID.Customer);
            int kioskField = NewField(cf, Unique("Kiosk"), ScreenTypeID.KioskOnly);
            int relation = Rnd.Next(1, int.MaxValue);
            cf.WriteCustomFieldValue(customerField, relation, "c");
            cf.WriteCustomFieldValue(kioskField, relation, "k");

            // false removes the values of fields on screens other than Customer, leaving the
            // customer value c.
            Assert.True(cf.DeleteCustomFieldValues(false, relation));
            Assert.Equal(new[] { "c" }, cf.GetFieldValues(relation).Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["fieldValue"]));
            // true removes the Customer-screen values, which empties the record.
            Assert.True(cf.DeleteCustomFieldValues(true, relation));
            Assert.Empty(cf.GetFieldValues(relation).Tables[0].Rows.Cast<DataRow>());
        }
    }
}
