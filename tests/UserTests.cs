/*
 * Exercises RUser with users bound to fresh locations and queues from the ServiceRequestTests
 * helpers. The first test writes a user, reads it back, and finds it by name, email, Windows
 * login, plain password and stored encrypted password. It then updates, lists and deletes the
 * user, deleting twice to check the second call. The second test sets login statuses at two
 * locations and reads them through every status listing. It then covers logging everyone out,
 * purging activity, permissions and assigned locations, and detecting an account in use once a
 * service request names the user as its creator.
 */
using System;
using System.Data;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using GalsaRel.Utils.Security;
using Xunit;

namespace LobbyCentral.Tests
{
    public class UserTests : DbTest
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own RUser.
        /// </summary>
        private readonly RUser ru = new RUser();

        /// <summary>
        /// One unique name feeds the username, last name, email and Windows login, so a lookup by
        /// any of them matches a single user. The password is stored already encrypted.
        /// </summary>
        private UserModel NewUser(int locationID)
        {
            string name = Unique("usr");
            return new UserModel { UserName = name, Password = Crypto.EncryptPassword("s3cret"), FirstName = "Una", LastName = name,
                LocationID = locationID, Email = name + "@x.test", WindowsLogin = "DOM\\" + name, PwdChangeDate = new DateTime(2024, 1, 2) };
        }

        [Fact]
        public void WriteReadFindListAndDeleteUser()
        {
            int loc = ServiceRequestTests.NewLocation();
            UserModel u = NewUser(loc);
            // These preference fields are expected to be stored as UserPref lookup rows keyed by
            // user ID. After the update, eight such rows must exist.
            u.PullIntervalInMS = 5000; u.ExpandWaitingList = true; u.MobileCarrier = "acme";
            int id = ru.WriteUser(u);
            Assert.True(id > 0);

            UserModel back = ru.GetUser(id);
            Assert.Equal(u.UserName, back.UserName);
            Assert.Equal(new DateTime(2024, 1, 2), back.PwdChangeDate);
            Assert.Equal(5000, back.PullIntervalInMS);
            Assert.True(back.ExpandWaitingList);
            Assert.Equal("acme", back.MobileCarrier);
            Assert.Equal(id, ru.GetUser(u.UserName).UserID);
            Assert.Equal(id, ru.GetUserByEmail(u.Email).UserID);
            Assert.Equal(id, ru.GetUserByWindowsLogin(u.WindowsLogin).UserID);
            // The two-argument overload matches the plain password. The three-argument call with
            // false matches the stored encrypted value. A wrong password gives a user with ID 0,
            // not null.
            Assert.Equal(id, ru.GetUser(u.UserName, "s3cret").UserID);
            Assert.Equal(id, ru.GetUser(u.UserName, u.Password, false).UserID);
            Assert.Equal(0, ru.GetUser(u.UserName, "wrong").UserID);

            back.FirstName = "Ula"; back.PullIntervalInMS = 7000;
            // Writing a user that has an ID returns that same ID and updates the row.
            Assert.Equal(id, ru.WriteUser(back));
            Assert.Equal(7000, ru.GetUser(id).PullIntervalInMS);
            Assert.Equal(8, new LookupTable().GetItems((int)LUTTableID.UserPref, id).Tables[0].Rows.Count);
            Assert.True(ru.IsUserExisting(u.UserName));
            // Both name calls must return first name, a space, then last name.
            Assert.Equal("Ula " + u.UserName, ru.GetUserFullname(id));
            Assert.Equal("Ula " + u.UserName, ru.GetUserName(id));

            Assert.Single(ru.FindUsers(u.UserName).Rows);
            // Listings cover every user in the database, so rows are filtered to this user ID.
            Assert.Single(ru.GetUsers(UserStatusType.Active).Select("userID = " + id));
            Assert.Single(ru.GetUsers(UserStatusType.All).Select("userID = " + id));
            Assert.Empty(ru.GetUsers(UserStatusType.Suspended).Select("userID = " + id));
            Assert.Single(ru.GetUsers().Select("userID = " + id));
            // The location is fresh, so exactly this one user belongs to it.
            Assert.Single(ru.GetUsers(loc).Rows);

            Assert.True(ru.DeleteUser(id));
            // A second delete finds no row and returns false.
            Assert.False(ru.DeleteUser(id));
            Assert.Equal(0, ru.GetUser(id).UserID);
        }

