/*
 * Reads, lists, deletes and saves rows of tblRequestTicket, which are keyed by ticketID and
 * grouped by requestID, using the query helpers inherited from RBase. The single-ticket lookups
 * return a RequestTicketDS filled from one row, while GetTickets returns a DataTable that also
 * carries the queue name and the user's full name. WriteRequestTicket inserts when TicketID is 0
 * and updates otherwise, and after a successful write it copies the ticket's userID and timeSeen
 * onto the tblRequest_Queue row of the same request. Each method wraps any exception in a new
 * Exception whose message holds the declaring type, the method name, the original message and its
 * stack trace.
 */
using System;
using System.Linq;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System.Data;
using GalsaRel.DatabaseManager;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    public class RRequestTicket : RBase
    {
        //Format: 
        //UPDATE  tblRequest_Queue SET userID=@userID, timeSeen=@timeSeen WHERE requestID=@requestID

        private readonly string UPDATE_ACTIVE_REQUEST_TICKET = "UPDATE  tblRequest_Queue SET userID=@userID, timeSeen=@timeSeen WHERE requestID=@requestID";
      
        #region GetTicket
        /// <summary>
        /// Retrieve an instance of RequestTicketDS
        /// </summary>
        /// <param name="ticketID"></param>
        /// <returns></returns>
        public RequestTicketDS GetTicket(int ticketID)
        {
            try
            {
                // Created before the query, so when no row matches, the caller gets an instance
                // with default values instead of null.
                RequestTicketDS requestTicketDS = new RequestTicketDS();

                ParamHash dbparams = new ParamHash();
                String sql = "SELECT * FROM tblRequestTicket WHERE ticketID=@ticketID";
                dbparams.Add("@ticketID", ticketID, DbType.Int32);

                //Execute our query
                DataRow dr = GetSingleRow(dbparams, sql);

                // Without a matching row, every field keeps the default value set by the
                // RequestTicketDS constructor.
                if (dr != null)
                {
                    requestTicketDS.TicketID = ticketID;
                    requestTicketDS.RequestID = (int)dr["requestID"];
                    requestTicketDS.UserID = (int)dr["userID"];
                    requestTicketDS.TimeSeen = Convert.ToDateTime(dr["timeSeen"]);
                    requestTicketDS.TimeOut = Convert.ToDateTime(dr["timeOut"]);
                    requestTicketDS.Comments = dr["comments"].ToString();
                    requestTicketDS.QueueID = (int)dr["queueID"];
                    // The stored ticketAction is turned into its string form and parsed, which
                    // accepts either an enum member name or its numeric value; a value that is
                    // neither makes Enum.Parse throw, and that exception is wrapped below.
                    requestTicketDS.TicketAction = (TicketActionType)Enum.Parse(typeof(TicketActionType), dr["ticketAction"].ToString());
                }
                return requestTicketDS;
            }
            catch (Exception ex)
            {
                // Any failure, including a bad cast or a failed enum parse, is rethrown as a plain
                // Exception; its message carries the original message and stack trace as text.
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        #endregion

        #region GetLastTicket
        /// <summary>
        /// Retrieve the last ticket in Request_Ticket, but does not include
        /// Forward or Transfer ticket
        /// </summary>
        /// <param name="requestID"></param>
        /// <returns></returns>
        public RequestTicketDS GetLastTicket(int requestID)
        {
            try
            {
                RequestTicketDS requestTicketDS = new RequestTicketDS();

                ParamHash dbparams = new ParamHash();
                // TOP 1 together with ORDER BY ticketID DESC picks the row with the highest
                // ticketID among those whose ticketAction is not 5. For example, if a request has
                // tickets 10, 11 and 12 and ticket 12 has action 5, ticket 11 is returned.
                String sql = "SELECT TOP 1 * FROM tblRequestTicket WHERE requestID=@requestID AND ticketAction <> 5 ORDER BY ticketID DESC";
                dbparams.Add("@requestID", requestID, DbType.Int32);

                
                //Execute our query
                DataRow dr = GetSingleRow(dbparams, sql);
                
                // If the request has no qualifying ticket, TicketID stays at its default, and
                // callers can test that value to see that nothing was found.
                if(dr != null)
                {
                    // Unlike GetTicket, the ticket ID here comes from the row, because the lookup
                    // was made by requestID.
                    requestTicketDS.TicketID = (int)dr["ticketID"];
                    requestTicketDS.RequestID = (int)dr["requestID"];
                    requestTicketDS.UserID = (int)dr["userID"];
                    requestTicketDS.TimeSeen = Convert.ToDateTime(dr["timeSeen"]);
                    requestTicketDS.TimeOut = Convert.ToDateTime(dr["timeOut"]);
                    requestTicketDS.Comments = dr["comments"].ToString();
                    requestTicketDS.QueueID = (int)dr["queueID"];
                    requestTicketDS.TicketAction = (TicketActionType)Enum.Parse(typeof(TicketActionType), dr["ticketAction"].ToString());
                }
                return requestTicketDS;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        #endregion

        #region GetTickets
        /// <summary>
        /// Return a collection of tickets from DB based on requestID
        /// </summary>
        /// <param name="requestID"></param>
        /// <returns></returns>
        public DataTable GetTickets(int requestID)
        {
            try
            {
                DataTable reqTicketDT = new DataTable();

                ParamHash dbparams = new ParamHash();
                // The LEFT JOINs keep tickets that have no matching user or queue; for those rows
                // queueName and username come back NULL. Rows are ordered by timeSeen, so the
                // table reads in the order the tickets were seen.
                String sql = "SELECT RT.*, Q.queueName, (U.firstName + ' ' + U.lastName) AS username " +
                    "FROM tblRequestTicket AS RT " +
                    "LEFT JOIN tblUser AS U ON U.userID=RT.userID " +
                    "LEFT JOIN tblQueue AS Q ON Q.queueID = RT.queueID " +
                    "WHERE RT.requestID=@requestID ORDER BY RT.timeSeen";

                dbparams.Add("@requestID", requestID, DbType.Int32);

                //Execute our query
                reqTicketDT = GetRows(dbparams, sql).Tables[0];
                return reqTicketDT;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        #endregion

        #region DeleteRequestTickets
        /// <summary>
        /// Deletes all rows in the DB that is belong to the requestID
        /// </summary>
        /// <param name="requestID"></param>
        /// <returns></returns>
        public bool DeleteRequestTickets(int requestID)
        {
            try
            {
                bool result = false;

                ParamHash dbparams = new ParamHash();
                String sql = "DELETE FROM tblRequestTicket WHERE requestID = @requestID";

                dbparams.Add("@requestID", requestID, DbType.Int32);
                
                // One DELETE removes every ticket of the request, and the returned count covers
                // all of them; the method returns true when at least one ticket was removed.
                int rowAff = DeleteSingleRow(dbparams, sql);
                
                if (rowAff > 0)
                    result = true;

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        #endregion

        #region DeleteRequestTicket
        /// <summary>
        /// Deletes a ticket from DB given the ticketID
        /// </summary>
        /// <param name="ticketID"></param>
        /// <returns></returns>
        public bool DeleteRequestTicket(int ticketID)
        {
            try
            {
                bool result = false;

                ParamHash dbparams = new ParamHash();
                String sql = "DELETE FROM tblRequestTicket WHERE ticketID = @ticketID";

                dbparams.Add("@ticketID", ticketID, DbType.Int32);
                
                // Returns true only when a ticket with this ID existed and was deleted.
                int rowAff = DeleteSingleRow(dbparams, sql);
                
                if (rowAff > 0)
                    result = true;

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        #endregion

        #region WriteRequestTicket
        /// <summary>
        /// Saves a Ticket to DB
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public int WriteRequestTicket(RequestTicketDS request)
        {
            try
            {
                int result = 0;

                ParamHash dbparams = new ParamHash();
                String sql = "";

                if (request.TicketID == 0)
                {
                    sql = "INSERT INTO tblRequestTicket (requestID, userID, timeSeen, timeOut, comments, queueID, ticketAction) " +
                     "VALUES(@requestID, @userID, @timeSeen, @timeOut, @comments, @queueID, @ticketAction)";
                }
                else
                {
                    // The UPDATE leaves requestID and queueID unchanged, so a ticket cannot be
                    // moved to another request or queue through this path.
                    sql = "UPDATE tblRequestTicket SET userID = @userID, timeSeen = @timeSeen, timeOut = @timeOut, comments = @comments, " +
                        "ticketAction = @ticketAction WHERE ticketID = @ticketID";
                }
                
                // @requestID is bound only for the INSERT, because only the INSERT text refers to
                // it.
                if (request.TicketID == 0)
                {
                    dbparams.Add("@requestID", request.RequestID, DbType.Int32);
                }

                dbparams.Add("@ticketID", request.TicketID, DbType.Int32);
                dbparams.Add("@userID", request.UserID, DbType.Int32);
                dbparams.Add("@timeSeen", request.TimeSeen, DbType.DateTime);
                dbparams.Add("@timeOut", request.TimeOut, DbType.DateTime);
                dbparams.Add("@comments", request.Comments, DbType.String);
                dbparams.Add("@queueID", request.QueueID, DbType.Int32);
                // TicketAction is stored as its underlying int value, which is the form GetTicket
                // parses back.
                dbparams.Add("@ticketAction", (int)request.TicketAction, DbType.Int32);
                
                int rowAff = 0;
                
                //Execute our query
                object returnVal = WriteSingleRow(dbparams, sql, out rowAff);

                // The follow-up write to tblRequest_Queue runs only when the ticket write changed
                // a row, so a failed or empty write leaves the queue row untouched.
                if (rowAff > 0)
                {
                    if (request.TicketID == 0)
                    {
                        // For an insert, the new ticket ID is read from the value returned by
                        // WriteSingleRow and converted to int.
                        result = Convert.ToInt32(returnVal);  //retrieve Ticket ID 
                    }
                    else
                    {
                        result = request.TicketID;
                    }
                    
                    //Update the Request_Queue
                    sql = UPDATE_ACTIVE_REQUEST_TICKET;
                
                    // A new ParamHash is built so that only the three parameters used by the queue
                    // UPDATE are sent.
                    dbparams = new ParamHash();
                    dbparams.Add("@requestID", request.RequestID, DbType.Int32);
                    dbparams.Add("@userID", request.UserID, DbType.Int32);
                    dbparams.Add("@timeSeen", request.TimeSeen, DbType.DateTime);

                    // The affected-row count of this queue update is not checked, so a request
                    // with no tblRequest_Queue row still leaves the method returning the ticket
                    // ID.
                    WriteSingleRow(dbparams, sql);
                    
                }
                
                return result;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        #endregion
    }
}
