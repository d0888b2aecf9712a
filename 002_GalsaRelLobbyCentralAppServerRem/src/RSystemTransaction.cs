/*
 * Reads, writes and deletes rows of tblSystemTransaction through query helpers inherited from
 * RBase. Single rows are mapped to AuditTransactionModel objects, and lists come back as a
 * DataView. Each public method builds a ParamHash of typed parameters, picks one of the fixed SQL
 * statements and hands both to an RBase helper. Lists are filtered either by user or by a day
 * range that includes its end day.
 */
using System;
using System.Reflection;
using System.Data;

using GalsaRel.DatabaseManager;

using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;


namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    public class RSystemTransaction : RBase
    {
        static readonly string GET_TRANSACTION = "SELECT * FROM tblSystemTransaction WHERE auditID=@auditID";
        static readonly string GET_TRANSACTIONS_BY_ID = "SELECT * FROM tblSystemTransaction WHERE userID=@userID";
        static readonly string GET_TRANSACTIONS_BY_DATE = "SELECT * FROM tblSystemTransaction WHERE tranDateTime >= @startDate AND tranDateTime < DATEADD(d,1,@endDate)";
        static readonly string INSERT_TRANSACTION = "INSERT INTO tblSystemTransaction (tranDateTime,activity,userID,logType) VALUES(@tranDateTime,@activity,@userID,@logType)";
        static readonly string UPDATE_TRANSACTON = "UPDATE tblSystemTransaction SET tranDateTime=@tranDateTime, activity=@activity, userID=@userID, logType=@logType WHERE auditID=@auditID";
        /// <summary>
        /// Uses the same day window as the date query, so a delete covers whole days from startDate
        /// through endDate.
        /// </summary>
        static readonly string DELETE_TRANSACTION = "DELETE FROM tblSystemTransaction WHERE tranDateTime >= @startDate AND tranDateTime < DATEADD(d,1,@endDate)";

        public AuditTransactionModel GetTransaction(int auditID)
        {
            try
            {
                // Stays null when no row matches, so an unknown auditID yields null rather than an
                // exception.
                AuditTransactionModel tran = null;

                ParamHash paramHash = new ParamHash();
                paramHash.Add("@auditID", auditID, DbType.Int32);
                DataRow dr = GetSingleRow(paramHash, GET_TRANSACTION);
                if (dr != null)
                {
                    tran = new AuditTransactionModel();
                    tran.AuditID = Convert.ToInt32(dr["auditID"]);
                    tran.TranDateTime = Convert.ToDateTime(dr["tranDateTime"]);
                    tran.Activity = dr["activity"].ToString();
                    tran.UserID = Convert.ToInt32(dr["userID"]);
                    // WriteTransaction stores logType as an integer, and Enum.Parse accepts that
                    // numeric text as well as a member name.
                    tran.LogType = (SystemTransactionAuditType)Enum.Parse(typeof(SystemTransactionAuditType), dr["logType"].ToString());
                }
                return tran;
            }
            catch (Exception ex)
            {
                // The new Exception has no inner exception, so callers see only a plain Exception
                // with the class, method, original message and stack trace as text.
                throw new Exception(MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name + ":" + ex.Message + " " + ex.StackTrace);
            }
        }

        public DataView GetTransactions(int userID)
        {
            // The dates are ignored when userID is above zero; a userID of 0 or less instead falls
            // into the date branch with both bounds at DateTime.MinValue.
            return GetTransactions(userID, DateTime.MinValue, DateTime.MinValue);
        }

        public DataView GetTransactions(DateTime startDate, DateTime endDate)
        {
            // Passing 0 as userID is what routes the call to the date query.
            return GetTransactions(0, startDate, endDate);
        }

        private DataView GetTransactions(int userID, DateTime startDate, DateTime endDate)
        {
            try
            {
                ParamHash paramHash = new ParamHash();
                string sql = "";
                if (userID>0)
                {
                    paramHash.Add("@userID", userID, DbType.Int32);
                    sql = GET_TRANSACTIONS_BY_ID;
                }
                else
                {
                    // ToShortDateString drops the time of day, so only the calendar day of each
                    // bound reaches the query.
                    paramHash.Add("@startDate", startDate.ToShortDateString(), DbType.Date);
                    paramHash.Add("@endDate", endDate.ToShortDateString(), DbType.Date);

                    sql = GET_TRANSACTIONS_BY_DATE;
                }

                DataSet dsResult = GetRows(paramHash, sql);

                // Only the first table of the result set is used.
                return dsResult.Tables[0].DefaultView;
            }
            catch (System.Exception ex)
            {
                throw new Exception(MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name + ":" + ex.Message + " " + ex.StackTrace);
            }
    }

        public int WriteTransaction(AuditTransactionModel ds)
        {
            try
            {
                ParamHash paramHash = new ParamHash();
                string cmd = "";

                // This local named userID holds the model's AuditID, not its UserID. Zero means
                // the row is inserted; any other value updates the row with that auditID.
                int userID = ds.AuditID;
                if (userID == 0)
                    cmd = INSERT_TRANSACTION;
                else
                {
                    cmd = UPDATE_TRANSACTON;
                    paramHash.Add("@auditID", ds.AuditID, DbType.Int32);
                }

                paramHash.Add("@tranDateTime", ds.TranDateTime, DbType.DateTime);
                paramHash.Add("@activity", ds.Activity, DbType.String);
                paramHash.Add("@userID", ds.UserID, DbType.Int32);
                paramHash.Add("@logType", (int)ds.LogType, DbType.Int32);

                int rowsAffected;
                object retVal = WriteSingleRow(paramHash, cmd, out rowsAffected);
                // An insert returns WriteSingleRow's value converted to int, and an update returns
                // the existing audit ID. No affected rows returns 0, so updating an auditID of 7
                // that no longer exists gives 0.
                if (rowsAffected > 0)
                {
                    if (userID == 0)
                        return Convert.ToInt32(retVal);
                    else
                        return userID;
                }
                else
                    return 0;

            }
            catch (System.Exception ex)
            {
                throw new Exception(MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name + ":" + ex.Message + " " + ex.StackTrace);
            }
        }

        public int DeleteTransaction(DateTime startDate, DateTime endDate)
        {
            try
            {
                ParamHash paramHash = new ParamHash();
                paramHash.Add("@startDate", startDate.ToShortDateString(), DbType.Date);
                paramHash.Add("@endDate", endDate.ToShortDateString(), DbType.Date);


                // The statement can match many rows across the day range, and the integer
                // DeleteSingleRow yields is returned unchanged.
                return DeleteSingleRow(paramHash, DELETE_TRANSACTION);
            }
            catch (System.Exception ex)
            {
                throw new Exception(MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name + ":" + ex.Message + " " + ex.StackTrace);
            }
        }
    }
}
