/*
 * Calls RBase directly with ParamHash parameters and the prepared RVISITOR statements, checking
 * what the database layer hands back. It covers the identity value and affected-row count from
 * inserts, typed column values from a parameterized select, and a database error surfacing to the
 * caller. Visitor builds the full parameter set for one insert. Each test passes a unique badge so
 * its rows don't collide with rows from other tests.
 */
using System;
using System.Data;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using Xunit;
using SQL = GalsaRel.LobbyCentral.AppServer.Remoting.Database.TableSchema.PREPARED_STATEMENTS;

namespace LobbyCentral.Tests
{
    /// <summary>
    /// The database path of the code (RBase over DBFactory and SqlClient) against the SQL Server
    /// stand-in, with the code's own SQL.
    /// </summary>
    public class SqlServerStandInTests : DbTest
    {
        /// <summary>
        /// Whole seconds only, so the DATETIME round trip can be compared exactly with
        /// Assert.Equal.
        /// </summary>
        private static readonly DateTime Visit = new DateTime(2024, 3, 4, 9, 30, 0);

        private static ParamHash Visitor(string badge)
        {
            var p = new ParamHash();
            // Every integer key, status and user parameter simply gets 1.
            foreach (var name in new[] { "@locationID", "@customerID", "@status", "@hostEmployee", "@hostStatus", "@createdBy" })
                p.Add(name, 1, DbType.Int32);
            foreach (var name in new[] { "@visitDate", "@timeIn", "@timeSeen", "@timeOut", "@scheduledDateTime" })
                p.Add(name, Visit, DbType.DateTime);
            p.Add("@visitReason", "meeting", DbType.String);
            // isPrivate is sent as Int32 1, and the read test expects it back as a bool true.
            p.Add("@isPrivate", 1, DbType.Int32);
            p.Add("@imageData", new byte[] { 1, 2, 3 }, DbType.Binary);
            p.Add("@badgeNumber", badge, DbType.String);
            return p;
        }

        [Fact]
        public void WriteReturnsIdentityAndRowCount()
        {
            int recs;
            // The out overload reports affected rows, which must be 1 for one insert. The identity
            // comes back as object, hence Convert.ToInt32 below.
            object first = new RBase().WriteSingleRow(Visitor(Unique("B")), SQL.RVISITOR.INSERT, out recs);
            object second = new RBase().WriteSingleRow(Visitor(Unique("B")), SQL.RVISITOR.INSERT);
            Assert.Equal(1, recs);
            // Identity values must grow with each insert.
            Assert.True(Convert.ToInt32(second) > Convert.ToInt32(first));
        }

        [Fact]
        public void ParameterizedReadGivesTypedColumns()
        {
            string badge = Unique("B");
            int id = Convert.ToInt32(new RBase().WriteSingleRow(Visitor(badge), SQL.RVISITOR.INSERT));
            var p = new ParamHash();
            p.Add("@visitorID", id, DbType.Int32);
            // GetRows returns a DataSet, and the select by visitorID should yield a single row in
            // its first table.
            DataRow row = new RBase().GetRows(p, SQL.RVISITOR.SELECT).Tables[0].Rows[0];
            Assert.Equal(id, (int)row["visitorID"]);
            Assert.Equal(Visit, (DateTime)row["visitDate"]);
            Assert.Equal(badge, (string)row["badgeNumber"]);
            Assert.True((bool)row["isPrivate"]);
            Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])row["imageData"]);
        }

        [Fact]
        public void ErrorInSqlReachesTheCaller()
        {
            // Assert.Throws<Exception> demands exactly System.Exception, not a subclass. The table
            // name in the message is matched ignoring case.
            var e = Assert.Throws<Exception>(() => new RBase().GetRows("SELECT * FROM tblNoSuchTable"));
            Assert.Contains("tblnosuchtable", e.Message, StringComparison.OrdinalIgnoreCase);
        }
    }
}
