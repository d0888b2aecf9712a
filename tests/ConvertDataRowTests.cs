/*
 * Pins down how ConvertDataRow reads DataRow and DataRowView values. DBNull maps to an empty
 * string, a fixed default date and zero. Enums parse from a name or a number, and failures surface
 * as a plain Exception whose message names the failing method.
 */
using System;
using System.Data;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral;
using Xunit;

namespace LobbyCentral.Tests
{
    public class ConvertDataRowTests
    {
        private static DataRow Row(object value)
        {
            var table = new DataTable();
            // An object-typed column lets one helper hold DBNull, strings and numbers alike.
            table.Columns.Add("col", typeof(object));
            table.Rows.Add(value);
            return table.Rows[0];
        }

        [Fact]
        public void DBNullGivesEmptyTextFirstOf1900AndZero()
        {
            var row = Row(DBNull.Value);
            Assert.Equal("", ConvertDataRow.ToString(row, "col"));
            Assert.Equal(new DateTime(1900, 1, 1), ConvertDataRow.ToDate(row, "col"));
            Assert.Equal(0, ConvertDataRow.ToInt(row, "col"));
            // The DataRowView overload reads the same row through the table's default view and
            // gives the same default date.
            Assert.Equal(new DateTime(1900, 1, 1), ConvertDataRow.ToDate(row.Table.DefaultView[0], "col"));
        }

        [Fact]
        public void EnumsParseFromNameOrNumber()
        {
            Assert.Equal(UserStatusType.Active, ConvertDataRow.ToType<UserStatusType>(Row("Active"), "col"));
            // The number 0 maps to Inactive.
            Assert.Equal(UserStatusType.Inactive, ConvertDataRow.ToType<UserStatusType>(Row(0), "col"));
        }

        [Fact]
        public void FailureIsWrappedNamingTheMethod()
        {
            var ex = Assert.Throws<Exception>(() => ConvertDataRow.ToInt(Row("not a number"), "col"));
            Assert.Contains("GalsaRel.DatabaseManager.ConvertDataRow.ToInt", ex.Message);
            // A missing column fails inside ToType, so ToString goes through it.
            ex = Assert.Throws<Exception>(() => ConvertDataRow.ToString(Row(1), "missing"));
            Assert.Contains("ToType", ex.Message);
        }
    }
}
