/*
 * Checks the DataTools and JSONHelper helpers on in-memory tables and values, with no database
 * involved. It covers typed reads from row views and what they give back for DBNull, copying a
 * filtered and sorted DataView into a new table, parsing enum names and numeric strings, and a
 * JSON round trip of a nested card profile.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.Utils.Data;
using Xunit;

namespace LobbyCentral.Tests
{
    public class DataUtilsTests
    {
        [Fact]
        public void ViewRowsReadAsTypedValuesWithDefaults()
        {
            DataTable t = new DataTable();
            t.Columns.Add("name", typeof(string));
            t.Columns.Add("born", typeof(DateTime));
            t.Columns.Add("count", typeof(long));
            t.Rows.Add("Ann", new DateTime(2020, 5, 1, 9, 30, 0), 7L);
            // An all-DBNull row, so the reads below can show what each reader returns when the
            // column holds no value.
            t.Rows.Add(DBNull.Value, DBNull.Value, DBNull.Value);
            DataRowView full = t.DefaultView[0], empty = t.DefaultView[1];

            Assert.Equal("Ann", DataTools.GetDataRowString(full, "name"));
            Assert.Equal(new DateTime(2020, 5, 1, 9, 30, 0), DataTools.GetDataRowDate(full, "born"));
            // The column is long but the read asks for int, so the stored 7L comes back as the int
            // 7, both as int and as int?.
            Assert.Equal(7, DataTools.GetDataRowForType<int>(full, "count"));
            Assert.Equal(7, DataTools.GetDataRowForType<int?>(full, "count"));
            Assert.Equal("", DataTools.GetDataRowString(empty, "name"));
            // A DBNull date falls back to a fixed default date, and a DBNull string to an empty
            // string, instead of throwing.
            Assert.Equal(new DateTime(1900, 1, 1), DataTools.GetDataRowDate(empty, "born"));
            // For the nullable type DBNull gives null, and for plain int it gives 0.
            Assert.Null(DataTools.GetDataRowForType<int?>(empty, "count"));
            Assert.Equal(0, DataTools.GetDataRowForType<int>(empty, "count"));
            Assert.Equal("", DataTools.ConvertNullString(null));
            // An unknown column is not defaulted the way DBNull is; the read throws.
            Assert.ThrowsAny<Exception>(() => DataTools.GetDataRowString(full, "missing"));
        }

        [Fact]
        public void CreateTableCopiesTheViewsRowsInViewOrder()
        {
            DataTable t = new DataTable();
            t.Columns.Add("id", typeof(int));
            t.Columns.Add("name", typeof(string));
            t.Rows.Add(1, "b");
            t.Rows.Add(2, "c");
            t.Rows.Add(3, "a");
            DataView view = new DataView(t, "id > 1", "name", DataViewRowState.CurrentRows);
            t.Rows.Add(4, "aa");   // a change made after the view was built shows in the copy

            // Sorting by name gives a, aa, c, so the ids come out as 3, 4, 2 instead of in
            // insertion order, and id 1 fails the filter.
            DataTable copy = DataTools.CreateTable(view);
            Assert.Equal(new[] { "a", "aa", "c" }, copy.Rows.Cast<DataRow>().Select(r => (string)r["name"]));
            Assert.Equal(new[] { 3, 4, 2 }, copy.Rows.Cast<DataRow>().Select(r => (int)r["id"]));
            Assert.Throws<ArgumentNullException>(() => DataTools.CreateTable(null));
        }

        [Fact]
        public void EnumNamesAndJsonConvert()
        {
            // Names match case-sensitively, so "lunch" throws. A numeric string such as "2" is
            // read as the underlying value, and null yields LoggedOut instead of an exception.
            Assert.Equal(LoginStatus.Lunch, DataTools.GetEnumeratorByValue<LoginStatus>("Lunch"));
            Assert.Equal(LoginStatus.InService, DataTools.GetEnumeratorByValue<LoginStatus>("2"));
            Assert.Equal(LoginStatus.LoggedOut, DataTools.GetEnumeratorByValue<LoginStatus>(null));
            Assert.ThrowsAny<Exception>(() => DataTools.GetEnumeratorByValue<LoginStatus>("lunch"));

            CardProfile profile = new CardProfile { Name = "Visa", Delimiter = "^", FieldJoins = new List<string> { "/" },
                CardFields = new List<CardField> { new CardField { Type = FieldType.LastName, Index = 2, Data = "DOE" } } };
            string json = JSONHelper.SerializeToJSON(profile);
            CardProfile back = JSONHelper.DeserializeFromJSON<CardProfile>(json);
            Assert.Equal("Visa", back.Name);
            Assert.Equal("/", back.FieldJoins.Single());
            Assert.Equal(FieldType.LastName, back.CardFields[0].Type);
            Assert.Equal("DOE", back.CardFields[0].Data);
            // A null object serializes to null, not to a JSON literal, and text that is not JSON
            // makes deserialization throw.
            Assert.Null(JSONHelper.SerializeToJSON(null));
            Assert.ThrowsAny<Exception>(() => JSONHelper.DeserializeFromJSON<CardProfile>("not json"));
        }
    }
}
