/*
 * Manages the system-wide settings, the registration keys and the licence checks for the lobby app
 * server, through the query helpers inherited from RBase. Settings live in two places: the columns
 * of tblSystemData and named items in the SystemOptions lookup table. WriteSystemData writes both,
 * and GetSystemData reads both back into one SystemDataModel. The two methods must agree on each
 * option name and on whether its value is kept in itemValue or in extDesc. Key rows in tblKey are
 * listed, added and deleted directly. The licence methods validate a serial through RedQueen and
 * turn the licence's Features value into SysFeatureDS flags with SetFeatures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Configuration;
using System.Web.Script.Serialization;


using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using GalsaRel.DatabaseManager;
using System.Web;
using Utils;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Each public method wraps any failure in a plain Exception whose message holds the declaring
    /// type, the method name and the inner message. Most of them also add the stack trace. The
    /// original exception is not attached as InnerException, so callers only get the formatted
    /// text.
    /// </summary>
    public class RSystemData : RBase
    {
        /// <summary>
        /// The initializer runs before either constructor body, so it holds the request context
        /// when the object is built during a request and null otherwise. GetSystemData only fills
        /// in its default folder paths when this is non-null.
        /// </summary>
        private HttpContext currentContext = HttpContext.Current;
        
        #region CTOR's and DTOR
        public RSystemData():base()
		{
			
		}

        /// <summary>
        /// Lets a caller supply a context when the object is built off the request thread, where
        /// HttpContext.Current would be null. The assignment replaces the value taken by the field
        /// initializer.
        /// </summary>
        public RSystemData(HttpContext context)
            : base()
        {

            currentContext = context;
        }
		#endregion 

		#region system data 
        /// <summary>
        /// Returns the count carried by a single key row: the two digits at index 5 of its serial
        /// number, or 1 for a row whose regName is "Trial". It returns 0 when no row comes back.
        /// </summary>
        public int GetKeyCount()
        {
            try
            {
                int keyCount = 0;

                ParamHash htParams = new ParamHash();
                // The query can return many keys, but GetSingleRow hands back one row, so only
                // that row contributes to the count.
                string sql = "SELECT * FROM tblKey ORDER BY dateAdded";

                DataRow row = GetSingleRow(htParams, sql);

                if (row != null)
                {
                    // The row value is an object, so Equals compares it as a boxed string. A
                    // DBNull regName does not equal "Trial" and falls into the serial-number
                    // branch.
                    if (!row["regName"].Equals("Trial"))
                    {
                        // Characters 5 and 6 of the serial are parsed as an integer; for example a
                        // serial "ABCDE07XYZ" gives "07", which is 7. A serial shorter than seven
                        // characters, or non-digits in those places, throws and reaches the
                        // wrapping catch.
                        keyCount += Int32.Parse(row["serialNumber"].ToString().Substring(5, 2));
                    }
                    else
                    {
                        // A trial key counts as exactly one, whatever its serial holds.
                        keyCount += 1;
                    }
                }
                return keyCount;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Runs SQL Server's sp_updatestats, which refreshes the statistics used by the query
        /// optimiser; it does not rebuild indexes.
        /// </summary>
        public void ReindexDatabase()
        {
            try
            {
                ParamHash htParams = new ParamHash();

                string sql = "exec sp_updatestats"; 

                // The statement takes no parameters, so a null ParamHash is passed. The cast picks
                // the WriteSingleRow overload that takes a ParamHash.
                WriteSingleRow((ParamHash)null, sql);

                
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Backs up the lobbyCentral database to the given file path, then truncates its
        /// transaction log in the same batch.
        /// </summary>
        public void BackupDatabase(string dataFilepath)
        {
            try
            {
                ParamHash htParams = new ParamHash();

                // Both statements run as one batch, so the log is only truncated if the backup
                // statement does not fail first. The path is evaluated by the database server, so
                // it must be reachable from the server's machine, not from the app server.
                string sql = "BACKUP DATABASE lobbyCentral TO DISK = @datafilename BACKUP LOG lobbyCentral WITH TRUNCATE_ONLY";
                
                // The path goes in as a parameter, not by concatenation, so quotes in it do not
                // change the SQL.
                htParams.Add("@datafilename", dataFilepath, DbType.String);
                WriteSingleRow(htParams, sql);


            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Saves the model in two phases. First it updates the tblSystemData columns. Then, only if
        /// that update touched at least one row, it writes each extra setting as a SystemOptions
        /// item. It returns true when the update affected rows and false otherwise, in which case
        /// no option is written.
        /// </summary>
        public bool WriteSystemData(SystemDataModel systemDataModel)
        {
            try
            {
                bool retVal = false;

                ParamHash htParams = new ParamHash();
                // The UPDATE has no WHERE clause, so it sets these columns on every row of
                // tblSystemData. GetSystemData then reads whichever single row GetSingleRow
                // returns.
                string sql = "UPDATE tblSystemData SET personDescriptor=@personDescriptor,useCPGuard=@useCPGuard,allowIM=@allowIM,updateLocation=@updateLocation," +
                    "smtpServer=@smtpServer,smtpAuth=@smtpAuth,smtpUser=@smtpUser,smtpPass=@smtpPass,lcWebURL=@lcWebURL, " +
                    "attachDirectory=@attachDirectory,resvStartTime=@resvStartTime,resvEndTime=@resvEndTime,slotDuration=@slotDuration, " +
                    "smtpSender=@smtpSender, companyName=@companyName, showAdminWorkTimer=@showAdminWorkTimer, hideOtherService=@hideOtherService";

                htParams.Add("@personDescriptor", systemDataModel.PersonDescriptor, DbType.String);
                // Boolean flags are stored as integers, so true is written as 1 and false as 0.
                // GetSystemData turns them back with Convert.ToBoolean, where any non-zero value
                // reads as true.
                htParams.Add("@useCPGuard", Convert.ToInt32(systemDataModel.UseCPGuard), DbType.Int32);
                htParams.Add("@allowIM", Convert.ToInt32(systemDataModel.AllowIM), DbType.Int32);
                // updateLocation is always overwritten with an empty string, whatever the model
                // holds.
                htParams.Add("@updateLocation", "", DbType.String);
                htParams.Add("@smtpServer", systemDataModel.SmtpServer, DbType.String);
                htParams.Add("@smtpAuth", Convert.ToInt32(systemDataModel.SmtpAuth), DbType.Int32);
                htParams.Add("@smtpUser", systemDataModel.SmtpUser, DbType.String);
                htParams.Add("@smtpPass", systemDataModel.SmtpPass, DbType.String);
                // lcWebURL is likewise cleared on every save, and GetSystemData does not read it
                // back into the model.
                htParams.Add("@lcWebURL", "", DbType.String);
                htParams.Add("@attachDirectory", systemDataModel.AttachemntDirectory, DbType.String);
                htParams.Add("@resvStartTime", systemDataModel.ResvStartTime, DbType.DateTime);
                htParams.Add("@resvEndTime", systemDataModel.ResvEndTime, DbType.DateTime);
                htParams.Add("@slotDuration", systemDataModel.SlotDuration, DbType.Int32);
                htParams.Add("@smtpSender", systemDataModel.SMTPSender, DbType.String);
                htParams.Add("@companyName", systemDataModel.CompanyName, DbType.String);
                htParams.Add("@showAdminWorkTimer", Convert.ToInt32(systemDataModel.ShowAdminWorkTimer), DbType.Int32);
                // Unlike the other flags, this one is passed as a Boolean rather than converted to
                // Int32 first.
                htParams.Add("@hideOtherService", systemDataModel.HideOtherService, DbType.Boolean);

                int recordsAffected = 0;

                // recordsAffected is the only signal the rest of the method uses. With zero rows,
                // for example an empty tblSystemData, none of the options below are saved.
                WriteSingleRow(htParams, sql,out recordsAffected);
                if (recordsAffected > 0)
                {
                    retVal = true;
                    // Values go through ToString and are parsed back in GetSystemData. A bool
                    // becomes "True" or "False", which Convert.ToBoolean accepts, and an int
                    // becomes its decimal digits. The name given here must match the case label in
                    // GetSystemData exactly, or the value is saved but never read.
                    SetSystemOption(LUTTableID.SystemOptions, "smtpPort", 1, systemDataModel.SMTPPort.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "smtpTLS", 1, systemDataModel.EnableTLS.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "queueRefreshInterval", 1, systemDataModel.QueueRefreshInterval.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "singleSignon", 1, systemDataModel.UseSingleSignon.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "breakdownServices", 1, systemDataModel.BreakDownServices.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "requireCrossSell", 1, systemDataModel.RequireCrossSellSelection.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "showHelpOnOpen", 1, systemDataModel.ShowHelpOnOpen.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "enableQT", 1, systemDataModel.EnableQTPlugin.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "hideXSell", 1, systemDataModel.HideCrossSell.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "hideReferrer", 1, systemDataModel.HideReferrer.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "lcUpdateMsg", 1, systemDataModel.LobbyCentralUpdateMessageStatic.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "emailQueueAlert", 1, systemDataModel.SendQueueUpdateEmail.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "multiTicket", 1, systemDataModel.UseMultiCustomerTicketHandling.ToString());
                    // Text values such as the CSS are passed as they are, without ToString. A null
                    // property is therefore handed to SetSystemOption unchanged.
                    SetSystemOption(LUTTableID.SystemOptions, "css", 1, systemDataModel.CSS);

                    SetSystemOption(LUTTableID.SystemOptions, "interestColumnHeader1", 1, systemDataModel.InterestColHeader1);
                    SetSystemOption(LUTTableID.SystemOptions, "interestColumnHeader2", 1, systemDataModel.InterestColHeader2);
                    SetSystemOption(LUTTableID.SystemOptions, "interestColumnHeader3", 1, systemDataModel.InterestColHeader3);
                    SetSystemOption(LUTTableID.SystemOptions, "interestColumnHeader4", 1, systemDataModel.InterestColHeader4);
                    SetSystemOption(LUTTableID.SystemOptions, "maxTicketNumber", 1, systemDataModel.MaxTicketNumber.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "callQueueReminder", 1, systemDataModel.CallQueueReminder.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "internalCustIDReq", 1, systemDataModel.InternalCustomerNumberRequired.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "usersJoinQueue", 1, systemDataModel.UsersJoinQueue.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "keepChatOnTop", 1, systemDataModel.KeepChatOnTop.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "sendSMSToUsers", 1, systemDataModel.SendSMSToUsers.ToString());
                    // Options written with the six-argument overload pass their value as the last
                    // argument. GetSystemData reads these same names from the extDesc column
                    // rather than itemValue, so a new option must use the matching overload and
                    // column on both sides.
                    SetSystemOption(LUTTableID.SystemOptions, "twilioPhone", 1, "", 0, systemDataModel.TwilioPhoneNumber);
                    SetSystemOption(LUTTableID.SystemOptions, "twilioAccount", 1, "", 0, systemDataModel.TwilioAccountSID);
                    SetSystemOption(LUTTableID.SystemOptions, "twilioToken", 1, "", 0, systemDataModel.TwilioToken);
                    SetSystemOption(LUTTableID.SystemOptions, "disableAppointments", 1, systemDataModel.DisableAppointmentCheckIn.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "disableVisitorCenter", 1, systemDataModel.DisableVisitorCenter.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "emailWorkNotification", 1, systemDataModel.SendWorkTicketNotification.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "showAllUsers", 1, systemDataModel.ShowAllUsersAtLocation.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "hideAccountNumberField", 1, systemDataModel.HideAccountNumberField.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "hideInternalCustNumField", 1, systemDataModel.HideInternalCustomerNumberField.ToString());
                    // Enums are saved as their numeric value; for example an enum member whose
                    // value is 2 is stored as "2". Enum.Parse in GetSystemData accepts the numeric
                    // string and casts it back.
                    SetSystemOption(LUTTableID.SystemOptions, "cardreaderOption", 1, ((int)systemDataModel.CardReaderOption).ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "passwordExpireDays", 1, systemDataModel.PasswordExpireDays.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "olsSubscriberID", 1, systemDataModel.OLSSubscriberID);
                    SetSystemOption(LUTTableID.SystemOptions, "olsToken", 1, systemDataModel.OLSToken);

                    SetSystemOption(LUTTableID.SystemOptions, "repeatNotification", 1, systemDataModel.RepeatNotification.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "hideLoggedOutUsers", 1, systemDataModel.HideLoggedOutUsers.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "disableCFValEdit", 1, systemDataModel.DisableCFValidationEdit.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "notifySupervisorCount", 1, systemDataModel.NotificationCountSupervisor.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "notifyUserCount", 1, systemDataModel.NotificationCountUser.ToString());

                    SetSystemOption(LUTTableID.SystemOptions, "maskCustEmail", 1, systemDataModel.MaskCustNameEmails.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "includeCFInEmail", 1, systemDataModel.IncludeCustomFieldsInEmail.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "repeatODAlert", 1, systemDataModel.RepeatODAlert.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "allowCustNotify", 1, systemDataModel.AllowCustomerNotification.ToString());

                    SetSystemOption(LUTTableID.SystemOptions, "userActivityRet", 1, systemDataModel.UserActivityToRetain.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "sortByOrigIn", 1, systemDataModel.SortByOriginalTimeIn.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "assignKioskCustomer", 1, systemDataModel.AssignKioskCustomer.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "disableHelpCard", 1, systemDataModel.DisableHelpCard.ToString());

                    SetSystemOption(LUTTableID.SystemOptions, "exchangeURL", 1, "", 0, systemDataModel.ExchangeServerURL);
                    SetSystemOption(LUTTableID.SystemOptions, "impUser", 1, "", 0, systemDataModel.ImpersonateUser);
                    SetSystemOption(LUTTableID.SystemOptions, "impPassword", 1, "", 0, systemDataModel.ImpersonatePassword);
                    SetSystemOption(LUTTableID.SystemOptions, "showAllAssignedUsers", 1, systemDataModel.ShowAllAssignUsers.ToString());

                    SetSystemOption(LUTTableID.SystemOptions, "apptSlotInt", 1, systemDataModel.ApptSlotInterval.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "showVstrByQ", 1, systemDataModel.ShowVisitorByQueue.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "useLastNameFirst", 1, systemDataModel.UseLastNameFirst.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "operationMode", 1, ((int)systemDataModel.OperationMode).ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "closeAfterOpen", 1, systemDataModel.CloseAfterCheckIn.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "notifyOnDelete", 1, systemDataModel.NotifyOnDelete.ToString());
                    SetSystemOption(LUTTableID.SystemOptions, "combineQueues", 1, systemDataModel.CombineQueues.ToString());
                    // A null title is skipped instead of written, so the stored title stays as it
                    // was. On read, a missing item falls back to "Products & Services".
                    if (systemDataModel.InterestSectionTitle != null)
                    {
                        SetSystemOption(LUTTableID.SystemOptions, "interestSectionTitle", 1, systemDataModel.InterestSectionTitle);
                    }
                    SetSystemOption(LUTTableID.SystemOptions, "notificationMethod", 1, systemDataModel.NotificationMethod.ToString());

                    // The colour list is only saved when present. A null list leaves the stored
                    // JSON untouched, so clearing colours needs a non-null empty list.
                    if (systemDataModel.ListAlertColors != null)
                    {
                        JavaScriptSerializer serializer = new JavaScriptSerializer();
                        // The list is stored as JSON text in extDesc. GetSystemData deserializes
                        // it with the same JavaScriptSerializer type into
                        // List<ListAlertColorModel>.
                        SetSystemOption(LUTTableID.SystemOptions, "alertColors", 1, "", 0, serializer.Serialize(systemDataModel.ListAlertColors));
                    }

                    SetSystemOption(LUTTableID.SystemOptions, "qmonitorAdFolder", 1, "", 0, systemDataModel.QMonitorAdFolder);
                    SetSystemOption(LUTTableID.SystemOptions, "imageCapFolder", 1, "", 0, systemDataModel.ImageCaptureFolder);
                    SetSystemOption(LUTTableID.SystemOptions, "maxApptPerSlot", 1, systemDataModel.MaxAppointmentPerSlot.ToString());


                }

                

                // True only means the tblSystemData update hit a row. A failing SetSystemOption
                // call throws instead and reaches the catch, so some options may already be saved
                // when that happens.
                return retVal;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Copies the database connection settings out of the application's appSettings. Each out
        /// parameter is assigned an empty value first, so all are set even if a later read throws.
        /// </summary>
        [Obsolete]
        public void GetDBServerInfo(out string dbServer, out string dbName, out string dbUsername, out string dbPassword, out bool trustedConnection)
        {
            try
            {
                dbServer = "";
                dbName = "";
                dbUsername = "";
                dbPassword = "";
                trustedConnection = false;
                dbServer = ConfigurationManager.AppSettings["dataSource"];
                dbName = ConfigurationManager.AppSettings["dbName"];
                dbUsername = ConfigurationManager.AppSettings["userID"];
                dbPassword = ConfigurationManager.AppSettings["password"];
                // A missing trustedConnection key gives null, which Convert.ToBoolean turns into
                // false. Text other than "true" or "false" throws a FormatException, which the
                // catch wraps.
                trustedConnection = Convert.ToBoolean(ConfigurationManager.AppSettings["trustedConnection"]);
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        [Obsolete]
        public string GetDBServername()
        {
            try
            {
                string retVal = "";
                ParamHash htParams = new ParamHash();

                // The alias is read back by name below, so it has to stay "servername".
                string sql = "SELECT @@servername as servername";

                DataRow row = GetSingleRow(htParams, sql);

                if (row != null)
                {
                    retVal = row["servername"].ToString();
                }

                return retVal;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Returns the result of SQL Server's HOST_NAME(), which is the workstation name the client
        /// connection reported, not the name of the database server.
        /// </summary>
        [Obsolete]
        public string GetDBHost()
        {
            try
            {
                string retVal = "";
                ParamHash htParams = new ParamHash();

                // The alias reuses "servername" even though the value is the client host name. The
                // read below depends on this alias.
                string sql = "SELECT HOST_NAME() as servername";

                DataRow row = GetSingleRow(htParams, sql);

                if (row != null)
                {
                    retVal = row["servername"].ToString();
                }

                return retVal;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Builds a SystemDataModel in three steps: the tblSystemData columns, then fixed defaults
        /// for the option-backed settings, then an override from each SystemOptions item whose name
        /// matches a case below. If tblSystemData returns no row, the model keeps only its
        /// constructor defaults and no options are read.
        /// </summary>
        public SystemDataModel GetSystemData()
        {
            try
            {
                SystemDataModel objSystemData = new SystemDataModel();
                ParamHash htParams = new ParamHash();

                string sql = "SELECT * FROM tblSystemData";

                DataRow row = GetSingleRow(htParams, sql);

                // Every column read here must exist in tblSystemData. A DBNull in a
                // Convert.ToBoolean, ToInt32 or ToDateTime column throws, and the catch turns that
                // into the method-qualified exception.
                if (row != null)
                {
                    objSystemData.PersonDescriptor = row["personDescriptor"].ToString();
                    objSystemData.UseCPGuard = Convert.ToBoolean(row["useCPGuard"]);
                    objSystemData.AllowIM = Convert.ToBoolean(row["allowIM"]);
                    objSystemData.CompanyName = row["companyName"].ToString();
                    objSystemData.DbVersion = row["dbVersion"].ToString();
                    objSystemData.SmtpServer = row["smtpServer"].ToString();
                    objSystemData.SmtpAuth = Convert.ToBoolean(row["smtpAuth"]);
                    objSystemData.SmtpUser = row["smtpUser"].ToString();
                    objSystemData.SmtpPass = row["smtpPass"].ToString();
                    objSystemData.AttachemntDirectory = row["attachDirectory"].ToString();
                    objSystemData.ResvStartTime = Convert.ToDateTime(row["resvStartTime"]);
                    objSystemData.ResvEndTime = Convert.ToDateTime(row["resvEndTime"]);
                    objSystemData.SlotDuration = Convert.ToInt32(row["slotDuration"]);
                    objSystemData.SMTPSender = row["smtpSender"].ToString();
                    objSystemData.ShowAdminWorkTimer = Convert.ToBoolean(row["showAdminWorkTimer"]);
                    objSystemData.HideOtherService = Convert.ToBoolean(row["hideOtherService"]);
                    objSystemData.DBSubVersion = row["dbSubVersion"].ToString();


                    // These defaults apply to options that have no item in the lookup table.
                    // Settings not listed here keep whatever the SystemDataModel constructor gives
                    // them.
                    objSystemData.EnableTLS = false;
                    objSystemData.SMTPPort = 0;
                    // A missing queueRefreshInterval item reads as 60000.
                    objSystemData.QueueRefreshInterval = 60000;
                    objSystemData.CSS = "";
                    objSystemData.InterestSectionTitle = "Products & Services";
                    objSystemData.InterestColHeader1 = "";
                    objSystemData.InterestColHeader2 = "";
                    objSystemData.InterestColHeader3 = "";
                    objSystemData.InterestColHeader4 = "";
                    // A missing passwordExpireDays item reads as 90.
                    objSystemData.PasswordExpireDays = 90;
                    objSystemData.NotificationMethod = 0;

                    // Get System Options
                    LookupTable lutTable = new LookupTable();
                    // The lookup table is pointed at this object's connection, so options are read
                    // from the same database as tblSystemData.
                    lutTable.PrimaryConnect = this.PrimaryConnect;
                    DataSet dsItems = lutTable.GetItems((int)LUTTableID.SystemOptions);
                    // Items are handled in the order the table returns them. If a name appears
                    // twice, the last one read wins.
                    foreach (DataRow dr in dsItems.Tables[0].Select())
                    {
                        object dataValue = null;
                        // itemValue holds the options that WriteSystemData saves with the
                        // four-argument SetSystemOption.
                        object sqlVal = dr["itemValue"];
                        // extDesc holds the options saved with the six-argument overload, such as
                        // the Twilio, Exchange, impersonation, alert colour and folder settings.
                        object externVal = dr["extDesc"];
                        dataValue = sqlVal;
                        // Names are matched case-sensitively and must match WriteSystemData
                        // exactly. Unknown names are ignored, so extra rows in the lookup table do
                        // no harm.
                        switch (dr["itemName"].ToString())
                        {
                            case "queueRefreshInterval":
                                objSystemData.QueueRefreshInterval = Convert.ToInt32(dataValue);
                                break;
                            case "smtpPort":
                                objSystemData.SMTPPort = Convert.ToInt32(dataValue);
                                break;
                            case "smtpTLS":
                                objSystemData.EnableTLS = Convert.ToBoolean(dataValue);
                                break;
                            case "singleSignon":
                                objSystemData.UseSingleSignon = Convert.ToBoolean(dataValue);
                                break;
                            case "breakdownServices":
                                objSystemData.BreakDownServices = Convert.ToBoolean(dataValue);
                                break;
                            case "showHelpOnOpen":
                                objSystemData.ShowHelpOnOpen = Convert.ToBoolean(dataValue);
                                break;
                            case "requireCrossSell":
                                objSystemData.RequireCrossSellSelection = Convert.ToBoolean(dataValue);
                                break;
                            case "enableQT":
                                objSystemData.EnableQTPlugin = Convert.ToBoolean(dataValue);
                                break;
                            case "hideXSell":
                                objSystemData.HideCrossSell = Convert.ToBoolean(dataValue);
                                break;
                            case "hideReferrer":
                                objSystemData.HideReferrer = Convert.ToBoolean(dataValue);
                                break;
                            case "lcUpdateMsg":
                                objSystemData.LobbyCentralUpdateMessageStatic = Convert.ToBoolean(dataValue);
                                break;
                            case "interestSectionTitle":
                                objSystemData.InterestSectionTitle = dataValue.ToString();
                                break;

                            case "emailQueueAlert":
                                objSystemData.SendQueueUpdateEmail = Convert.ToBoolean(dataValue);
                                break;
                            case "multiTicket":
                                objSystemData.UseMultiCustomerTicketHandling = Convert.ToBoolean(dataValue);
                                break;
                            case "css":
                                objSystemData.CSS = dataValue.ToString();
                                break;
                            case "interestColumnHeader1":
                                objSystemData.InterestColHeader1 = dataValue.ToString();
                                break;
                            case "interestColumnHeader2":
                                objSystemData.InterestColHeader2 = dataValue.ToString();
                                break;
                            case "interestColumnHeader3":
                                objSystemData.InterestColHeader3 = dataValue.ToString();
                                break;
                            case "interestColumnHeader4":
                                objSystemData.InterestColHeader4 = dataValue.ToString();
                                break;
                            case "maxTicketNumber":
                                objSystemData.MaxTicketNumber = Convert.ToInt32(dataValue);
                                break;
                            case "callQueueReminder":
                                objSystemData.CallQueueReminder = Convert.ToInt32(dataValue);
                                break;
                            case "notificationMethod":
                                objSystemData.NotificationMethod = Convert.ToInt32(dataValue);
                                break;
                            case "internalCustIDReq":
                                objSystemData.InternalCustomerNumberRequired = Convert.ToBoolean(dataValue);
                                break;
                            case "usersJoinQueue":
                                objSystemData.UsersJoinQueue = Convert.ToBoolean(dataValue);
                                break;
                            case "keepChatOnTop":
                                objSystemData.KeepChatOnTop = Convert.ToBoolean(dataValue);
                                break;
                            case "sendSMSToUsers":
                                objSystemData.SendSMSToUsers = Convert.ToBoolean(dataValue);
                                break;
                            case "twilioPhone":
                                // This is read from extDesc, not dataValue, because
                                // WriteSystemData stores it through the extended overload. A
                                // DBNull there becomes an empty string through ToString.
                                objSystemData.TwilioPhoneNumber = externVal.ToString();
                                break;
                            case "twilioAccount":
                                objSystemData.TwilioAccountSID = externVal.ToString();
                                break;
                            case "twilioToken":
                                objSystemData.TwilioToken = externVal.ToString();
                                break;
                            case "disableAppointments":
                                objSystemData.DisableAppointmentCheckIn = Convert.ToBoolean(dataValue);
                                break;
                            case "disableVisitorCenter":
                                objSystemData.DisableVisitorCenter = Convert.ToBoolean(dataValue);
                                break;
                            case "emailWorkNotification":
                                objSystemData.SendWorkTicketNotification = Convert.ToBoolean(dataValue);
                                break;
                            case "showAllUsers":
                                objSystemData.ShowAllUsersAtLocation = Convert.ToBoolean(dataValue);
                                break;
                            case "hideAccountNumberField":
                                objSystemData.HideAccountNumberField = Convert.ToBoolean(dataValue);
                                break;
                            case "hideInternalCustNumField":
                                objSystemData.HideInternalCustomerNumberField = Convert.ToBoolean(dataValue);
                                break;

                            case "cardreaderOption":
                                // Enum.Parse accepts either the member name or the number that
                                // WriteSystemData stores. A number with no matching member still
                                // parses, giving an unnamed enum value.
                                objSystemData.CardReaderOption = (CardreaderType)Enum.Parse(typeof(CardreaderType), dataValue.ToString());
                                break; 

                            case "passwordExpireDays":
                                objSystemData.PasswordExpireDays = Convert.ToInt32(dataValue);
                                break;

                            case "olsSubscriberID":
                                objSystemData.OLSSubscriberID = dataValue.ToString();
                                break; 

                            case "olsToken":
                                objSystemData.OLSToken = dataValue.ToString();
                                break;

                            case "repeatNotification":
                                objSystemData.RepeatNotification = Convert.ToInt32(dataValue);
                                break;

                            case "hideLoggedOutUsers":
                                objSystemData.HideLoggedOutUsers = Convert.ToBoolean(dataValue);
                                break;

                            case "disableCFValEdit":
                                objSystemData.DisableCFValidationEdit = Convert.ToBoolean(dataValue);
                                break;

                            case "notifySupervisorCount":
                                objSystemData.NotificationCountSupervisor = Convert.ToInt32(dataValue);
                                break;

                            case "notifyUserCount":
                                objSystemData.NotificationCountUser = Convert.ToInt32(dataValue);
                                break;

                            case "maskCustEmail":
                                objSystemData.MaskCustNameEmails = Convert.ToBoolean(dataValue);
                                break;

                            case "includeCFInEmail":
                                objSystemData.IncludeCustomFieldsInEmail = Convert.ToBoolean(dataValue);
                                break;

                            case "alertColors":
                                // An empty or null extDesc leaves ListAlertColors at its
                                // constructor default instead of failing in the deserializer.
                                if (!String.IsNullOrEmpty(externVal.ToString()))
                                {
                                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                                    objSystemData.ListAlertColors = serializer.Deserialize<List<ListAlertColorModel>>(externVal.ToString());
                                }
                                break;
                            case "repeatODAlert":
                                objSystemData.RepeatODAlert = Convert.ToInt32(dataValue);
                                break;

                            case "allowCustNotify":
                                objSystemData.AllowCustomerNotification = Convert.ToBoolean(dataValue);
                                break;

                            case "userActivityRet":
                                objSystemData.UserActivityToRetain = Convert.ToInt32(dataValue);
                                break;

                            case "sortByOrigIn":
                                objSystemData.SortByOriginalTimeIn = Convert.ToBoolean(dataValue);
                                break;

                            case "assignKioskCustomer":
                                objSystemData.AssignKioskCustomer = Convert.ToBoolean(dataValue);
                                break;

                            case "disableHelpCard":
                                objSystemData.DisableHelpCard = Convert.ToBoolean(dataValue);
                                break;

                            case "exchangeURL":
                                objSystemData.ExchangeServerURL = externVal.ToString();
                                break;

                            case "impUser":
                                objSystemData.ImpersonateUser = externVal.ToString();
                                break;

                            case "impPassword":
                                objSystemData.ImpersonatePassword = externVal.ToString();
                                break;

                            case "showAllAssignedUsers":
                                objSystemData.ShowAllAssignUsers = Convert.ToBoolean(dataValue);
                                break;

                            case "apptSlotInt":
                                objSystemData.ApptSlotInterval = Convert.ToInt32(dataValue);
                                break;

                            case "showVstrByQ":
                                objSystemData.ShowVisitorByQueue = Convert.ToBoolean(dataValue);
                                break;

                            case "useLastNameFirst":
                                objSystemData.UseLastNameFirst = Convert.ToBoolean(dataValue);
                                break;

                            case "operationMode":
                                // Like cardreaderOption, the stored value is the enum's number,
                                // and Enum.Parse turns the digit string back into OperationMode.
                                objSystemData.OperationMode = (OperationMode)Enum.Parse(typeof(OperationMode), dataValue.ToString());
                                break;

                            case "closeAfterOpen":
                                // The value is turned into text before Convert.ToBoolean, so only
                                // "True" or "False" (any case) parses. A stored "1" would throw
                                // here, where the other flags would read it as true.
                                objSystemData.CloseAfterCheckIn = Convert.ToBoolean(dataValue.ToString());
                                break;
                            case "notifyOnDelete":
                                objSystemData.NotifyOnDelete = Convert.ToBoolean(dataValue);
                                break;
                            case "combineQueues":
                                objSystemData.CombineQueues = Convert.ToBoolean(dataValue);
                                break;
                            case "qmonitorAdFolder":
                                objSystemData.QMonitorAdFolder = externVal.ToString();
                                break;
                            case "imageCapFolder":
                                objSystemData.ImageCaptureFolder = externVal.ToString();
                                break;
                            case "maxApptPerSlot":
                                objSystemData.MaxAppointmentPerSlot = Convert.ToInt32(dataValue);
                                break;
                        }

                        // The check sits inside the loop, so it runs after every item. An empty
                        // folder is filled with the site's data/qmonitor or data/imagecap path,
                        // and a later qmonitorAdFolder or imageCapFolder item overwrites that.
                        // With no option items at all the loop body never runs and both folders
                        // stay as constructed.
                        if (this.currentContext != null)
                        {
                            if (string.IsNullOrEmpty(objSystemData.QMonitorAdFolder))
                                objSystemData.QMonitorAdFolder = this.currentContext.Server.MapPath("~/data/qmonitor");
                            if (string.IsNullOrEmpty(objSystemData.ImageCaptureFolder))
                                objSystemData.ImageCaptureFolder = this.currentContext.Server.MapPath("~/data/imagecap");
                        }

                    }
                }

                // On a missing tblSystemData row this returns a model carrying only the
                // constructor defaults, not the fallbacks above.
                return objSystemData;
            }
            catch (Exception ex)
            {
                // This wrapper leaves out the stack trace that the other methods include.
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
		#endregion 
		#region Key methods 

        /// <summary>
        /// Returns every tblKey row, ordered by dateAdded, as the first table of the DataSet
        /// returned by GetRows.
        /// </summary>
        public DataTable GetKeys()
        {
            try
            {
                DataTable retVal = new DataTable();
                ParamHash htParams = new ParamHash();

                string sql = "SELECT * FROM tblKey ORDER BY dateAdded";

                // The query carries no parameters, so the overload without a ParamHash is used.
                retVal = GetRows(sql).Tables[0];

                return retVal;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Deletes keys and returns true when at least one row was removed. A null or empty serial
        /// deletes every row in tblKey, not none.
        /// </summary>
        public bool DeleteKey(string serialNumber)
        {
            try
            {
                bool retVal = false;

                ParamHash htParams = new ParamHash();
                string sql = "";
                // This branch drops the WHERE clause, so passing "" clears the whole key table.
                if (string.IsNullOrEmpty(serialNumber))
                {
                    sql = "DELETE FROM tblKey";
                }
                else
                {
                    sql = "DELETE FROM tblKey WHERE serialNumber=@serialNumber";
                }

                // The parameter is added on both branches. In the delete-all case it is simply not
                // referenced by the SQL.
                htParams.Add("@serialNumber", serialNumber, DbType.String);

                // Zero rows, for example an unknown serial, makes the method return false without
                // an error.
                int recordsAffected = DeleteSingleRow(htParams, sql);

                
                if (recordsAffected > 0)
                    retVal = true;
                return retVal;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Inserts one key row and returns true when the insert reported an affected row. A failed
        /// insert, such as a constraint violation, throws through the catch instead of returning
        /// false.
        /// </summary>
        public bool WriteKey(string serialNumber, string regName, DateTime dateAdded)
        {
            try
            {
                bool retVal = false;

                ParamHash htParams = new ParamHash();
                // The INSERT lists no columns, so it depends on tblKey having exactly these three
                // columns in the order regName, serialNumber, dateAdded.
                string sql = "INSERT INTO tblKey VALUES(@regName,@serialNumber,@dateAdded)";

                htParams.Add("@regName", regName, DbType.String);
                // The parameter is added as "@serialnumber" in lowercase, while the SQL text
                // refers to @serialNumber.
                htParams.Add("@serialnumber", serialNumber, DbType.String);
                htParams.Add("@dateAdded", dateAdded, DbType.DateTime);

                int recordsAffected = 0;

                WriteSingleRow(htParams, sql,out recordsAffected);
                // An INSERT of one row normally reports 1, so false here means the database
                // reported no row written.
                if (recordsAffected > 0)
                {
                    retVal = true;
                }



                return retVal;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

		#endregion

		#region Lic methods 

        private void SetAllowedModules()
        {

        }

        public void RefreshModules()
        {

        }

        /// <summary>
        /// Validates the serial through RedQueen and returns the feature flags for the licence,
        /// with no status, day count or licence count. For those, use ValidateLicense.
        /// </summary>
        public SysFeatureDS GetLicFeatures(string serialNumber, string url, string encComm, string encKey, string persistKey)
        {
            try
            {
                SysFeatureDS sysFeaturesDS = new SysFeatureDS();

                // The constructor takes its arguments in the order url, encComm, persistKey,
                // encKey, which is not the order of this method's parameters.
                RedQueen qlmLic = new RedQueen(url, encComm, persistKey, encKey);
                // The result of this validation is not examined here. Feature flags are mapped
                // from Lic after the call whatever the outcome.
                qlmLic.Lic.ValidateLicense(serialNumber);

                sysFeaturesDS = SetFeatures(qlmLic.Lic);

                return sysFeaturesDS;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Maps the licence's single Features value onto SysFeatureDS flags.
        /// VisitorKioskTrialExpire is preset to 1 January 1900, and that value stays unless a
        /// visitor kiosk evaluation supplies a real date.
        /// </summary>
        private SysFeatureDS SetFeatures(QlmLicenseLib.QlmLicense qlmLicense)
        {
            try
            {
                SysFeatureDS sysFeaturesDS = new SysFeatureDS();

                sysFeaturesDS.VisitorKioskTrialExpire = new DateTime(1900, 1, 1);

                // Each test compares Features for exact equality, not by individual bits. A value
                // not listed below, for example 72, sets no flag, and 2 and 3 both set only Site.
                if (qlmLicense.Features == 1)
                {
                    sysFeaturesDS.Core = true;
                }
                if (qlmLicense.Features == 2)
                {
                    sysFeaturesDS.Site = true;
                }
                if (qlmLicense.Features == 3)
                {
                    sysFeaturesDS.Site = true;
                }
                if (qlmLicense.Features == 4)
                {
                    sysFeaturesDS.Kiosk = true;
                }
                if (qlmLicense.Features == 8)
                {
                    sysFeaturesDS.Subscription = true;
                }
                if (qlmLicense.Features == 16)
                {
                    sysFeaturesDS.LcWeb = true;
                }
                if (qlmLicense.Features == 32)
                {
                    sysFeaturesDS.QMonitor = true;
                }
                // Only here is the expiry date carried over, and only when the licence reports
                // itself as an evaluation. Otherwise the 1900 date from above stays.
                if (qlmLicense.Features == 64)
                {
                    sysFeaturesDS.VisitorKiosk = true;
                    if (qlmLicense.IsEvaluation())
                    {
                        sysFeaturesDS.VisitorKioskTrialExpire = qlmLicense.ExpiryDate;
                    }
                        
                }
                if (qlmLicense.Features == 128)
                {
                    sysFeaturesDS.Enterprise = true;
                }
                // Combined values are listed case by case. 136 sets Subscription and Enterprise
                // together, and 9 below sets Subscription and Core.
                if (qlmLicense.Features == 136)
                {
                    sysFeaturesDS.Subscription = true;
                    sysFeaturesDS.Enterprise = true;
                }
                if (qlmLicense.Features == 9)
                {
                    sysFeaturesDS.Subscription = true;
                    sysFeaturesDS.Core = true;
                }

                return sysFeaturesDS;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Returns a fixed string constant. Nothing is looked up or generated.
        /// </summary>
        public string GetEvaluationKey()
        {
            string retVal = "YOUR-EVALUATION-LICENSE-KEY";
            
            return retVal;
        }

        /// <summary>
        /// Validates the specified serial number.
        /// </summary>
        /// <param name="serial">The serial.</param>
        /// <param name="evalDays">The eval days.</param>
        /// <param name="isEvalLicense">if set to <c>true</c> [is eval license].</param>
        /// <param name="licenseCount">The license count.</param>
        public bool ValidateLicense(string serial, string url, string encComm, string encKey, string persistKey, out int evalDays, out bool isEvalLicense, out int licenseCount, out SysFeatureDS sysFeaturesDS)
        {
            try
            {
                // This value is overwritten by the out argument of the call below and is then
                // thrown away. Callers of this overload never see the expiry date.
                DateTime expireDate = new DateTime(1900, 1, 1);
                 
                // Delegates to the full overload and returns its result, which carries the same
                // status handling and out values.
                return ValidateLicense(serial, url, encComm, encKey, persistKey, out evalDays, out isEvalLicense, out licenseCount,out sysFeaturesDS,out expireDate);
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Validates the serial and reports the outcome through out parameters. It returns true for
        /// Demo, Expired or Valid status and false for any other. The features and the licence
        /// count are only filled in on the branches that set them.
        /// </summary>
        public bool ValidateLicense(string serial, string url, string encComm, string encKey, string persistKey, out int evalDays, out bool isEvalLicense, out int licenseCount, out SysFeatureDS sysFeaturesDS, out DateTime expirationDate)
        {
            try
            {
                bool retVal = false;
                // Out parameters must be assigned before the method returns, so each one gets a
                // default first. isEvalLicense is then reset to false below, so any status not
                // handled ends with false.
                evalDays = 0;
                isEvalLicense = true;
                licenseCount = 0;
                sysFeaturesDS = new SysFeatureDS();
                expirationDate = new DateTime(1900, 1, 1);

                evalDays = 0;
                isEvalLicense = false;
                licenseCount = 0;

                // As in GetLicFeatures, the constructor argument order differs from this method's
                // parameter order.
                RedQueen qlm = new RedQueen(url, encComm, persistKey, encKey);
                RedQueen.LicenseStatus qlmStatus = RedQueen.LicenseStatus.Invalid;
                // The status starts as Invalid and is replaced by the result of validation. Any
                // status other than the three checked below keeps retVal false.
                qlmStatus = qlm.ValidateLicense(serial);
                // The expiry date is copied before the status is examined, so it is set even when
                // the method returns false.
                expirationDate = qlm.Lic.ExpiryDate;

                // A demo licence returns true with the days left, the licence count and its
                // features. It counts as an evaluation unless its features include Subscription.
                if (qlmStatus == RedQueen.LicenseStatus.Demo)
                {
                    evalDays = qlm.Lic.DaysLeft;
                    retVal = true;
                    isEvalLicense = true;
                    sysFeaturesDS = SetFeatures(qlm.Lic);
                    licenseCount = qlm.Lic.NumberOfLicenses;
                    // Subscription is checked after SetFeatures, so a demo whose Features is 8, 9
                    // or 136 is reported as not an evaluation.
                    if (sysFeaturesDS.Subscription)
                    {
                        isEvalLicense = false;
                    }
                }

                // An expired licence still returns true, so callers must look at evalDays and
                // expirationDate to see the expiry. The licence count stays 0 on this branch.
                if (qlmStatus == RedQueen.LicenseStatus.Expired)
                {
                    retVal = true;
                    evalDays = qlm.Lic.DaysLeft;
                    // When the licence has a positive Duration, the expiry is recomputed from the
                    // current time. For example, a DaysLeft of 5 gives now plus five days,
                    // replacing the ExpiryDate copied above.
                    if (qlm.Lic.Duration > 0)
                    {
                        expirationDate = DateTime.Now.AddDays(evalDays);
                    }

                    sysFeaturesDS = SetFeatures(qlm.Lic);
                    // Unlike the Demo branch, this sets isEvalLicense explicitly both ways, true
                    // for a licence without Subscription.
                    if (sysFeaturesDS.Subscription)
                    {
                        isEvalLicense = false;
                        
                    }
                    else
                    {
                        isEvalLicense = true;
                    }
                }

                // A valid licence fills in the features and the licence count. evalDays stays 0
                // and isEvalLicense stays false.
                if (qlmStatus == RedQueen.LicenseStatus.Valid)
                {
                    retVal = true;
                    sysFeaturesDS = SetFeatures(qlm.Lic);
                    licenseCount = qlm.Lic.NumberOfLicenses;
                }


                // True for Demo, Expired or Valid and false for every other status.
                return retVal;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        #endregion
    }
}
