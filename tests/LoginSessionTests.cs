/*
 * Checks FSLoginSession against the database. A write for a client ID not yet stored inserts a
 * session, and a later write for the same ID only refreshes its time. Sessions can then be listed
 * by time, read and deleted.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using Xunit;

namespace LobbyCentral.Tests
{
    public class LoginSessionTests : DbTest
    {
        [Fact]
        public void SessionInsertOrUpdateListReadDelete()
        {
            FSLoginSession fs = new FSLoginSession();
            string client = Unique("c");
            fs.WriteSession(new LoginSessionDS { ClientID = client, UserID = 5, LocationID = 2 });
            LoginSessionDS first = fs.GetSessionUser(client);
            Assert.Equal(5, first.UserID);
            Assert.Equal(2, first.LocationID);

            // The pause makes the second write's time later than the first, which the assertion
            // below depends on.
            Thread.Sleep(50);
            fs.WriteSession(new LoginSessionDS { ClientID = client, UserID = 6, LocationID = 3 });   // known client: only the time moves
            LoginSessionDS second = fs.GetSessionUser(client);
            Assert.Equal(5, second.UserID);
            Assert.True(second.LoginDateTime > first.LoginDateTime);
            Assert.Single(fs.GetSessions(DateTime.Now.AddMinutes(1)).Cast<DataRowView>(), r => (string)r["clientID"] == client);
            // With the first login time as the bound, the refreshed session, which is now later
            // than that, is not listed.
            Assert.DoesNotContain(fs.GetSessions(first.LoginDateTime).Cast<DataRowView>(), r => (string)r["clientID"] == client);

            fs.DeleteSession(client);
            Assert.Null(fs.GetSessionUser(client));
        }
    }
}