        [Fact]
        public void StatusPermissionsLocationsAndInUse()
        {
            int loc = ServiceRequestTests.NewLocation(), q = ServiceRequestTests.NewQueue(loc), other = ServiceRequestTests.NewLocation();
            int id = ru.WriteUser(NewUser(loc));
            // The queue link lets the queue-based status queries find this user.
            new RLMQueue().WriteUserQueue(id, q);
            DateTime at = new DateTime(2000, 1, 1, 9, 0, 0);

            Assert.True(ru.UpdateUserStatus(id, loc, LoginStatus.Available, at, 1));
            // A second update at the same location replaces the first, bringing the Lunch status
            // and its custom text.
            Assert.True(ru.UpdateUserStatus(id, loc, LoginStatus.Lunch, "lunch", at.AddMinutes(30), 1));
            // A different location adds a second status row, which is why the unfiltered listings
            // count 2 for this user.
            Assert.True(ru.UpdateUserStatus(id, other, LoginStatus.InService, 0));
            // One status row per user and location.
            DataTable status = ru.GetUserStatus(id, loc);
            Assert.Single(status.Rows);
            Assert.Equal((int)LoginStatus.Lunch, Convert.ToInt32(status.Rows[0]["statusID"]));
            Assert.Equal("lunch", status.Rows[0]["customStatus"]);
            Assert.Single(ru.GetUserStatuses(loc).Select("userID = " + id));
            Assert.Equal(2, ru.GetUserStatuses().Select("userID = " + id).Length);
            Assert.Single(ru.GetUserStatusByQueue(q, loc).Rows);
            // The location listing with true includes a loginStatus column carrying the latest
            // status.
            Assert.Equal((int)LoginStatus.Lunch, Convert.ToInt32(ru.GetUsers(loc, true).Rows[0]["loginStatus"]));
            Assert.Equal((int)LoginStatus.Lunch, Convert.ToInt32(ru.GetQueueUserWithLoginStatus(q).Rows[0]["loginStatus"]));
            Assert.Single(ru.GetLocationUsersWithLoginStatus(loc));
            Assert.Equal((int)LoginStatus.InService, Convert.ToInt32(ru.GetUsersWithLoginStatus(other)[0]["loginStatus"]));
            Assert.Equal(2, ru.GetUsersWithLoginStatus().Table.Select("userID = " + id).Length);

            // Logging everyone out leaves statusID 0 on the row for the other location.
            Assert.True(ru.LogoutAllUsers());
            Assert.Equal(0, Convert.ToInt32(ru.GetUserStatus(id, other).Rows[0]["statusID"]));
            // At least two activity rows must be removed for the time passed; rows from other data
            // in the shared database may add more.
            Assert.True(ru.DeleteUserActivity(at) >= 2);
            Assert.True(ru.DeleteUserStatus(id, loc));
            Assert.Empty(ru.GetUserStatus(id, loc).Rows);

            Assert.True(ru.AddUserPermission(id, PermissionType.CustomerMerge));
            Assert.Equal((int)PermissionType.CustomerMerge, Convert.ToInt32(ru.GetUserPermissions(id).Rows[0]["permissionID"]));
            Assert.True(ru.DeleteUserPermissions(id));
            Assert.Empty(ru.GetUserPermissions(id).Rows);

            // Only the user's own location counts as assigned; the second location used for status
            // does not.
            DataTable assigned = ru.GetAssignedLocations(id);
            Assert.Single(assigned.Rows);
            Assert.Equal(loc, Convert.ToInt32(assigned.Rows[0]["locationID"]));

            // The account reads as in use only after a service request with CreatedBy set to this
            // user is written.
            Assert.False(ru.IsUserAccountInUser(id));
            var sr = ServiceRequestTests.NewRequest(0, 0, RequestStatusType.Completed);
            sr.CreatedBy = id;
            new RServiceRequest().WriteRequest(sr, QueueType.Call, false, false, sr.TimeIn);
            Assert.True(ru.IsUserAccountInUser(id));
        }
    }
}
