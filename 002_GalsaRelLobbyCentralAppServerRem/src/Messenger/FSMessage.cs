/*
 * Reads and writes chat messages stored in tblMessage through the query helpers inherited from
 * RBase. Each public method puts its values into a ParamHash under the placeholder names of one
 * SQL string, then hands both to GetSingleRow, GetRows or WriteSingleRow. WriteMessage uses one
 * method for both insert and update, keyed on whether MsgID is zero. Every method catches any
 * exception and throws a new one whose text names the class and method.
 */
using GalsaRel.DatabaseManager;
using System;
using System.Data;
using System.Reflection;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.Messenger
{
    /// <summary>
    /// Row holder for one tblMessage record; GetMessage fills, and WriteMessage reads, the id,
    /// user, time, text and name properties, while FID, TID and Action are not read or set anywhere
    /// in this file.
    /// </summary>
    [Serializable]
    public class ChatMessage
    {
        public int MsgID { get; set; }
        public int UserIDFrom { get; set; }
        public int UserIDTo { get; set; }

        public DateTime SentAt { get; set; }
        public DateTime SeenAt { get; set; }
        public String FID { get; set; }
        public String TID { get; set; }
        public String Message { get; set; }
        public DateTime ExpiresOn { get; set; }

        public String Action { get; set; }
        public String NameFrom { get; set; }
        public String NameTo { get; set; }


    }

    /// <summary>
    /// Serializable like ChatMessage so it can be serialized by value; nothing in this file creates
    /// or fills it.
    /// </summary>
    [Serializable]
    public class ActiveConversation
    {
        public string TargetUserID { get; set; }
        public String TargetName { get; set; }
        public DateTime SentAt { get; set; }
        public String SentAtString { get; set; }

    }
    public class FSMessage : RBase
    {

        /// <summary>
        /// Each placeholder here must be added to the ParamHash under exactly the same name by the
        /// method that runs the query.
        /// </summary>
        private static readonly String GET_MESSAGE = "SELECT * FROM tblMessage WHERE msgID=@msgID";
        private static readonly String GET_MESSAGES_FOR_USER = "SELECT * FROM tblMessage WHERE userIDTo=@userIDTo AND userIDFrom=@userIDFrom";
        private static readonly String INSERT_MESSAGE = "INSERT INTO tblMessage (userIDFrom,userIDTo,sentAt,seenAt,expiresOn,message,nameFrom,nameTo) VALUES(@userIDFrom,@userIDTo,@sentAt,@seenAt,@expiresOn, @message,@nameFrom,@nameTo)";
        private static readonly String UPDATE_MESSAGE = "UPDATE tblMessage SET userIDFrom=@userIDFrom, userIDTo=@userIDTo, sentAt=@sentAt, seenAt=@seenAt, expiresOn=@expiresOn, message=@message, nameFrom=@nameFrom, nameTo=@nameTo WHERE msgID=@msgID";
        /// <summary>
        /// Rows are grouped per ordered (sender, receiver) pair, so a chat where A wrote to B and B
        /// wrote to A yields two rows, each with that direction's latest sentAt.
        /// </summary>
        private static readonly String GET_ACTIVE_CONVERSATIONS_FOR_USER = "select  userIDFrom, userIDTo, max(nameFrom) as nameFrom, max(nameTo) as nameTo, max(sentAt) as sentAt  FROM tblMessage WHERE userIDTo = @userIDTo OR userIDFrom = @useridto group by useridfrom, userIDTo";



        public ChatMessage GetMessage(int messageID)
        {
            try
            {
                // Stays null when no row matches, so callers must check for null before use.
                ChatMessage retChatMessage = null;
                ParamHash paramHash = new ParamHash();
                paramHash.Add("@msgID", messageID, DbType.Int32);
                DataRow dataRow = this.GetSingleRow(paramHash, GET_MESSAGE);
                if (dataRow != null)
                {

                    retChatMessage = new ChatMessage();
                    // Convert.ToInt32 and Convert.ToDateTime throw on a DBNull column, so a NULL
                    // in any of these fields fails the whole call through the catch below.
                    retChatMessage.MsgID = Convert.ToInt32(dataRow["msgID"]);
                    retChatMessage.UserIDFrom = Convert.ToInt32(dataRow["userIDFrom"]);
                    retChatMessage.UserIDTo = Convert.ToInt32(dataRow["userIDTo"]);
                    retChatMessage.SentAt = Convert.ToDateTime(dataRow["sentAt"]);
                    retChatMessage.SeenAt = Convert.ToDateTime(dataRow["seenAt"]);
                    // ToString on DBNull returns an empty string, so NULL text columns come back
                    // as "" rather than null.
                    retChatMessage.Message = dataRow["message"].ToString();
                    retChatMessage.ExpiresOn = Convert.ToDateTime(dataRow["expiresOn"]);
                    retChatMessage.NameFrom = dataRow["nameFrom"].ToString();
                    retChatMessage.NameTo = dataRow["nameTo"].ToString();


                }
                return retChatMessage;


            }
            catch (Exception ex)
            {
                // The new exception's message holds the declaring type, method name, original
                // message and original stack trace.
                throw new Exception(String.Format("{0}.{1}:{2} {3}",
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    ex.Message,
                    ex.StackTrace));



            }


        }

        /// <summary>
        /// Returns only messages sent from userIDFrom to userToID; the reply direction needs a
        /// second call with the arguments swapped, and no ORDER BY is given.
        /// </summary>
        public DataView GetMessages(int userIDFrom, int userToID)
        {
            try
            {

                ParamHash paramHash = new ParamHash();

                paramHash.Add("@userIDTo", userToID, DbType.Int32);
                paramHash.Add("@userIDFrom", userIDFrom, DbType.Int32);

                // Only the first table of the result set is used, exposed through its default
                // view.
                return this.GetRows(paramHash, GET_MESSAGES_FOR_USER).Tables[0].DefaultView;


            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}",
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    ex.Message,
                    ex.StackTrace));
            }

        }


        /// <summary>
        /// Inserts a new message when MsgID is 0 and updates the stored row otherwise; returns the
        /// message id on success and 0 when no row was affected.
        /// </summary>
        public int WriteMessage(ChatMessage ds)
        {

            try
            {
               
                ParamHash paramHash = new ParamHash();

                String sql = "";

                int msgID = ds.MsgID;
                if (msgID == 0)
                {
                    sql = INSERT_MESSAGE;
                }
                else
                {
                    sql = UPDATE_MESSAGE;
                    // @msgID is only needed by the UPDATE's WHERE clause.
                    paramHash.Add("@msgID", ds.MsgID, DbType.Int32);
                }



                paramHash.Add("@userIDFrom", ds.UserIDFrom, DbType.Int32);
                paramHash.Add("@userIDTo", ds.UserIDTo, DbType.Int32);
                paramHash.Add("@sentAt", ds.SentAt, DbType.DateTime);
                paramHash.Add("@seenAt", ds.SeenAt, DbType.DateTime);
                paramHash.Add("@message", ds.Message, DbType.String);
                paramHash.Add("@expiresOn", ds.ExpiresOn, DbType.DateTime);
                paramHash.Add("@nameFrom", ds.NameFrom, DbType.String);
                paramHash.Add("@nameTo", ds.NameTo, DbType.String);

                int rows = 0;
                // rows tells whether the write touched anything, and on insert retVal is read as
                // the new msgID.
                object retVal = this.WriteSingleRow(paramHash, sql, out rows);
                if (rows > 0)
                {
                    if (msgID == 0)
                    {

                        // For example MsgID 0 with one row inserted and retVal 57 returns 57.
                        return Convert.ToInt32(retVal);
                    }
                    else
                    {
                        return msgID;
                    }


                }

                // Reached when rows is 0, such as an update whose msgID matches no row.
                return 0;

            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}",
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    ex.Message,
                    ex.StackTrace));
            }



        }


        /// <summary>
        /// Lists every (sender, receiver) pair in which userID takes part, with names and latest
        /// send time per pair.
        /// </summary>
        public DataView GetActiveConversationsForUser(int userID)
        {

            try
            {

                ParamHash paramHash = new ParamHash();

                // One parameter feeds both sides of the OR in the WHERE clause.
                paramHash.Add("@userIDTo", userID, DbType.Int32);

                return this.GetRows(paramHash, GET_ACTIVE_CONVERSATIONS_FOR_USER).Tables[0].DefaultView;

            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}",
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    ex.Message,
                    ex.StackTrace));
            }
        }


    }

}
