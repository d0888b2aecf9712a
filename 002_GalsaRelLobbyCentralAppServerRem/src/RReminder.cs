/*
 * Reads, lists, saves and deletes rows of tblReminder through the parameterized query helpers
 * inherited from RBase: GetSingleRow, GetRows, WriteSingleRow and DeleteSingleRow. A single
 * reminder comes back as a ReminderDS filled column by column, a list comes back as a raw
 * DataTable, and writes and deletes report a bool based on the affected-row count. A ReminderID of
 * 0 marks a reminder that is not yet stored, so WriteReminder inserts it; any other ID updates the
 * existing row. Each method passes a SqlException or any other exception to ThrowException with
 * the method name prefixed to the message, and if that call returns, the method falls through to
 * its default result.
 */
using System;
using System.Data;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using GalsaRel.Utils;
using System.Data.SqlClient;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    [Obsolete]
    public class RReminder : RBase
    {
        #region GetReminder

        /// <summary>
        /// Loads one reminder by its key with a parameterized SELECT and copies the columns into a
        /// new ReminderDS. The ReminderID is taken from the argument rather than from the row,
        /// because the row was matched on that value.
        /// </summary>
        public ReminderDS GetReminder(int reminderID)
        {
            ReminderDS reminderDS = new ReminderDS();
            DataTable dataTable = new DataTable();

            try
            {
                ParamHash param = new ParamHash();
                String sql = "SELECT * FROM tblReminder WHERE reminderID=@reminderID";
                param.Add("@reminderID", reminderID, DbType.Int32);
                DataRow dr = GetSingleRow(param, sql);

                // When no row matches, the caller gets the freshly constructed ReminderDS with
                // only its default values, not null.
                if (dr != null)
                {
                    reminderDS.ReminderID = reminderID;
                    // These direct (int) casts need the column to hold a boxed int; a DBNull or
                    // another numeric type throws InvalidCastException, which the general catch
                    // below handles.
                    reminderDS.UserID = (int)dr["userID"];
                    reminderDS.CustomerID = (int)dr["customerID"];
                    reminderDS.EventDateTime = Convert.ToDateTime(dr["eventDateTime"]);
                    reminderDS.ReminderMsg = dr["reminderMsg"].ToString();
                    reminderDS.Status = (int)dr["status"];
                }
            }
            catch (SqlException sqlEx)
            {
                // SqlException is caught first so database failures are reported under the
                // SQLException category; anything else falls to the general handler.
                ThrowException(GeneralExceptionType.SQLException, "RReminder.GetReminder:  " + sqlEx.Message, sqlEx);
            }
            catch (Exception ex)
            {
                ThrowException(GeneralExceptionType.Exception, "RReminder.GetReminder:  " + ex.Message, ex);
            }
            return reminderDS;
        }

        #endregion

        #region GetReminders

        public DataTable GetReminders(Int32 userID)
        {
            // Passes 1900/1/1 as a sentinel date, which the overload below treats as "no date
            // filter". For example, GetReminders(5) returns every reminder of user 5 ordered by
            // eventDateTime.
            return GetReminders(new DateTime(1900, 1, 1), userID);	// 1900/1/1 default date.
        }

        /// <summary>
        /// Lists one user's reminders, optionally only those on a single day, as the first table of
        /// the result from GetRows.
        /// </summary>
        public DataTable GetReminders(DateTime eventDate, Int32 userID)
        {
            DataTable dataTable = new DataTable();

            try
            {
                ParamHash param = new ParamHash();
                string sql = "";

                param.Add("@userID", userID, DbType.Int32);
               
                // The comparison is exact, so only midnight of 1900/1/1 selects the unfiltered
                // query; the same date with any time of day goes to the date-filtered branch.
                if (eventDate == new DateTime(1900, 1, 1))
                {
                    sql = "SELECT * FROM tblReminder WHERE userID=@userID ORDER BY eventDateTime";
                }
                else
                {
                    // Keeps rows whose eventDateTime is at or after @eventDate and before
                    // @eventDate + 1, ordered by time.
                    sql = "SELECT * FROM tblReminder WHERE userID=@userID AND eventDateTime >= @eventDate " +
                          " AND eventDateTime < @eventDate + 1 ORDER BY eventDateTime";

                    // The date is sent as the short date string of eventDate, so its time of day
                    // is dropped before the database compares it.
                    param.Add("@eventDate", eventDate.ToShortDateString(), DbType.Date);
                }

                dataTable = GetRows(param, sql).Tables[0];
            }
            catch (SqlException sqlEx)
            {
                ThrowException(GeneralExceptionType.SQLException, "RReminder.GetReminders:  " + sqlEx.Message, sqlEx);
            }
            catch (Exception ex)
            {
                ThrowException(GeneralExceptionType.Exception, "RReminder.GetReminders:  " + ex.Message, ex);
            }
            return dataTable;
        }
        
        #endregion

        #region WriteReminder

        /// <summary>
        /// Saves a reminder and returns true only when the statement changed at least one row.
        /// </summary>
        public bool WriteReminder(ReminderDS reminderDS)
        {
            bool result = false;
            string sql = "";

            try
            {
                ParamHash param = new ParamHash();

                // A ReminderID of 0 means the reminder is new and gets inserted; any other value
                // updates the row with that ID.
                if (reminderDS.ReminderID == 0)
                {
                    // The INSERT names no columns, so the five values bind by position to the
                    // table's columns in their declared order.
                    sql = "INSERT INTO tblReminder VALUES(@userID,@customerID,@eventDateTime,@reminderMsg, @status)";
                }
                else
                {
                    sql = "UPDATE tblReminder SET userID=@userID, customerID=@customerID, eventDateTime=@eventDateTime, " +
                        "reminderMsg=@reminderMsg, status=@status WHERE reminderID=@reminderID";
                }

                param.Add("@reminderID", reminderDS.ReminderID, DbType.Int32);
                param.Add("@userID", reminderDS.UserID, DbType.Int32);
                param.Add("@customerID", reminderDS.CustomerID, DbType.Int32);
                param.Add("@eventDateTime", reminderDS.EventDateTime, DbType.DateTime);
                param.Add("@reminderMsg", reminderDS.ReminderMsg, DbType.String);
                param.Add("@status", reminderDS.Status, DbType.Int32);
                
                int rowsAffected = 0;

                WriteSingleRow(param, sql, out rowsAffected);

                // An UPDATE whose ReminderID matches no row affects 0 rows, so the method returns
                // false instead of throwing.
                if (rowsAffected > 0)
                    result = true;
            }
            catch (SqlException sqlEx)
            {
                ThrowException(GeneralExceptionType.SQLException, "RReminder.WriteReminder:  " + sqlEx.Message, sqlEx);
            }
            catch (Exception ex)
            {
                ThrowException(GeneralExceptionType.Exception, "RReminder.WriteReminder:  " + ex.Message, ex);
            }
            return result;
        }

        #endregion

        #region DeleteReminder

        /// <summary>
        /// Deletes the reminder with the given ID and returns true when a row was removed, false
        /// when no row had that ID.
        /// </summary>
        public bool DeleteReminder(int reminderID)
        {
            bool result = false;
         
            try
            {
                ParamHash param = new ParamHash();
                String sql =  "DELETE FROM tblReminder WHERE reminderID=@reminderID";

                param.Add("@reminderID", reminderID, DbType.Int32);

                int rowsAffected = DeleteSingleRow(param, sql);

                if (rowsAffected > 0) 
                    result = true;
            }
            catch (SqlException sqlEx)
            {
                ThrowException(GeneralExceptionType.SQLException, "RReminder.DeleteReminder:  " + sqlEx.Message, sqlEx);
            }
            catch (Exception ex)
            {
                ThrowException(GeneralExceptionType.Exception, "RReminder.DeleteReminder:  " + ex.Message, ex);
            }
            return result;
        }

        #endregion
    }
}
