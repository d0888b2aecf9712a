/*
 * Maps rows of tblAttachment to AttachmentDS objects and back, through parameterized SQL run by
 * the query helpers inherited from RBase (GetSingleRow, GetRows, WriteSingleRow, DeleteSingleRow).
 * Single reads return a filled object or null, and request-wide reads return a DataView of raw
 * rows. One write method chooses insert or update from the object's id. Every method rethrows
 * failures as a new Exception carrying type, method, message and stack trace.
 */
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System;
using System.Data;
using System.Reflection;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    public class FSAttachment : RBase
    {
        #region Statemnts
        /// <summary>
        /// All statements take values only through @ parameters bound via ParamHash, so no caller
        /// value is placed into SQL text.
        /// </summary>
        private static readonly string GET_ATTACHMENT = "SELECT * FROM tblAttachment WHERE attachmentID=@attachmentID";
        private static readonly string GET_ATTACHMENTS_FOR_REQUEST = "SELECT * FROM tblAttachment WHERE requestID=@requestID";

        /// <summary>
        /// The insert supplies no attachmentID; WriteAttachment takes the new id from the value
        /// WriteSingleRow returns.
        /// </summary>
        private static readonly string INSERT_ATTACHMENT = "INSERT INTO tblAttachment (requestID,filename,attachDate,userID) VALUES(@requestID,@filename,@attachDate,@userID)";
        private static readonly string UPDATE_ATTACHMENT = "UPDATE tblAttachment SET requestID=@requestID, filename=@filename, attachDate=@attachDate, userID=@userID WHERE attachmentID=@attachmentID";

        private static readonly string DELETE_ATTACHMENT = "DELETE FROM tblAttachment WHERE attachmentID=@attachmentID";
        /// <summary>
        /// Removes every attachment row of one request, not a single row, although it is run
        /// through DeleteSingleRow.
        /// </summary>
        private static readonly string DELETE_ALL_ATTACHMENTS = "DELETE FROM tblAttachment WHERE requestID=@requestID";

        #endregion

        /// <summary>
        /// Returns null when no row matches. Columns are converted by name, so a NULL in requestID,
        /// attachDate or userID makes Convert throw, while a NULL filename becomes an empty string
        /// through ToString.
        /// </summary>
        public AttachmentDS GetAttachment(int attachmentID)
        {
            try
            {
                AttachmentDS retVal = null;
                ParamHash param = new ParamHash();
                param.Add("@attachmentID", attachmentID, DbType.Int32);
                DataRow row = GetSingleRow(param, GET_ATTACHMENT);
                if (row != null)
                {
                    retVal = new AttachmentDS();
                    retVal.AttachmentID = Convert.ToInt32(row["attachmentID"]);
                    retVal.RequestID = Convert.ToInt32(row["requestID"]);
                    retVal.Filename = row["filename"].ToString();
                    retVal.AttachmentDate = Convert.ToDateTime(row["attachDate"]);
                    retVal.UserID = Convert.ToInt32(row["userID"]);
                }

                return retVal;

            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Returns the first result table's default view, unsorted and with every column of
        /// tblAttachment, for callers to read by column name as GetAttachment does.
        /// </summary>
        public DataView GetAttachmentsForRequest(int requestID)
        {
            try
            {
                ParamHash param = new ParamHash();
                param.Add("@requestID", requestID, DbType.Int32);
                DataSet set = GetRows(param, GET_ATTACHMENTS_FOR_REQUEST);
                return set.Tables[0].DefaultView;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// An AttachmentID of 0 means new: the insert runs and the generated id is returned, e.g. 0
        /// in, one row written and 17 back from WriteSingleRow gives 17. Any other id runs the
        /// update and is returned unchanged, e.g. 5 in gives 5. If no row is affected, 0 is
        /// returned, so 0 signals failure in both cases.
        /// </summary>
        public int WriteAttachment(AttachmentDS ds)
        {
            try
            {
                ParamHash param = new ParamHash();
                String sql = "";
                int id = ds.AttachmentID;
                if (id == 0)
                {
                    sql = INSERT_ATTACHMENT;
                }
                else
                {
                    sql = UPDATE_ATTACHMENT;
                    // Only the update binds @attachmentID, as the insert statement has no such
                    // parameter.
                    param.Add("@attachmentID", ds.AttachmentID, DbType.Int32);
                }

                param.Add("@requestID", ds.RequestID, DbType.Int32);
                param.Add("@filename", ds.Filename, DbType.String);
                param.Add("@attachDate", ds.AttachmentDate, DbType.DateTime);
                param.Add("@userID", ds.UserID, DbType.Int32);
                int fx = 0;
                object newID = WriteSingleRow(param, sql, out fx);

                if (fx > 0)
                {
                    if (id == 0)
                    {
                        // Convert.ToInt32 turns a null newID into 0, which callers see the same as
                        // a failed write.
                        return Convert.ToInt32(newID);
                    }
                    else
                    {
                        return id;
                    }
                }

                return 0;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Returns the value DeleteSingleRow gives for the row with this id.
        /// </summary>
        public int DeleteAttachment(int attachmentID)
        {
            try
            {
                ParamHash param = new ParamHash();
                param.Add("@attachmentID", attachmentID, DbType.Int32);
                return DeleteSingleRow(param, DELETE_ATTACHMENT);
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public int DeleteAllAttachments(int requestID)
        {
            try
            {
                ParamHash param = new ParamHash();
                param.Add("@requestID", requestID, DbType.Int32);
                return DeleteSingleRow(param, DELETE_ALL_ATTACHMENTS);
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

    }
}
