/*
 * Keeps web-service login sessions in tblWSSession, one row per clientID, using parameterized SQL
 * run through the inherited RBase helpers. WriteSession inserts a new session or refreshes the
 * login time of an existing one. GetSessionUser maps a single row into a LoginSessionDS, or
 * returns null when none exists. GetSessions returns the rows logged in at or before a cutoff, and
 * DeleteSession removes a client's row.
 */
using GalsaRel.DatabaseManager;
using System;
using System.Data;
using System.Reflection;

namespace GalsaRel.LobbyCentral.AppServer.Remoting {
    /// <summary>
    /// Plain carrier for one tblWSSession row, as filled by GetSessionUser and read by
    /// WriteSession.
    /// </summary>
    public class LoginSessionDS {
        public string ClientID { get; set; }
        public int UserID { get; set; }
        public int LocationID { get; set; }
        public DateTime LoginDateTime { get; set; }
    }

    public class FSLoginSession : RBase {

        private readonly string INSERT_SESSION = "UPDATE tblWSSession SET loginDateTime=@loginDateTime WHERE clientID=@clientID IF" +
            " @@ROWCOUNT=0 INSERT INTO tblWSSession(clientID,userID,locationID,loginDateTime) VALUES(@clientID, @userID, @locationID, @loginDateTime)";

        private readonly string DELETE_SESSION = "DELETE FROM tblWSSession WHERE clientID=@clientID";

        private readonly string GET_SESSION_USER = "SELECT * FROM tblWSSession WHERE clientID=@clientID";

        private readonly string GET_SESSIONS = "SELECT * FROM tblWSSEssion WHERE loginDatetime <= @checkTime";

        public void WriteSession(LoginSessionDS ds) {
            try {
                ParamHash phash = new ParamHash();
                phash.Add("@clientID", ds.ClientID, DbType.String);
                phash.Add("@userID", ds.UserID, DbType.Int32);
                phash.Add("@locationID", ds.LocationID, DbType.Int32);
                // The stored time is the server's local DateTime.Now; ds.LoginDateTime is not
                // read.
                phash.Add("@loginDateTime", DateTime.Now, DbType.DateTime);
                int outId = 0;
                WriteSingleRow(phash, INSERT_SESSION, out outId);
            }
            catch (Exception e) {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }

        /// <summary>
        /// Returns the raw table view rather than LoginSessionDS objects, so callers read the
        /// columns by name.
        /// </summary>
        public DataView GetSessions(DateTime olderThan) {
            try {
                ParamHash phash = new ParamHash();
                phash.Add("@checkTime", olderThan, DbType.DateTime);
                return GetRows(phash, GET_SESSIONS).Tables[0].DefaultView;
            }
            catch (Exception e) {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }

        public LoginSessionDS GetSessionUser(string clientID) {
            try {
                LoginSessionDS ds = null;
                ParamHash phash = new ParamHash();
                phash.Add("@clientID", clientID, DbType.String);
                DataRow theRow = GetSingleRow(phash, GET_SESSION_USER);
                // When no row matches, ds stays null and null is returned instead of an exception.
                if(theRow != null) {
                    ds = new LoginSessionDS();
                    ds.ClientID = theRow["clientID"].ToString();
                    ds.UserID = Convert.ToInt32(theRow["userID"]);
                    ds.LocationID = Convert.ToInt32(theRow["locationID"]);
                    ds.LoginDateTime = Convert.ToDateTime(theRow["loginDateTime"]);
                }
                return ds;
            }
            catch (Exception e) {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }

        public void DeleteSession(string clientID) {
            try {
                ParamHash phash = new ParamHash();
                phash.Add("@clientID", clientID, DbType.String);
                DeleteSingleRow(phash, DELETE_SESSION);

            }
            catch (Exception e) {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }
    }
}
