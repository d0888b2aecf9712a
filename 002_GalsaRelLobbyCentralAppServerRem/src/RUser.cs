/*
 * Reads and writes user accounts, per-location login status, permissions, activity audit rows and
 * per-user preferences in the database. Each method builds a ParamHash of typed parameters and
 * passes it, with SQL text, to the base-class helpers GetSingleRow, GetRows, WriteSingleRow or
 * DeleteSingleRow. The public GetUser overloads all lead to one private overload. It picks a WHERE
 * clause by which argument is filled, copies the row into a UserModel, unpacks the JSON held in
 * the mobileCarrier column and applies preference rows from the UserPref lookup table. WriteUser
 * is the reverse: it writes the same columns, the same JSON and the same preference keys.
 * UpdateUserStatus deletes and then re-inserts a user's tblUserStatus row and can add an audit row
 * to tblUserActivity. Most methods wrap any failure in a new Exception whose message is prefixed
 * with the class and method name.
 */
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using GalsaRel.LobbyCentral.AppServer.Remoting.Database;
using GalsaRel.Utils.Security;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web.Script.Serialization;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Declares no fields of its own. Each call builds its own ParamHash and SQL text and uses what
    /// RBase supplies, such as PrimaryConnect and the log, so calls share no per-user state through
    /// this class.
    /// </summary>
    public class RUser : RBase
    {
        #region Constructors/Destructors

        #endregion

        #region Public Methods
        /// <summary>
        /// Builds a display name from the UserModel returned by GetUser(int). For FirstName "First"
        /// and LastName "Last" the result is "First Last".
        /// </summary>
        public string GetUserFullname(int userID)
        {
            try
            {
                // Fetch User
                string retVal = "";
                
                // Goes through GetUser(int), which selects by userID when it is above zero and
                // also reads the user's UserPref lookup rows, so this does more work than a single
                // name query.
                UserModel user = GetUser(userID);
                if (user != null)
                {
                    // The single space between the two placeholders is always present, so an empty
                    // last name still leaves a trailing space.
                    retVal = string.Format("{0} {1}", user.FirstName, user.LastName);
                }

                // Return Value
                return retVal;
            }
            catch (Exception ex)
            {
                // Rethrows a new Exception whose message is the declaring type's full name, a dot,
                // the method name, a colon and the caught message, e.g.
                // "GalsaRel.LobbyCentral.AppServer.Remoting.RUser.GetUserFullname: " followed by
                // the original text. Only the message text of the caught exception is carried
                // over.
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Reports whether any tblUser row has exactly this username. The comparison runs in the
        /// database, so its case rules follow the column's collation.
        /// </summary>
        public bool IsUserExisting(string username)
        {
            try
            {
                // Init May Return Value
                bool retVal = false;

                // Build Parameter List
                ParamHash paramHash = new ParamHash();

                // load the SQL statement
                string strSqlStmt = "SELECT * FROM tblUser WHERE username=@username";

                // add username Parameter
                paramHash.Add("@username", username, DbType.String);

                // Fetch Database Data
                DataRow dataRow = GetSingleRow(paramHash, strSqlStmt);

                //  Verify that data return
                if (dataRow != null)
                {
                    // The result turns true only when GetSingleRow hands back a row. A null row
                    // leaves it false.
                    retVal = true;
                }

                // Return Value
                return retVal;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Reports whether the user appears as createdBy on at least one tblRequest row, by
        /// counting non-null requestID values for that creator.
        /// </summary>
        public bool IsUserAccountInUser(int userID)
        {
            try
            {
                //init retVal
                bool retVal = false;

                // Build Parameter List
                ParamHash paramHash = new ParamHash();

                // load the SQL statement
                string strSqlStmt = "SELECT COUNT(requestID) as TOTAL_RECORDS FROM tblRequest WHERE createdBy=@userID";

                // add userID Parameter
                paramHash.Add("@userID", userID, DbType.Int32);

                // Fetch Database Data
                DataRow dataRow = GetSingleRow(paramHash, strSqlStmt);
                // Stays 0 if no row comes back, which makes the method answer false.
                int totalRecords = 0;

                //  Verify that data return
                if (dataRow != null)
                {
                    // Read record count
                    totalRecords = Convert.ToInt32(dataRow["TOTAL_RECORDS"]);
                }

                // A COUNT without GROUP BY returns one row even when nothing matches. A user with
                // 3 requests gives TOTAL_RECORDS 3 and true; a user with none gives 0 and false.
                if (totalRecords > 0)
                {
                    retVal = true;
                }

                // Return Value
                return retVal;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Looks up by username and password. The private four-argument overload it calls sets
        /// encryptPassword to true, so the password goes through Crypto.EncryptPassword before the
        /// comparison.
        /// </summary>
        public UserModel GetUser(string username, string password)
        {
            return GetUser(0, username, password, "");
        }

        /// <summary>
        /// Same lookup, but the caller decides whether Crypto.EncryptPassword is applied. Passing
        /// false compares the given string unchanged with the password column.
        /// </summary>
        public UserModel GetUser(string username, string password, bool encryptPassword)
        {
            return GetUser(0, username, password, "", encryptPassword, "");
        }



        /// <summary>
        /// Looks up by ID. With username, password and email all empty, the private overload
        /// reaches its userID branch when userID is above 0.
        /// </summary>
        public UserModel GetUser(int userID)
        {
            return GetUser(userID, "", "", "");
        }

        /// <summary>
        /// Email has the highest priority in the private overload. This is the only public path
        /// that passes a non-empty email and so reaches the prepared GET_USER_BY_EMAIL statement.
        /// </summary>
        public UserModel GetUserByEmail(string email)
        {
            return GetUser(0, "", "", "", false, email);
        }

        /// <summary>
        /// Username-only lookup. Because password is empty, the username-and-password branch is
        /// skipped; userID is 0 and windowsLogin is empty, so the final else branch selects by
        /// username alone.
        /// </summary>
        public UserModel GetUser(string username)
        {
            return GetUser(0, username, "", "");
        }

        /// <summary>
        /// Selects by windowsLogin. That branch is reached because email, username and password are
        /// empty and userID is 0.
        /// </summary>
        public UserModel GetUserByWindowsLogin(string windowsLogin)
        {
            return GetUser(0, "", "", windowsLogin);
        }

        /// <summary>
        /// Fills the two trailing arguments with encryptPassword true and no email.
        /// </summary>
        private UserModel GetUser(int userID, string username, string password, string windowsLogin)
        {
            return GetUser(userID, username, password, windowsLogin, true, "");
        }
        /// <summary>
        /// Chooses one lookup in priority order: a non-empty email, then username with password,
        /// then a userID above 0, then a non-empty windowsLogin, else username alone. A matched row
        /// is copied into a new UserModel, the mobileCarrier column is split into carrier and
        /// working hours, and UserPref lookup rows are applied as preferences. When no row matches,
        /// the newly constructed UserModel is returned unchanged.
        /// </summary>
        private UserModel GetUser(int userID, string username, string password, string windowsLogin, bool encryptPassword, string email)
        {
            try
            {
                // retVal
                UserModel userDS = new UserModel();

                DBFactory dbFactory = new DBFactory();
                ParamHash paramHash = new ParamHash();

                // load the SQL statement
                string strSqlStmt = "";

                // IsNullOrEmpty treats null and "" alike, so a null email falls through to the
                // later branches.
                if (!String.IsNullOrEmpty(email))
                {
                    strSqlStmt = TableSchema.PREPARED_STATEMENTS.RUSER.GET_USER_BY_EMAIL;
                    paramHash.Add("@email", email, DbType.String);
                }
                else if (!String.IsNullOrEmpty(username) && !String.IsNullOrEmpty(password))
                {
                    // Username and password must both be non-empty. If either one is empty, this
                    // branch is skipped even though the other was given.
                    strSqlStmt = "SELECT * FROM tblUser WHERE username=@username AND password=@password";
                    paramHash.Add("@username", username, DbType.String);
                    if (encryptPassword)
                    {
                        log.DebugFormat("Encrypting password");
                        // The transformed value is bound to @password, so the database compares
                        // the stored column against Crypto.EncryptPassword's output, not the text
                        // the caller passed.
                        paramHash.Add("@password", Crypto.EncryptPassword(password), DbType.String);
                    }
                    else
                    {
                        // Binds the caller's string unchanged, for callers that already hold the
                        // value in its stored form.
                        paramHash.Add("@password", password, DbType.String);
                    }

                }
                else if (userID > 0)
                {
                    // Reached only when email is empty and username or password is empty. A userID
                    // of 0 or below skips it.
                    strSqlStmt = "SELECT * FROM tblUser WHERE userID=@userID";

                    // add userID Parameter
                    paramHash.Add("@userID", userID, DbType.Int32);
                }
                else if (!windowsLogin.Equals(""))
                {
                    // windowsLogin must not be null here because Equals is called on it. Every
                    // caller in this class passes a string and uses "" to mean not given.
                    strSqlStmt = "SELECT * FROM tblUser WHERE windowsLogin=@windowsLogin";

                    // add windowsLogin Parameter
                    paramHash.Add("@windowsLogin", windowsLogin, DbType.String);
                }
                else
                {
                    // Fallback branch. It binds username whatever its value, so a call with every
                    // criterion empty still runs a query.
                    strSqlStmt = "SELECT * FROM tblUser WHERE username=@username";
                    paramHash.Add("@username", username, DbType.String);
                }

                // Fetch Database Data
                DataRow dataRow = GetSingleRow(paramHash, strSqlStmt);

                //  Verify that data return
                if (dataRow != null)
                {
                    // includes DataSet Into DataStruct
                    userDS.UserID = (int)dataRow["userID"];
                    // userID and locationID are unboxed with direct casts, which need Int32 values
                    // and throw on DBNull. The string columns go through ToString, which turns
                    // DBNull into an empty string.
                    userDS.UserName = dataRow["userName"].ToString();
                    userDS.FirstName = dataRow["firstName"].ToString();
                    userDS.LastName = dataRow["lastName"].ToString();
                    // Enum.Parse accepts a member name or a numeric string, so a stored "1" maps
                    // to the value 1. An empty or unknown name throws, and the catch below wraps
                    // the error.
                    userDS.Status = (UserStatusType)Enum.Parse(typeof(UserStatusType), dataRow["status"].ToString());
                    userDS.Password = dataRow["password"].ToString();
                    userDS.LocationID = (int)dataRow["locationID"];
                    // A direct cast, so pwdChangeDate must hold a non-null datetime or the whole
                    // lookup fails.
                    userDS.PwdChangeDate = (DateTime)dataRow["pwdChangeDate"];
                    // Parsed the same way as status, from the column's text form.
                    userDS.UserLevel = (UserLevelType)Enum.Parse(typeof(UserLevelType), dataRow["userLevel"].ToString());
                    userDS.WindowsLogin = dataRow["windowsLogin"].ToString();
                    userDS.Email = dataRow["email"].ToString();
                    userDS.CurrentSessionID = dataRow["currentSessionID"].ToString();
                    userDS.SecurityQuestion = dataRow["securityQuestion"].ToString();
                    userDS.SecurityAnswer = dataRow["securityAnswer"].ToString();
                    userDS.MobileNumber = dataRow["mobileNumber"].ToString();
                    // The mobileCarrier column holds either a bare carrier value or the JSON
                    // object that WriteUser writes, carrying MobileCarrier and WorkingHours.
                    string serializedData = dataRow["mobileCarrier"].ToString();

                    // Check to see if this is JSON data or just the carrier value
                    if (IsJSON(serializedData))
                    {
                        JavaScriptSerializer serializer = new JavaScriptSerializer();
                        // Deserializes the JSON into ExtendedUserDataModel. Only the carrier and
                        // the working hours are taken from it.
                        ExtendedUserDataModel mEUser = serializer.Deserialize<ExtendedUserDataModel>(serializedData);
                        userDS.MobileCarrier = mEUser.MobileCarrier;

                        // WorkingHours can come back null from the deserialized model, so the
                        // default schedule is used in that case.
                        if (mEUser.WorkingHours == null)
                        {
                            userDS.WorkingHours = GetDefaultWorkingHours();
                        }
                        else
                        {
                            userDS.WorkingHours = mEUser.WorkingHours;
                        }
                    }
                    else
                    {
                        // Content that is not JSON is taken as the carrier value itself, and the
                        // user gets the default schedule from GetDefaultWorkingHours.
                        userDS.MobileCarrier = serializedData;
                        userDS.WorkingHours = GetDefaultWorkingHours();
                    }
                     
                    #region Extended User Details (We store these details in the VALUES column of systemOption table)

                    /*
                    Extended User Details
                    checkinsoundfile
                    overduesoundfile
                    notificationMethod
                    pullinterval
                    expandwaitinglist
                    showallinservice
                    notificationplugin
                    hidefromassignlists
                     */
                    LookupTable lutTable = new LookupTable();
                    // The lookup object gets this instance's PrimaryConnect, so the preference
                    // rows are read through the same connection setting as the user row.
                    lutTable.PrimaryConnect = this.PrimaryConnect;
                    // Reads the UserPref lookup items keyed by the user's ID. Only the first table
                    // of the returned DataSet is used, through its DefaultView.
                    DataView dv = lutTable.GetItems((int)LUTTableID.UserPref, userDS.UserID).Tables[0].DefaultView;

                    foreach (DataRowView drv in dv)
                    {
                        // itemValue stays an object so that each case below can convert it to the
                        // type its property needs.
                        Object val = drv["itemValue"];
                          String detail = drv["extDesc"].ToString();

                        // A string switch compares ordinally and with case, so each case must
                        // match the exact itemName that WriteUser passes to SetSystemOption, e.g.
                        // "pullInterval", not "pullinterval". Rows with any other name are ignored
                        // and leave the model's own values.
                        switch (drv["itemName"].ToString())
                        {
                            case "checkinsoundfile":
                               
                                {
                                    // Trim removes leading and trailing whitespace from the stored
                                    // file value.
                                    userDS.CheckInSoundFile = val.ToString().Trim();
                                    break;
                                }
                            case "overduesoundfile":
                                
                                {
                                    userDS.OverdueSoundFile = val.ToString().Trim();
                                    break;
                                }
                            case "notificationMethod":
                                
                                {
                                    // Convert.ToInt32 parses a numeric string such as "2" into 2.
                                    // Non-numeric text throws and aborts the whole GetUser call
                                    // through the catch.
                                    userDS.NotificationMethod = Convert.ToInt32(val);
                                    break;
                                }
                            case "pullInterval":
                                
                                {
                                    // Stored as the text of an int, e.g. "5000" becomes 5000.
                                    userDS.PullIntervalInMS = Convert.ToInt32(val);
                                    break;
                                }
                            case "expandWaitingList":
                                
                                {
                                    // WriteUser stores bool.ToString(), i.e. "True" or "False",
                                    // and Convert.ToBoolean parses those back. Other text, such as
                                    // "1", throws.
                                    userDS.ExpandWaitingList = Convert.ToBoolean(val);
                                    break;
                                }
                            case "showAllInService":
                                
                                {
                                    userDS.ShowAllInServiceRequests = Convert.ToBoolean(val);
                                    break;
                                }
                            case "notificationPlugin":
                                
                                {
                                    userDS.NotificationPlugIn = Convert.ToInt32(val);
                                    break;
                                }
                            case "hideFromAssignLists":
                                
                                {
                                    userDS.HideFromAssignmentLists = Convert.ToBoolean(val);
                                    break;
                                }

                        }
                    }
                    #endregion

                    
                }
                

                // Return Value
                return userDS;
            }
            catch (Exception ex)
            {
                // Wraps any failure in the lookup, mapping or preference parsing in one message
                // that names GetUser.
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Finds users whose username, first name or last name contains searchString. Each row also
        /// carries the home locationName and the newest activityTimestamp from tblUserStatus, or
        /// null if the user has no status row.
        /// </summary>
        public DataTable FindUsers(string searchString)
        {
            try
            {
                DataTable dtUsers = new DataTable();

                // Build Parameter List
                ParamHash paramHash = new ParamHash();

                // load the SQL statement
                string strSqlStmt = "SELECT U.*, L.locationName, (SELECT TOP 1 activityTimestamp FROM tblUserStatus WHERE userID=U.userID ORDER BY activityTimestamp DESC) AS activityTimestamp FROM tblUser AS U LEFT JOIN tblLocation AS L ON L.locationID=U.locationID WHERE U.username LIKE '%' + @searchString + '%' OR U.firstName LIKE '%' + @searchString + '%' OR U.lastName LIKE '%' + @searchString + '%' ORDER BY userName";

                // add searchString Parameter
                paramHash.Add("@searchString", searchString, DbType.String);

                // The value is placed between % signs inside SQL, so any % or _ in searchString
                // also acts as a LIKE wildcard, and an empty string matches every user. Only the
                // first result table is returned, ordered by userName.
                dtUsers = GetRows(paramHash, strSqlStmt).Tables[0];

                // Return Value
                return dtUsers;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Lists users filtered by account status, with -1 as a special value meaning all users.
        /// </summary>
        public DataTable GetUsers(UserStatusType userStatus)
        {
            try
            {
                DataTable dtUsers = new DataTable();

                // Build Parameter List
                ParamHash paramHash = new ParamHash();

                // load the SQL statement
                string strSqlStmt = "";

                // -1, reachable by casting (UserStatusType)(-1), selects the unfiltered query,
                // which also joins locationName and the newest activity time. Any other value
                // filters on status and returns tblUser columns only, so the two branches return
                // different column sets.
                if (((int)userStatus) == -1)
                {
                    strSqlStmt = "SELECT U.*, L.locationName, (SELECT TOP 1 activityTimestamp FROM tblUserStatus WHERE userID=U.userID ORDER BY activityTimestamp DESC) AS activityTimestamp FROM tblUser AS U LEFT JOIN tblLocation AS L ON L.locationID=U.locationID ORDER BY userName";
                }
                else
                {
                    strSqlStmt = "SELECT * FROM tblUser WHERE status=@status ORDER BY userName";
                }

                // add status Parameter
                paramHash.Add("@status", (int)userStatus, DbType.Int32);

                // @status is bound in both branches; the -1 query has no placeholder for it.
                dtUsers = GetRows(paramHash, strSqlStmt).Tables[0];

                // Return Value
                return dtUsers;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// The literal 0 binds to GetUsers(int) as an exact int match rather than to
        /// GetUsers(UserStatusType). The result is therefore every user at every location, built
        /// with loggedIn false.
        /// </summary>
        public DataTable GetUsers()
        {
            try
            {
                return GetUsers(0);
            }
            catch (Exception ex)
            {
                // Unlike most wrappers in this class, this message also appends the caught
                // exception's stack trace.
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Forwards with loggedIn false. A locationID of 0 means all locations.
        /// </summary>
        public DataTable GetUsers(int locationID)
        {
            try
            {
                return GetUsers(locationID, false);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Runs one of two different queries. With loggedIn false it lists all users at a location.
        /// With loggedIn true it lists only users with status 1 who are either based at the
        /// location or have a status row there.
        /// </summary>
        public DataTable GetUsers(int locationID, Boolean loggedIn)
        {
            try
            {
                DataTable dtUsers = new DataTable();

                // Build Parameter List
                ParamHash paramHash = new ParamHash();

                // load the SQL statement
                string strSqlStmt = "";

                // The condition (U.locationID=@locationID OR @locationID=0) lets 0 stand for all
                // locations without a separate SQL string.
                if (loggedIn == false)
                {
                    // queueAccessCount counts the user's tblUserQueue rows whose queue is at the
                    // user's own home location. The WHERE on CQ.locationID drops memberships whose
                    // queue is elsewhere or missing, so two queues at home plus one elsewhere
                    // gives 2.
                    strSqlStmt = "SELECT (SELECT COUNT(*) " +
                                 "FROM " +
                                    "tblQueue as CQ " +
                                    "RIGHT JOIN tblUserQueue as UQ ON UQ.userID=U.userID AND uq.queueID=CQ.queueID " +
                                    "WHERE CQ.locationID = U.locationID " +
                                 ") as queueAccessCount, " +
                                 "U.*, L.locationName, " +
                                 "(SELECT TOP 1 activityTimestamp " +
                                    "FROM tblUserStatus " +
                                    "WHERE userID=U.userID ORDER BY activityTimestamp DESC) " +
                                 "AS activityTimestamp " +
                                 "FROM tblUser AS U " +
                                 "LEFT JOIN tblLocation AS L ON L.locationID=U.locationID " +
                                 "WHERE " +
                                    "(U.locationID=@locationID OR @locationID=0) " +
                                 "ORDER BY userName";
                }
                else
                {
                    // loginStatus is the statusID of the newest tblUserStatus row at @locationID,
                    // or 0 through ISNULL when there is none. A user also qualifies by having any
                    // row at @locationID with statusID 1, 2 or 3, because TOP 1 is applied only
                    // after that filter.
                    strSqlStmt = "" +
                        "SELECT U.userID, u.username, U.firstName, U.lastName, L.locationName, " +
                            "ISNULL((" +
                                    "SELECT TOP 1 statusID FROM tblUserStatus WHERE userID=U.userID " +
                                    "AND locationID=@locationID ORDER BY activityTimestamp DESC), 0) " +
                            "AS loginStatus " +
                        "FROM " +
                            "tblUser AS U " +
                            "LEFT JOIN tblLocation AS L ON L.locationID=U.locationID " +
                        "WHERE U.status = 1 " +

                        "And ( " +
                            /* Users home Location is selected OR location is All */
                            "(U.locationID=@locationID OR @locationID=0) " +

                            /* Or Users status is 1 - 3 on Location */
                            "OR U.userID IN " +
                            "(" +
                                "SELECT TOP 1 userID " +
                                "FROM tblUserStatus " +
                                "WHERE " +
                                    "userID=U.userID " +
                                    "AND locationID=@locationID " +
                                    "AND (statusID=1 OR statusID=2 OR statusID=3\t) " +
                                "ORDER BY activityTimestamp DESC" +
                            ")" +
                        ")" +
                        " ORDER BY userName";
                }


                // add locationID Parameter
                paramHash.Add("@locationID", locationID, DbType.Int32);

                // One @locationID binding serves every placeholder in either query.
                dtUsers = GetRows(paramHash, strSqlStmt).Tables[0];

                // Return Value
                return dtUsers;
            }
            catch (Exception ex)
            {
                // This message also appends the caught exception's stack trace.
                throw new Exception(string.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Lists members of one queue whose status is 1, each with the queue's location rather than
        /// the user's home location. loginStatus is the newest statusID at that queue location, or
        /// 0 if there is none.
        /// </summary>
        public DataTable GetQueueUserWithLoginStatus(int queueID)
        {
            try
            {
                DataTable dtUsers = new DataTable();

                // Build Parameter List
                ParamHash paramHash = new ParamHash();

                // load the SQL statement
                string strSqlStmt = "" +
                    "SELECT U.userID, u.username, U.userlevel,U.firstName, U.lastName, L.locationID, L.locationName, " +
                    "ISNULL((SELECT TOP 1 statusID FROM tblUserStatus WHERE userID=U.userID AND locationID=Q.locationID ORDER BY activityTimestamp DESC), 0) AS loginStatus FROM tblUserQueue AS UQ LEFT JOIN tblUser AS U ON U.userID=UQ.userID LEFT JOIN tblQueue AS Q ON Q.queueID = UQ.queueID LEFT JOIN tblLocation AS L ON L.locationID = Q.locationID WHERE UQ.queueID = @queueID AND U.status = 1";

                // add queueID Parameter
                paramHash.Add("@queueID", queueID, DbType.Int32);

                // The LEFT JOINs keep memberships that have no queue or location row, but U.status
                // = 1 in the WHERE drops any membership whose user row is missing.
                dtUsers = GetRows(paramHash, strSqlStmt).Tables[0];

                // Return Value
                return dtUsers;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Returns users with status 1 who are tied to the location either by home location (or all
        /// users, when locationID is 0) or by membership in any queue at that location. loginStatus
        /// is the newest statusID there, or 0 if there is none.
        /// </summary>
        public DataView GetLocationUsersWithLoginStatus(int locationID)
        {
            try
            {
                DataTable dtUsers = new DataTable();

                // Build Parameter List
                ParamHash paramHash = new ParamHash();

                // load the SQL statement
                string strSqlStmt = "" +
                    "SELECT " +
                        "U.userID, u.username, U.userlevel,U.firstName, U.lastName, U.status, L.locationID, L.locationName, " +
                        "ISNULL((SELECT TOP 1 statusID FROM tblUserStatus WHERE userID=U.userID AND locationID=@locationID ORDER BY activityTimestamp DESC), 0) AS loginStatus " +
                        "FROM tblUser AS U " +
                        "LEFT JOIN tblLocation AS L ON L.locationID=U.locationID " +
                        "WHERE U.status = 1 " +
                        "AND ((U.locationID=@locationID OR @locationID=0)" +
                        " OR " +
                        "U.userID IN (SELECT SUBUQ.userID FROM tblUserQueue AS SUBUQ LEFT JOIN tblQueue AS SUBQ ON SUBQ.queueID=SUBUQ.queueID WHERE SUBQ.locationID=@locationID AND SUBUQ.userID=u.userID))" +
                        " ORDER BY userName";

                // add locationID Parameter
                paramHash.Add("@locationID", locationID, DbType.Int32);

                // The table's DefaultView is returned, so callers can sort or filter the rows
                // through it.
                dtUsers = GetRows(paramHash, strSqlStmt).Tables[0];

                // Return Value
                return dtUsers.DefaultView;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }


        /// <summary>
        /// Produces the same "first last" text as GetUserFullname but reads tblUser directly, so no
        /// preference rows are loaded. Returns "" when no row matches.
        /// </summary>
        public string GetUserName(int userID)
        {
            try
            {
                // Init Return Values
                string retVal = "";

                // Build Parameter List
                ParamHash paramHash = new ParamHash();

                // load the SQL statement
                string strSqlStmt = "SELECT * FROM tblUser WHERE userID=@userID";

                // add userID Parameter
                paramHash.Add("@userID", userID, DbType.Int32);

                // Fetch User Information
                DataRow dataRow = GetSingleRow(paramHash, strSqlStmt);

                if (dataRow != null)
                {
                    // DBNull.ToString() gives "", so a null lastName yields the first name
                    // followed by a single space.
                    retVal = dataRow["firstName"].ToString() + " " + dataRow["lastName"].ToString();
                }

                // return appropriate Return Value
                return retVal;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Deletes audit rows up to and including the day of startDate. ToShortDateString drops the
        /// time and DATEADD adds one day, so a startDate at any time on day D removes every row
        /// stamped before the midnight that starts day D+1.
        /// </summary>
        public int DeleteUserActivity(DateTime startDate)
        {
            try
            {

                // Build Parameter List
                ParamHash paramHash = new ParamHash();

                // add startDate Parameter
                paramHash.Add("@startDate", startDate.ToShortDateString(), DbType.DateTime);

                // Returns the count that DeleteSingleRow reports for the delete.
                return DeleteSingleRow(paramHash, "DELETE FROM tblUserActivity WHERE activityTimestamp < DATEADD(d,1,@startDate)");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Appends one audit row to tblUserActivity. It is called by UpdateUserStatus after a
        /// successful status write when shouldAudit is above 0. Returns true when the insert
        /// affected at least one row.
        /// </summary>
        private bool InsertUserActivity(int userID, int locationID, LoginStatus status, DateTime activityTimestamp)
        {
            try
            {
                // Init May Return Value
                bool retVal = false;

                // Build Parameter List
                ParamHash paramHash = new ParamHash();

                // load the SQL statement
                string strSqlStmt = "INSERT INTO tblUserActivity (userID, locationID, statusID, activityTimestamp) VALUES(@userID, @locationID, @status, @activityTimestamp)";

                // add userID Parameter
                paramHash.Add("@userID", userID, DbType.Int32);

                // add locationID Parameter
                paramHash.Add("@locationID", locationID, DbType.Int32);

                // add status Parameter
                paramHash.Add("@status", (int)status, DbType.Int32);

                // add activityTimestamp Parameter
                paramHash.Add("@activityTimestamp", activityTimestamp, DbType.DateTime);

                // Write User Data
                int rowsEffected = 0;
                // rowsEffected is filled through the out parameter. The object WriteSingleRow
                // returns is not needed for this insert.
                WriteSingleRow(paramHash, strSqlStmt, out rowsEffected);

                if (rowsEffected > 0)
                {
                    retVal = true;
                }

                // Return Value
                return retVal;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Forwards with no custom status and, through the next overload, the current local time.
        /// </summary>
        public bool UpdateUserStatus(int userID, int locationID, LoginStatus status, int shouldAudit)
        {
            return UpdateUserStatus(userID, locationID, status, "", shouldAudit);
        }

        /// <summary>
        /// Forwards with no custom status and a caller-chosen timestamp.
        /// </summary>
        public bool UpdateUserStatus(int userID, int locationID, LoginStatus status, DateTime activityDateTime, int shouldAudit)
        {
            return UpdateUserStatus(userID, locationID, status, "", activityDateTime, shouldAudit);
        }

        public bool UpdateUserStatus(int userID, int locationID, LoginStatus status, string customStatus, int shouldAudit)
        {
            // DateTime.Now supplies local time as the status and audit timestamp.
            return UpdateUserStatus(userID, locationID, status, customStatus, DateTime.Now, shouldAudit);
        }
        /// <summary>
        /// Replaces the user's status at one location. Existing tblUserStatus rows for that user
        /// and location are deleted first, then one new row is inserted, so this path leaves a
        /// single current row for the pair. Returns true when the insert wrote a row.
        /// </summary>
        public bool UpdateUserStatus(int userID, int locationID, LoginStatus status, string customStatus, DateTime activityDateTime, int shouldAudit)
        {
            try
            {
                // Init May Return Value
                bool retVal = false;

                // Clears earlier rows for this user and location so that the insert below becomes
                // the only current status. Its result is ignored, so a first-time status still
                // goes ahead. The delete and the insert are separate calls, so if the insert
                // throws, the old row is already gone.
                DeleteUserStatus(userID, locationID);

                // Build Parameter List
                ParamHash paramHash = new ParamHash();

                // load the SQL statement
                string strSqlStmt = "INSERT INTO tblUserStatus (userID, locationID, statusID, activityTimestamp,customStatus) VALUES(@userID, @locationID, @status, @activityTimestamp,@customStatus)";

                // add userID Parameter
                paramHash.Add("@userID", userID, DbType.Int32);

                // add locationID Parameter
                paramHash.Add("@locationID", locationID, DbType.Int32);

                // add status Parameter
                paramHash.Add("@status", (int)status, DbType.Int32);

                // add ActivityTimestamp Parameter
                paramHash.Add("@activityTimestamp", activityDateTime, DbType.DateTime);

                // add customStatus Parameter
                paramHash.Add("@customStatus", customStatus, DbType.String);

                // Write User Data
                int rowsEffected = 0;
                WriteSingleRow(paramHash, strSqlStmt, out rowsEffected);

                if (rowsEffected > 0)
                {
                    retVal = true;
                }

                // An audit row needs both a successful status write and shouldAudit above 0: 1
                // writes a tblUserActivity row, 0 does not. The audit call's own result does not
                // change the return value.
                if (retVal == true && shouldAudit > 0)
                {
                    // Audit the status change
                    InsertUserActivity(userID, locationID, status, activityDateTime);
                }


                // Return Value
                return retVal;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Returns every tblUserPermission row for the user, or an empty table when there are none.
        /// </summary>
        public DataTable GetUserPermissions(int userID)
        {
            try
            {
                DataTable dtPermissions = new DataTable();

                // Build Parameter List
                ParamHash paramHash = new ParamHash();

                // load the SQL statement
                string strSqlStmt = "SELECT * FROM tblUserPermission WHERE userID=@userID";

                // add userID Parameter
                paramHash.Add("@userID", userID, DbType.Int32);

                dtPermissions = GetRows(paramHash, strSqlStmt).Tables[0];

                // Return Value
                return dtPermissions;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// The INSERT names no columns, so tblUserPermission's column order must be userID then
        /// permissionID for the values to land correctly.
        /// </summary>
        public bool AddUserPermission(int userID, PermissionType permissionID)
        {
            try
            {
                // Init May Return Value
                bool retVal = false;

                // Build Parameter List
                ParamHash paramHash = new ParamHash();

                // load the SQL statement
                string strSqlStmt = "INSERT INTO tblUserPermission VALUES(@userID, @permissionID)";

                // add userID Parameter
                paramHash.Add("@userID", userID, DbType.Int32);

                // add permissionID Parameter
                paramHash.Add("@permissionID", permissionID, DbType.Int32);

                int rowsEffected = 0;
                // Success is judged only from rowsEffected, and anything above 0 counts.
                WriteSingleRow(paramHash, strSqlStmt, out rowsEffected);
                if (rowsEffected > 0)
                {
                    retVal = true;
                }

                // Return Value
                return retVal;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Removes all of the user's permissions at once. False means nothing was deleted, which
        /// includes a user who had no permissions.
        /// </summary>
        public bool DeleteUserPermissions(int userID)
        {
            try
            {
                // Init May Return Value
                bool retVal = false;

                // Build Parameter List
                ParamHash paramHash = new ParamHash();

                // load the SQL statement
                string strSqlStmt = "DELETE FROM tblUserPermission WHERE userID=@userID";

                // add userID Parameter
                paramHash.Add("@userID", userID, DbType.Int32);

                int rowsEffected = DeleteSingleRow(paramHash, strSqlStmt);
                if (rowsEffected > 0)
                {
                    retVal = true;
                }

                // Return Value
                return retVal;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        #region Status

        /// <summary>
        /// Uses the current local time from DateTime.Now as the logout timestamp.
        /// </summary>
        public bool LogoutAllUsers()
        {
            return LogoutAllUsers(DateTime.Now);
        }

        /// <summary>
        /// The UPDATE has no WHERE clause, so every tblUserStatus row, for every user and location,
        /// is set to statusID 0 with the given timestamp. Rows are kept rather than deleted, and no
        /// audit rows are written. Returns false when nothing was updated, e.g. when the table is
        /// empty.
        /// </summary>
        public bool LogoutAllUsers(DateTime activityTimestamp)
        {
            try
            {
                // Init May Return Value
                bool retVal = false;

                // Build Parameter List
                ParamHash paramHash = new ParamHash();

                // load the SQL statement
                string strSqlStmt = "UPDATE tblUserStatus SET statusID=@status,activityTimestamp=@activityTimestamp";

                // add status Parameter
                paramHash.Add("@status", 0, DbType.Int32);

                // add ActivityTimestamp Parameter
                paramHash.Add("@activityTimestamp", activityTimestamp, DbType.DateTime);

                // Write User Data
                int rowsEffected = 0;
                WriteSingleRow(paramHash, strSqlStmt, out rowsEffected);

                if (rowsEffected > 0)
                {
                    retVal = true;
                }

                // Return Value
                return retVal;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Deletes the status rows for one user at one location. UpdateUserStatus also calls it
        /// before inserting the new row. Returns false when no row existed.
        /// </summary>
        public bool DeleteUserStatus(int userID, int locationID)
        {
            try
            {
                // May Return Value
                bool retVal = false;

                // Build Parameter List
                ParamHash paramHash = new ParamHash();

                // load the SQL statement
                string strSqlStmt = "DELETE FROM tblUserStatus WHERE userID = @userID and locationID = @locationID";

                // add userID Parameter
                paramHash.Add("@userID", userID, DbType.Int32);

                // add locationID Parameter
                paramHash.Add("@locationID", locationID, DbType.Int32);

                int rowsEffected = DeleteSingleRow(paramHash, strSqlStmt);
                if (rowsEffected > 0)
                {
                    retVal = true;
                }

                // Return Value
                return retVal;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Removes only the tblUser row. This method does not touch permission, status, queue
        /// membership or preference rows.
        /// </summary>
        public bool DeleteUser(int userID)
        {
            try
            {

                // May Return Value
                bool retVal = false;

                // Build Parameter List
                ParamHash paramHash = new ParamHash();

                // load the SQL statement
                string strSqlStmt = "DELETE FROM tblUser WHERE userID=@userID";

                // add userID Parameter
                paramHash.Add("@userID", userID, DbType.Int32);

                int rowsEffected = DeleteSingleRow(paramHash, strSqlStmt);
                if (rowsEffected > 0)
                {
                    retVal = true;
                }

                // Return Value
                return retVal;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }





        /// <summary>
        /// Passing 0 selects the all-locations query in the overload below.
        /// </summary>
        public DataTable GetUserStatuses()
        {
            return GetUserStatuses(0);
        }

        /// <summary>
        /// Lists users with status 1 together with their tblUserStatus rows and the name of each
        /// status row's location.
        /// </summary>
        public DataTable GetUserStatuses(int locationID)
        {
            try
            {
                DataTable dtUserStatuses = new DataTable();

                // Build Parameter List
                ParamHash paramHash = new ParamHash();

                // load the SQL statement
                string strSqlStmt = "";

                // A locationID above 0 filters; 0 or a negative value lists all. In the filtered
                // query, the WHERE condition on US.locationID keeps only users with a status row
                // at that location.
                if (locationID > 0)
                {
                    strSqlStmt = "SELECT L.locationName, U.*, US.locationID, US.customStatus, US.statusID, US.activityTimestamp" +
                                    "\tFROM tblUser AS U LEFT JOIN tblUserStatus AS US ON US.userID = U.userID LEFT JOIN tblLocation AS L ON L.locationID=US.locationID " +
                                    " WHERE U.status = 1 AND US.locationID = @locationID ORDER BY U.firstName, U.lastName";
                }
                else
                {
                    // The unfiltered query also returns users with no status row, with null status
                    // and location columns, sorted by locationName, then first name and last name.
                    strSqlStmt = "SELECT L.locationName, U.*, US.locationID, US.customStatus, US.statusID, US.activityTimestamp" +
                                    "\tFROM tblUser AS U LEFT JOIN tblUserStatus AS US ON US.userID = U.userID LEFT JOIN tblLocation AS L ON L.locationID=US.locationID " +
                                    "WHERE U.status = 1 ORDER BY L.locationName, U.firstName, U.lastName";

                }

                // add locationID Parameter
                paramHash.Add("@locationID", locationID, DbType.Int32);

                // @locationID is bound in both branches, but only the filtered query uses it.
                dtUserStatuses = GetRows(paramHash, strSqlStmt).Tables[0];

                // Return Value
                return dtUserStatuses;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Returns members of a queue, with status 1, who have a status row at the given location
        /// with statusID 0 or higher. The WHERE conditions on US columns exclude users without such
        /// a row, even though the join is a LEFT JOIN.
        /// </summary>
        public DataTable GetUserStatusByQueue(int queueID, int locationID)
        {
            try
            {
                // Build Parameter List
                ParamHash paramHash = new ParamHash();

                // load the SQL statement
                string strSqlStmt = "SELECT U.userID, U.username, U.firstName, U.lastName, US.locationID, US.customStatus, US.statusID, US.activityTimestamp" +
                    "\tFROM tblUser AS U LEFT JOIN tblUserStatus AS US ON US.userID = U.userID WHERE U.status = 1 AND U.userID IN (SELECT userID from tblUserQueue WHERE queueID=@queueID) AND US.statusID >= 0 " +
                    " AND US.locationID = @locationID";

                // add queueID Parameter
                paramHash.Add("@queueID", queueID, DbType.Int32);

                // add locationID Parameter
                paramHash.Add("@locationID", locationID, DbType.Int32);

                DataTable retVal = GetRows(paramHash, strSqlStmt).Tables[0];

                // Return Value
                return retVal;
            }
            catch (Exception ex)
            {
                // This message also appends the caught exception's stack trace.
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Returns the user's status rows at one location, oldest first by activityTimestamp, so
        /// when there are several the newest is last. Empty when the user has no row there.
        /// </summary>
        public DataTable GetUserStatus(int userID, int locationID)
        {
            try
            {
                DataTable dtUserStatuses = new DataTable();

                // Build Parameter List
                ParamHash paramHash = new ParamHash();

                // load the SQL statement
                string strSqlStmt = "SELECT L.locationName, U.userID, U.username, U.firstName, U.lastName, US.locationID, US.statusID, US.activityTimestamp, US.customStatus" +
                                        " FROM tblUser AS U LEFT JOIN tblUserStatus AS US ON US.userID = U.userID LEFT JOIN tblLocation AS L ON L.locationID=US.locationID " +
                                        "WHERE U.userID = @userID AND US.locationID=@locationID ORDER BY US.activityTimestamp ";

                // add userID Parameter
                paramHash.Add("@userID", userID, DbType.Int32);

                // add locationID Parameter
                paramHash.Add("@locationID", locationID, DbType.Int32);

                dtUserStatuses = GetRows(paramHash, strSqlStmt).Tables[0];

                // Return Value
                return dtUserStatuses;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        #endregion



        /// <summary>
        /// Inserts the user when UserID is 0, otherwise updates the row with that ID, then writes
        /// the eight preference values to the UserPref lookup. Returns the new or existing ID, or 0
        /// when the write affected no rows; in that case the preferences are skipped.
        /// </summary>
        public int WriteUser(UserModel userDS)
        {
            try
            {
                // may return value
                int retVal = 0;

                // Build Parameter List
                ParamHash paramHash = new ParamHash();

                // load the SQL statement
                string strSqlStmt = "";

                if (userDS.UserID == 0)
                {
                    // The INSERT is positional, so tblUser's column order must match this list,
                    // including the literal 'true' between windowsLogin and email, which the
                    // UPDATE does not set. @userID is bound but the INSERT does not use it.
                    strSqlStmt = "INSERT INTO tblUser VALUES(@userName,@password,@pwdChangeDate,@firstName,@lastName,@status,@locationID,@userLevel, @windowsLogin,'true',@email,@currentSessionID,@securityQuestion,@securityAnswer,@mobileNumber,@mobileCarrier)";
                }
                else
                {
                    // The UPDATE writes every listed column from userDS, including password, so
                    // each property must already hold the value to keep.
                    strSqlStmt = "UPDATE tblUser SET userName=@userName, password=@password, pwdChangeDate=@pwdChangeDate,firstName=@firstName,lastName=@lastName,status=@status,locationID=@locationID,userLevel=@userLevel, windowsLogin=@windowsLogin, email=@email, currentSessionID=@currentSessionID, securityQuestion=@securityQuestion, securityAnswer=@securityAnswer, mobileNumber=@mobileNumber, mobileCarrier=@mobileCarrier WHERE userID=@userID";
                }

                // Add userID Parameter
                paramHash.Add("@userID", userDS.UserID, DbType.Int32);

                // Add userName Parameter
                paramHash.Add("@userName", userDS.UserName, DbType.String);

                // Add password Parameter
                paramHash.Add("@password", userDS.Password, DbType.String);

                // Add pwdChangeDate Parameter
                paramHash.Add("@pwdChangeDate", userDS.PwdChangeDate, DbType.DateTime);

                // Add firstName Parameter
                paramHash.Add("@firstName", userDS.FirstName, DbType.String);

                // Add lastName Parameter
                paramHash.Add("@lastName", userDS.LastName, DbType.String);

                // Add status Parameter
                paramHash.Add("@status", (int)userDS.Status, DbType.Int32);

                // Add locationID Parameter
                paramHash.Add("@locationID", userDS.LocationID, DbType.Int32);

                // Add userLevel Parameter
                paramHash.Add("@userLevel", (int)userDS.UserLevel, DbType.Int32);

                // Add windowsLogin Parameter
                paramHash.Add("@windowsLogin", userDS.WindowsLogin, DbType.String);

                // Add email Parameter
                paramHash.Add("@email", userDS.Email, DbType.String);

                // Add currentSessionID Parameter
                paramHash.Add("@currentSessionID", userDS.CurrentSessionID, DbType.String);

                // Add securityQuestion
                paramHash.Add("@securityQuestion", userDS.SecurityQuestion, DbType.String);

                // Add securityAnswer
                paramHash.Add("@securityAnswer", userDS.SecurityAnswer, DbType.String);

                // Add mobileNumber
                paramHash.Add("@mobileNumber", userDS.MobileNumber, DbType.String);

                // Add mobileCarrier
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // Packs MobileCarrier and WorkingHours into one JSON string for the mobileCarrier
                // column. This is the shape GetUser detects with IsJSON and deserializes back.
                ExtendedUserDataModel modelInstance = new ExtendedUserDataModel();
                modelInstance.MobileCarrier = userDS.MobileCarrier;
                modelInstance.WorkingHours = userDS.WorkingHours;

                // let's use our object to .json
                paramHash.Add("@mobileCarrier", serializer.Serialize(modelInstance), DbType.String);

                

                // Write User Data
                int rowsEffected = 0;
                // On insert, the object WriteSingleRow returns is converted to int and used as the
                // new userID. On update it is not read.
                object anon = WriteSingleRow(paramHash, strSqlStmt, out rowsEffected);

                if (rowsEffected > 0)
                {
                    if (userDS.UserID == 0)
                    {
                        // Convert.ToInt32 throws if the returned object cannot be converted, and
                        // the catch wraps that error.
                        retVal = Convert.ToInt32(anon);
                    }
                    else
                    {
                        // An update returns the ID already in userDS, so 42 stays 42.
                        retVal = userDS.UserID;
                    }
                    
                    #region Write Extended User Details (We store these details in the VALUES column of systemOption table)

                    /*
                    Extended User Details
                    checkinsoundfile
                    overduesoundfile
                    notificationMethod
                    pullinterval
                    expandwaitinglist
                    showallinservice
                    notificationplugin
                    hidefromassignlists
                     */
                  
                    SetSystemOption(LUTTableID.UserPref, "checkinsoundfile", 1, userDS.CheckInSoundFile, retVal);

                    // Each preference is saved under the user's ID with the exact key GetUser
                    // switches on. Numbers and booleans are stored as ToString text, so true
                    // becomes "True" and a pull interval of 5000 becomes "5000".
                    SetSystemOption(LUTTableID.UserPref, "overduesoundfile", 1, userDS.OverdueSoundFile, retVal);

                    SetSystemOption(LUTTableID.UserPref, "notificationMethod", 1, userDS.NotificationMethod.ToString(), retVal);

                    SetSystemOption(LUTTableID.UserPref, "pullInterval", 1, userDS.PullIntervalInMS.ToString(), retVal);

                    SetSystemOption(LUTTableID.UserPref, "expandWaitingList", 1, userDS.ExpandWaitingList.ToString(), retVal);

                    SetSystemOption(LUTTableID.UserPref, "showAllInService", 1, userDS.ShowAllInServiceRequests.ToString(), retVal);

                    SetSystemOption(LUTTableID.UserPref, "notificationPlugin", 1, userDS.NotificationPlugIn.ToString(), retVal);

                    SetSystemOption(LUTTableID.UserPref, "hideFromAssignLists", 1, userDS.HideFromAssignmentLists.ToString(), retVal);

                    #endregion
                }

                // Return whether write was successful
                return retVal;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Lists each distinct locationID among the queues the user belongs to. A membership whose
        /// queue row is missing contributes a null locationID because of the LEFT JOIN.
        /// </summary>
        public DataTable GetAssignedLocations(int userID)
        {
            try
            {
                DataTable retVal = new DataTable();

                // Build Parameter List
                ParamHash paramHash = new ParamHash();

                // load the SQL statement
                string strSqlStmt = "select distinct Q.locationID from tblUserQueue as UQ LEFT JOIN tblQueue as Q ON Q.queueID=UQ.queueID where uq.userID=@userID";

                // add userID Parameter
                paramHash.Add("@userID", userID, DbType.Int32);

                retVal = GetRows(paramHash, strSqlStmt).Tables[0];

                return retVal;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Builds a new list on every call, so a user model can change its schedule without
        /// affecting any other model.
        /// </summary>
        private List<WorkingScheduleModel> GetDefaultWorkingHours()
        {
            try
            {
                List<WorkingScheduleModel> lstWorkingHours = new List<WorkingScheduleModel>();

                // Sunday and Saturday get empty start and end strings and are listed first. Monday
                // to Friday follow, each from 8:00 AM to 5:00 PM.
                lstWorkingHours.Add(new WorkingScheduleModel(DayOfWeek.Sunday, "", ""));
                lstWorkingHours.Add(new WorkingScheduleModel(DayOfWeek.Saturday, "", ""));
                lstWorkingHours.Add(new WorkingScheduleModel(DayOfWeek.Monday, "8:00 AM", "5:00 PM"));
                lstWorkingHours.Add(new WorkingScheduleModel(DayOfWeek.Tuesday, "8:00 AM", "5:00 PM"));
                lstWorkingHours.Add(new WorkingScheduleModel(DayOfWeek.Wednesday, "8:00 AM", "5:00 PM"));
                lstWorkingHours.Add(new WorkingScheduleModel(DayOfWeek.Thursday, "8:00 AM", "5:00 PM"));
                lstWorkingHours.Add(new WorkingScheduleModel(DayOfWeek.Friday, "8:00 AM", "5:00 PM"));

                return lstWorkingHours;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public DataView GetUsersWithLoginStatus(int locationID)
        {
            try
            {

                ParamHash paramHash = new ParamHash();

                // add locationID Parameter
                paramHash.Add("@locationID", locationID, DbType.Int32);

                // Execute Read
                DataTable retVal = GetRows(paramHash, TableSchema.PREPARED_STATEMENTS.RUSER.GET_USERS_WITH_LOGINSTATUS).Tables[0];

                return retVal.DefaultView;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public DataView GetUsersWithLoginStatus()
        {
            // Passes null instead of a ParamHash, so the all-locations statement runs with no
            // parameters.
            try
            {
                // Execute Read
                DataTable retVal = GetRows(null, TableSchema.PREPARED_STATEMENTS.RUSER.GET_USERS_WITH_LOGINSTATUS_ALL).Tables[0];

                return retVal.DefaultView;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        #endregion
    }
}
