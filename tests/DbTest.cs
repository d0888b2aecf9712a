using System;
using GalsaRel.DatabaseManager;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LobbyCentral.Tests
{
    /// <summary>
    /// Base of the tests that use the database: points DBFactory at the SQL Server stand-in that
    /// ./test.sh starts (or at LC_CONNECTION), the way the broker and the remoting host set it.
    /// </summary>
    public abstract class DbTest
    {
        public static readonly string Connection = Environment.GetEnvironmentVariable("LC_CONNECTION")
            ?? "Data Source=127.0.0.1,14330;trusted_connection=false;database=lobbycentral;UID=sa;PWD=sa";

        /// <summary>For IDs and days that other test runs are unlikely to have used.</summary>
        protected static readonly Random Rnd = new Random();

        protected DbTest()
        {
            DBFactory.ConnectionString = Connection;
        }

        /// <summary>A name no other test run has used, for rows a test writes.</summary>
        protected static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }
    }
}
