/*
 * Stores and reads messages between users in tblMessage: recording one message with sender,
 * recipient, send time and session, fetching one by ID, listing them by recipient and date range
 * or by session, and building a one-row-per-session log. Unlike the lookup and location classes,
 * failures go to the inherited ThrowException with a category (SQL or general) and a
 * method-prefixed message, and each method returns a value prepared before its try block.
 */
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using log4net;
using System;
using System.Data;
using System.Runtime.Remoting;
using System.Security.Cryptography;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    [Obsolete]
    public class RMessage : RBase
    {
        /// <summary>
        /// Inserts a message with priority fixed at 0 and returns the new messageID taken from
        /// WriteSingleRow's result, or 0 when no row was written.
        /// </summary>
        public int RecordMessage(MessageDS messageDS)
        {
            int messageID = 0;
            try
            {
                ParamHash paramHash = new ParamHash();
                string sql = "INSERT INTO tblMessage (userFrom,userTo,message,dateTimeSent,priority,sessionID) VALUES(@userFrom,@userTo,@message,@dateTimeSent,0,@sessionID)";
                paramHash.Add("@userFrom", messageDS.UserFrom, DbType.Int32);
                paramHash.Add("@userTo", messageDS.UserTo, DbType.Int32);
                paramHash.Add("@message", messageDS.Message, DbType.String);
                paramHash.Add("@dateTimeSent", messageDS.DateTimeSent, DbType.DateTime);
                paramHash.Add("@sessionID", messageDS.SessionID, DbType.String);
                int rowsAffected = 0;
                Object value = this.WriteSingleRow(paramHash, sql, out rowsAffected);

                if (rowsAffected > 0)
                {
                    messageID = Convert.ToInt32(value);
                }
            }
            catch (Exception x)
            {
                // The only catch here, so SQL errors share the general category.
                ThrowException(GeneralExceptionType.Exception, "RMessage:  " + x.Message, x);
            }

            return messageID;
        }


        /// <summary>
        /// Copies the row with this messageID into a new MessageDS; a miss returns the unfilled
        /// object.
        /// </summary>
        public MessageDS GetMessage(int messageID)
        {
            MessageDS messageDS = new MessageDS();

            try
            {
                ParamHash paramHash = new ParamHash();
                string sql = "SELECT * FROM tblMessage WHERE messageID=@messageID";
                paramHash.Add("@messageID", messageID, DbType.Int32);
                DataRow dr = this.GetSingleRow(paramHash, sql);

                if (dr != null)
                {
                    messageDS.MessageID = (int)dr["messageID"];
                    messageDS.UserFrom = (int)dr["userFrom"];
                    messageDS.UserTo = (int)dr["userTo"];
                    messageDS.Message = dr["message"].ToString();
                    messageDS.DateTimeSent = Convert.ToDateTime(dr["dateTimeSent"]);
                    messageDS.Priority = (int)dr["priority"];
                }
            }
            catch (System.Data.SqlClient.SqlException x)
            {
                // SqlException is caught first so database errors get the SQLException category;
                // anything else falls to the general handler.
                ThrowException(GeneralExceptionType.SQLException, "RMessage.GetMessage:  " + x.Message, x);
            }
            catch (Exception x)
            {
                ThrowException(GeneralExceptionType.Exception, "RMessage.GetMessage:  " + x.Message, x);
            }

            return messageDS;
        }


        public DataTable GetMessages(int userID, DateTime startDate, DateTime endDate)
        {
            DataTable dt = new DataTable();

            try
            {
                ParamHash paramHash = new ParamHash();
                // A @userID of 0 disables the recipient filter. CONVERT style 112 renders
                // dateTimeSent as yyyymmdd, and casting back gives midnight of that day, so times
                // are ignored: a message sent in the afternoon of the end day still counts when
                // endDate is that day's midnight.
                string sql = "SELECT * FROM tblMessage WHERE (@userID=0 OR userTo=@userID) AND cast(CONVERT(varchar(8), dateTimeSent, 112) AS datetime) >= @startDate AND cast(CONVERT(varchar(8), dateTimeSent, 112) AS datetime) <= @endDate ORDER BY dateTimeSent";
                paramHash.Add("@userID", userID, DbType.Int32);
                paramHash.Add("@startDate", startDate, DbType.DateTime);
                paramHash.Add("@endDate", endDate, DbType.DateTime);
                DataSet ds = this.GetRows(paramHash, sql);
                dt = ds.Tables[0];
            }
            catch (System.Data.SqlClient.SqlException x)
            {
                ThrowException(GeneralExceptionType.SQLException, "RMessage.GetMessages:  " + x.Message, x);
            }
            catch (Exception x)
            {
                ThrowException(GeneralExceptionType.Exception, "RMessage.GetMessages:  " + x.Message, x);
            }

            return dt;
        }


        /// <summary>
        /// Returns every message of one session in send order.
        /// </summary>
        public DataTable GetMessages(string sessionID)
        {
            DataTable dt = new DataTable();
            try
            {
                ParamHash paramHash = new ParamHash();
                string sql = "SELECT * FROM tblMessage WHERE sessionID=@sessionID ORDER BY dateTimeSent";
                paramHash.Add("@sessionID", sessionID, DbType.String);
                DataSet ds = this.GetRows(paramHash, sql);
                dt = ds.Tables[0];
            }
            catch (System.Data.SqlClient.SqlException x)
            {
                ThrowException(GeneralExceptionType.SQLException, "RMessage.GetMessages:  " + x.Message, x);
            }
            catch (Exception x)
            {
                ThrowException(GeneralExceptionType.Exception, "RMessage.GetMessages:  " + x.Message, x);
            }

            return dt;
        }

        public DataTable GetMessageLog()
        {
            DataTable dt = new DataTable();
            try
            {
                // DISTINCT on sessionID with three TOP 1 subqueries gives one row per session; the
                // subqueries have no ORDER BY, so time, sender and recipient come from whichever
                // row the server returns first for that session, not necessarily the same row for
                // all three.
                string sql = "select distinct M.sessionID,(select top 1 dateTimeSent from tblMessage where sessionID=M.sessionID) as dateTimeSent,(select top 1 userFrom from tblMessage where sessionID=M.sessionID) as userFrom, (select top 1 userTo from tblMessage where sessionID=M.sessionID) as userTo from tblMessage AS M";
                dt = this.GetRows(sql).Tables[0];
            }
            catch (System.Data.SqlClient.SqlException x)
            {
                ThrowException(GeneralExceptionType.SQLException, "RMessage.GetMessageLog:  " + x.Message, x);
            }
            catch (Exception x)
            {
                ThrowException(GeneralExceptionType.Exception, "RMessage.GetMessageLog:  " + x.Message, x);
            }

            return dt;
        }
    }
}
