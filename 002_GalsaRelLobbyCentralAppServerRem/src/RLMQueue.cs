/*
 * Reads and writes queue records and their links to services and users, building parameterized SQL
 * strings that RBase helpers (GetSingleRow, GetRows, GetSingleValue, WriteSingleRow,
 * DeleteSingleRow) execute. Queues live in tblQueue, their services in tblQueue_Service, and their
 * members in tblUserQueue. The count queries join tblRequest_Queue or tblRequest to count requests
 * per queue. WriteQueue stores Metadata as JSON and GetQueue turns it back into a QueueMetaData
 * object, so both must agree on that shape. CopyQueue builds on WriteQueue: the new queue's ID is
 * needed before the link tables can be copied with INSERT…SELECT.
 */
using System;
using System.Data;
using System.Reflection;
using System.Web.Script.Serialization;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Data access for queues.
    /// </summary>
	public class RLMQueue : RBase
	{
        /// <summary>
        /// Copies a queue with its services and, optionally, its users.
        /// </summary>
        /// <param name="copyUsers">Whether we want to copy users as well</param>
        public int CopyQueue(int sourceQueueID, string queueName, int locationID, bool copyUsers)
        {
            try
            {
                int newQueueID = 0;
                DBFactory objContext = new DBFactory();
                LMQueueDS objDS = new LMQueueDS();
                objDS.LocationID = locationID;
                objDS.QueueID = 0;
                objDS.QueueName = queueName;
                objDS.QueueStatus = GeneralStatusType.Active;
                objDS.MaxWaitTime = 0;
                // QueueID 0 sends WriteQueue down its INSERT branch, which returns the new
                // identity, or 0 when no row was written. QueueType and Metadata are left at
                // whatever a fresh LMQueueDS holds.
                newQueueID = WriteQueue(objDS);

                // If the insert wrote nothing, no links are copied and 0 is returned to the
                // caller.
                if (newQueueID > 0)
                {
                    ParamHash objColl = new ParamHash();
                    // INSERT…SELECT copies every service link of the source queue in one statement
                    // and points it at the new queue; a source with no services copies nothing and
                    // still succeeds.
                    string sSQL = "INSERT INTO tblQueue_Service SELECT @queueID, serviceID FROM tblQueue_Service WHERE queueID=@srcQueueID";
                    objColl.Add("@queueID", newQueueID, DbType.Int32);
                    objColl.Add("@srcQueueID", sourceQueueID, DbType.Int32);
                    WriteSingleRow(objColl, sSQL);

                    if (copyUsers)
                    {
                        // This statement reuses objColl unchanged, because it needs the same
                        // @queueID and @srcQueueID values as the service copy above.
                        sSQL = "INSERT INTO tblUserQueue SELECT userID, @queueID FROM tblUserQueue WHERE queueID=@srcQueueID";
                        WriteSingleRow(objColl, sSQL);
                    }
                }

                return newQueueID;
            }
            catch (Exception ex)
            {
                // Every method in this class wraps failures this way, prefixing the type and
                // method name to the message and stack trace. The original exception is not
                // attached as InnerException, and its specific type is replaced by Exception.
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Return the queue name given its id
        /// </summary>
        public string GetQueueName(int queueID)
        {
            try
            {
                // An empty string is the result when GetQueue finds no row, since the returned
                // object's QueueID then is not positive.
                string sQueueName = "";
                LMQueueDS objDS = GetQueue(queueID);
                if(objDS.QueueID > 0)
                    sQueueName = objDS.QueueName;
                
                return sQueueName;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

		/// <summary>
		/// Returns an LMQueueDS  given an ID
		/// </summary>
		public LMQueueDS GetQueue(int queueID)
		{
			try
			{
                // When no row matches, this object comes back with only its constructor defaults,
                // so callers test QueueID rather than null.
                LMQueueDS objDS = new LMQueueDS();
				DBFactory objContext = new DBFactory();
				ParamHash objColl = new ParamHash();
				string sSQL = "SELECT * FROM tblQueue WHERE queueID=@queueID";
				objColl.Add("@queueID", queueID, DbType.Int32);
				DataRow drQMaster = GetSingleRow(objColl, sSQL);
				if(drQMaster != null)
				{
					objDS.QueueID = (int)drQMaster["queueID"];
					objDS.QueueName = drQMaster["queueName"].ToString();
					// queueStatus and queueType are stored as numbers; Enum.Parse accepts their
					// numeric text, e.g. "1" parses to the member whose value is 1.
					objDS.QueueStatus = (GeneralStatusType)Enum.Parse(typeof(GeneralStatusType), drQMaster["queueStatus"].ToString());
					objDS.LocationID = (int)drQMaster["locationID"];
					objDS.QueueType = (QueueType)Enum.Parse(typeof(QueueType), drQMaster["queueType"].ToString());
					objDS.MaxWaitTime = Convert.ToInt32(drQMaster["maxWaitTime"]);
                    objDS.HideFromQMonitor = Convert.ToBoolean(drQMaster["hideFromQMonitor"]);

                    // Metadata is the JSON text written by WriteQueue. Whenever IsJSON rejects the
                    // text, a default QueueMetaData is used, so Metadata is never null on a found
                    // queue.
                    string sMetadataJSON = GetDataRowForType<string>(drQMaster, "metadata");
                    QueueMetaData objMetadata = null;
                    if (IsJSON(sMetadataJSON))
                    {
                        JavaScriptSerializer js = new JavaScriptSerializer();
                        objMetadata = js.Deserialize<QueueMetaData>(sMetadataJSON);
                    }
                    else
                    {
                        objMetadata = new QueueMetaData();
                    }
                    objDS.Metadata = objMetadata;
                }

                return objDS;
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}

        /// <summary>
        /// Get all queues for which the user is a member
        /// </summary>
        public DataView GetUserQueues(int userID)
        {
            // A currentLocationID of -1 satisfies the "@locationID = -1" test in the SQL, so the
            // user's queues at every location are returned.
            return GetUserQueues(userID, -1).DefaultView;
        }

        /// <summary>
        /// Get all queues for which the user is a member
        /// </summary>
        public DataTable GetUserQueues(int userID, int currentLocationID)
        {
            try
            {
                DataTable dtQinfo = new DataTable();
                ParamHash objColl = new ParamHash();
                // The WHERE test on UQ.userID keeps only queues that have a membership row for
                // this user, even though the join is written as LEFT JOIN.
                string sSQL = "	SELECT Q.queueID, Q.queueName, Q.queueStatus, Q.queueType, L.locationID, L.locationName FROM tblQueue AS Q " +
                    " LEFT JOIN tblUserQueue as UQ on UQ.queueID = Q.queueID " +
                    " LEFT JOIN tblLocation AS L ON L.locationID=Q.locationID " +
					" WHERE UQ.userID = @userID AND (Q.locationID = @locationID OR @locationID = -1)";
                objColl.Add("@userID", userID, DbType.Int32);
                objColl.Add("@locationID", currentLocationID, DbType.Int32);
                dtQinfo = GetRows(objColl, sSQL).Tables[0];
                return dtQinfo;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

		/// <summary>
		/// Get all the count info about the given queue.
		/// </summary>
		public DataTable GetUserQueuesWithCount(int userID, int currentLocationID, DateTime processDate)
		{
            try
            {
                // This overload omits the "All" summary row. Errors from the callee arrive already
                // wrapped and are wrapped once more here.
                return GetUserQueuesWithCount(userID, currentLocationID, processDate, false);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
            
		/// <summary>
		/// Get all the count info about the given queue.
		/// </summary>
        public DataTable GetUserQueuesWithCount(int userID, int currentLocationID, DateTime processDate, bool includeAll)
        {
            try
            {
                DataTable dtQueues = new DataTable();
                ParamHash objColl = new ParamHash();
                // Each queue's count is the number of its status-0 tblRequest_Queue rows dated on
                // processDate whose request has a non-null timeIn. A queue with no such rows still
                // appears, with a count of 0. Only queues at the given location with queueStatus 1
                // and queueType 0 are listed.
                string sSQL = "SELECT Q.queueID, Q.queueName, Q.queueType, Q.queueStatus, SUM(case WHEN RQ.timeIn IS NOT NULL then 1 else 0 end) as queueCount " +
                    "FROM tblQueue AS Q " +
                    "LEFT JOIN tblUserQueue as UQ on UQ.queueID = Q.queueID " +
                    "LEFT JOIN tblRequest_Queue AS R on (R.queueID = Q.queueID AND R.status=0 AND R.dateIn >= @processDate AND R.dateIn < DATEADD(d,1,@processDate)) " +
                    "LEFT JOIN tblRequest as RQ on RQ.requestID = R.requestID " +
                    "WHERE UQ.userID = @userID AND Q.locationID = @locationID AND Q.queueStatus = 1 AND Q.queueType = 0 AND Q.queueType = 0 " +
                    "GROUP BY Q.queueID, Q.queueName, Q.queueType, Q.queueStatus";
                objColl.Add("@userID", userID, DbType.Int32);
                objColl.Add("@locationID", currentLocationID, DbType.Int32);
                // Only the date part is passed, so the window runs from midnight of processDate up
                // to, but not including, midnight of the next day.
                objColl.Add("@processDate", processDate.ToShortDateString(), DbType.Date);
                dtQueues = GetRows(objColl, sSQL).Tables[0]; //here we get al the queues in the current results only


                //here we add to the result table a column that contains 
                //the queue position and an "all" row that contains the sum of all queue counts
                DataTable dtQueues2 = dtQueues.Clone();
                // The ordinal column has to be added to both tables. The clone was taken before
                // this column existed, and the loop writes it on source rows that ImportRow then
                // copies across.
                dtQueues.Columns.Add(new DataColumn("ordinal",typeof(int)));
                dtQueues2.Columns.Add(new DataColumn("ordinal", typeof(int)));
                int queueCount = 0;
                int queueOrdinal = 1;
                // Rows are visited in queueName order, so ordinals follow the names. For example,
                // queues "B" with 3 and "A" with 2 get ordinals A=1 and B=2, and queueCount totals
                // 5.
                foreach (DataRow dr in dtQueues.Select("", "queueName"))
                {
                    dr["ordinal"] = queueOrdinal;
                    dtQueues2.ImportRow(dr);
                    queueOrdinal++;
                    queueCount += Convert.ToInt32(dr["queueCount"]);
                }

                // The summary row is added only when asked for and when more than one queue was
                // found; with a single queue it would just repeat that queue.
                if (includeAll && dtQueues.Rows.Count > 1)
                {
                    DataRow drNew = dtQueues2.NewRow();
                    // Column 0 is queueID; -1 keeps the summary row apart from any real queue.
                    drNew[0] = -1;
                    drNew[1] = "All";
                    // Column 4 is queueCount in the SELECT list, so this holds the total; in the
                    // example above it is 5. queueType and queueStatus stay null on this row.
                    drNew[4] = queueCount;
                    // Ordinal 0 sorts the summary row before queue 1 when the result is ordered by
                    // ordinal, even though the row is appended last.
                    drNew["ordinal"] = 0;
                    dtQueues2.Rows.Add(drNew);
                }

                return dtQueues2;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Get only the call queues that will show in the call 
        /// </summary>
        public DataTable GetUserCallQueuesWithCount(int userID)
        {
            try
            {
                DataTable dtCallQueues = new DataTable();
                ParamHash objColl = new ParamHash();
                // Only active queues of queueType 1 that the user belongs to are listed. Each
                // counts the tblRequest rows on that queue whose status is 8 or 9, with no date
                // limit. count(R.requestID) ignores the nulls from unmatched joins, so a queue
                // with no such request shows 0.
                string sSQL = "SELECT Q.queueID, Q.queueName, Q.queueType, count(R.requestID) as queueCount FROM tblQueue AS Q " +
                    " LEFT JOIN tblUserQueue as UQ on UQ.queueID = Q.queueID " +
                    " LEFT JOIN tblRequest AS R on (R.queueID = Q.queueID AND (R.status=8 OR R.status=9)) " +
                    " WHERE UQ.userID = @userID AND Q.queueStatus = 1 AND Q.queueType=1 " +
                    "GROUP BY Q.queueID, Q.queueName, Q.queueType";
                objColl.Add("@userID", userID, DbType.Int32);
                dtCallQueues = GetRows(objColl, sSQL).Tables[0];
                return dtCallQueues;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

		/// <summary>
		/// Get all the count info about the given queue.
		/// </summary>
        public DataTable GetQueuesWithCount(int currentLocationID, DateTime processDate)
        {
            try
            {
                DataTable dtQueues = new DataTable();
                ParamHash objColl = new ParamHash();
                // Unlike the per-user variant, this lists every active queue at the location
                // whatever its membership. It matches requests whose dateCreated equals the date
                // exactly rather than a day range.
                string sSQL = "SELECT Q.queueID, Q.queueName, count(R.requestID) as queueCount " +
                    "FROM tblQueue AS Q " +
                    "LEFT JOIN tblRequest_Queue AS R on (R.queueID = Q.queueID AND R.status=0 AND R.dateCreated = @processDate)" +
                    "WHERE Q.locationID = @locationID AND Q.queueStatus=1 GROUP BY Q.queueID, Q.queueName ORDER BY Q.queueName";
                objColl.Add("@locationID", currentLocationID, DbType.Int32);
                // As elsewhere, only the short date text is sent, typed as a Date.
                objColl.Add("@processDate", processDate.ToShortDateString(), DbType.Date);
                dtQueues = GetRows(objColl, sSQL).Tables[0];
                return dtQueues;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

		/// <summary>
		/// Get all the queues to which the user has access. (Not just the ones which are enabled)
		/// </summary>
		public DataTable GetAllUserQueues(int userID)
		{
			try
			{
                DataTable dtQinfo = new DataTable();
                ParamHash objColl = new ParamHash();
                // No status or type filter is applied, so disabled queues are included. They are
                // ordered by location name and then queue name.
                string sSQL = "	SELECT Q.queueID, Q.queueName, Q.queueType, L.locationName FROM tblQueue AS Q " +
                    " LEFT JOIN tblUserQueue as UQ on UQ.queueID = Q.queueID " +
                    " LEFT JOIN tblLocation AS L ON L.locationID=Q.locationID " +
					" WHERE UQ.userID = @userID ORDER BY L.locationName, Q.queueName";
				objColl.Add("@userID", userID, DbType.Int32);
				dtQinfo = GetRows(objColl, sSQL).Tables[0];
				return dtQinfo;
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}

        /// <summary>
        /// Returns a list of all queues
        /// </summary>
        public DataTable GetQueues()
        {
            // Passing -1 together with GeneralStatusType.All chooses the unfiltered branch of the
            // overload below.
            return GetQueues(-1, GeneralStatusType.All);
        }

        /// <summary>
        /// Returns a list of all queues of the given type
        /// </summary>
        public DataTable GetQueues(QueueType queueType)
        {
            try
            {
                DataTable dtQueue = null;
                ParamHash objColl = new ParamHash();
                objColl.Add("@queueType", (int)queueType, DbType.Int32);
                // This lists queues of the given type at all locations and statuses, with each
                // location's name joined in.
                dtQueue = GetRows(objColl, "SELECT Q.*, L.locationName " +
                    " FROM tblQueue AS Q " +
                    " LEFT JOIN tblLocation AS L ON L.locationID=Q.locationID " +
                    " WHERE Q.queueType=@queueType ORDER BY Q.queueName").Tables[0];
                return dtQueue;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Get a list of all queues given a status and locationID
        /// </summary>
		public DataTable GetQueues(int locationID, GeneralStatusType status)
        {
			try
			{
                DataTable dtQueue = new DataTable();
                ParamHash objColl = new ParamHash();
                // The enum is compared as an integer, so a status whose value is -1 means "any
                // status", and a locationID of -1 means "any location".
                int iStatus = (int)status;
                string sSQL = "";
                // The four branches cover the filter combinations. For example, (5, status -1)
                // takes the location-only branch. Any other mix, such as a locationID below -1,
                // falls to the final unfiltered query.
                if(iStatus > -1 && locationID > -1)
                {
                    sSQL = "SELECT Q.*, L.locationName " +
                        " FROM tblQueue AS Q " +
                        " LEFT JOIN tblLocation AS L ON L.locationID=Q.locationID " +
                        "WHERE Q.locationID = @locationID " +
                        " AND Q.queueStatus = @status ORDER BY Q.queueName";
                }
                else if(iStatus > -1 && locationID == -1)
                {
                    sSQL = "SELECT Q.*, L.locationName " +
                        " FROM tblQueue AS Q " +
                        " LEFT JOIN tblLocation AS L ON L.locationID=Q.locationID " +
                        "WHERE Q.queueStatus = @status ORDER BY Q.queueName";
                }
                else if(iStatus == -1 && locationID > -1)
                {
                    sSQL = "SELECT Q.*, L.locationName " +
                        " FROM tblQueue AS Q " +
                        " LEFT JOIN tblLocation AS L ON L.locationID=Q.locationID " +
                        " WHERE Q.locationID = @locationID ORDER BY Q.queueName";
                }
                else
                {
                    sSQL = "SELECT Q.*, L.locationName " +
                        " FROM tblQueue AS Q " +
                        " LEFT JOIN tblLocation AS L ON L.locationID=Q.locationID ORDER BY Q.queueName";
                }
				// Both parameters are added on every path, including those whose SQL does not
				// reference them.
				objColl.Add("@locationID", locationID, DbType.Int32);
				objColl.Add("@status", status, DbType.Int32);
				dtQueue = GetRows(objColl, sSQL).Tables[0];
				return dtQueue;
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}
		
		/// <summary>
		/// Get a list of queues associated with the given service.
		/// </summary>
		public DataView GetQueuesByServiceID(int serviceID)
		{
			try
			{
				ParamHash objColl = new ParamHash();
				objColl.Add("@serviceID", serviceID, DbType.Int32);
				// Returns a view of the queue name and ID for each tblQueue_Service row of the
				// service. Queue columns are null when a link row has no matching queue.
				return GetRows(objColl, "SELECT Q.queueName, Q.queueID FROM tblQueue_Service AS QS LEFT JOIN tblQueue AS Q ON Q.queueID=QS.queueID WHERE QS.serviceID=@serviceID").Tables[0].DefaultView;
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}
        
		/// <summary>
		/// Get the count of requests which have not begun (calling, ready, etc.) within the given queue.
		/// </summary>
		public int GetPendingRequestsInQueue(int queueID)
		{
			try
			{
				int queueCount = 0;
				ParamHash objColl = new ParamHash();
				objColl.Add("@queueID", queueID, DbType.Int32);
				// The window is today's date on the server clock, from midnight to the next
				// midnight.
				objColl.Add("@dateIn", DateTime.Now.ToShortDateString(), DbType.Date);
				// A queueID of 0 satisfies "@queueID=0" and yields one row per active queue; which
				// of those counts GetSingleValue returns is up to that helper. For a specific ID
				// the query yields at most one row, and only when the queue's status is 1.
				queueCount = Convert.ToInt32(GetSingleValue(objColl, "SELECT Q.queueID, L.locationName, Q.queueName, " +
                        "count(R.requestID) as queueCount FROM tblQueue AS Q " +
                        "LEFT JOIN tblRequest_Queue AS R on(R.queueID = Q.queueID AND R.status=0 AND R.dateIn >= @dateIn AND R.dateIn < DATEADD(d,1,@dateIn)) " +
                        "LEFT JOIN tblLocation AS L on L.locationID = Q.locationID WHERE  Q.queueStatus=1 AND (Q.queueID = @queueID OR @queueID=0) " +
                        "GROUP BY Q.queueID, Q.queueName, L.locationName ORDER BY L.locationName, Q.queueName", 
                        "queueCount"));
				return queueCount;
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}

        /// <summary>
        /// Get the count of requests which have not begun (calling, ready, etc.) within the given queue.
        /// </summary>
        public DataTable GetPendingRequestsInQueueData(int queueID)
        {
            try
            {
                DataTable dt = null;
                ParamHash objColl = new ParamHash();
                objColl.Add("@queueID", queueID, DbType.Int32);
                objColl.Add("@dateIn", DateTime.Now.ToShortDateString(), DbType.Date);
                // Same query as GetPendingRequestsInQueue, but every row is returned. With queueID
                // 0 the result lists each active queue and its pending count, ordered by location
                // and name.
                dt = GetRows(objColl, "SELECT Q.queueID, L.locationName, Q.queueName, " +
                        "count(R.requestID) as queueCount FROM tblQueue AS Q " +
                        "LEFT JOIN tblRequest_Queue AS R on(R.queueID = Q.queueID AND R.status=0 AND R.dateIn >= @dateIn AND R.dateIn < DATEADD(d,1,@dateIn)) " +
                        "LEFT JOIN tblLocation AS L on L.locationID = Q.locationID WHERE  Q.queueStatus=1 AND (Q.queueID = @queueID OR @queueID=0) " +
                        "GROUP BY Q.queueID, Q.queueName, L.locationName ORDER BY L.locationName, Q.queueName").Tables[0];
                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }


		/// <summary>
		/// Returns a list of users for the given queue.
		/// </summary>
		public DataTable GetQueueMembers(int queueID)
		{
			try
			{
                DataTable dtMembers = new DataTable();
                ParamHash objColl = new ParamHash();
                // Here the alias Q names tblUserQueue, not tblQueue. Each membership row is joined
                // to its user, so user columns are null for a membership whose user row is absent.
                string sSQL = "SELECT U.userID, U.username, U.firstName, U.lastName, U.email, U.mobileNumber, U.mobileCarrier, " +
                    " U.userLevel, U.status, Q.queueID FROM tblUserQueue AS Q LEFT JOIN tblUser AS U ON U.userID = Q.userID " +
                    " WHERE Q.queueID=@queueID";
				objColl.Add("@queueID", queueID, DbType.Int32);
				dtMembers = GetRows(objColl, sSQL).Tables[0];
				return dtMembers;
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}

		//---Writes--------------------------------

		/// <summary>
		/// Updates and Adds to the Queue database table.
		/// </summary>
		public int WriteQueue(LMQueueDS queueDS)
		{
			try
			{
				int queueID = 0;
				ParamHash objColl = new ParamHash();
				string sSQL = "";
				// QueueID 0 means a new queue; any other value, negative ones included, takes the
				// UPDATE branch.
				if(queueDS.QueueID == 0)
				{
                    // VALUES has no column list, so the seven parameters must stay in the same
                    // order as tblQueue's writable columns.
                    sSQL = "INSERT INTO tblQueue VALUES(@queueName,@queueStatus,@locationID,@queueType,@maxWaitTime,@hideFromQMonitor,@metadata)";
				}
				else 
				{
                    sSQL = "UPDATE tblQueue SET queueName=@queueName, queueStatus=@queueStatus, locationID=@locationID, "
                            + "queueType=@queueType, maxWaitTime=@maxWaitTime, hideFromQMonitor=@hideFromQMonitor, metadata = @metadata WHERE queueID=@queueID";
				}
				// @queueID is added on both paths; only the UPDATE statement uses it.
				objColl.Add("@queueID", queueDS.QueueID, DbType.Int32);
				objColl.Add("@queueName", queueDS.QueueName, DbType.String);
				objColl.Add("@queueStatus", (int)queueDS.QueueStatus, DbType.Int32);
				objColl.Add("@locationID", queueDS.LocationID, DbType.Int32);
				objColl.Add("@queueType", (int)queueDS.QueueType, DbType.Int32);
				objColl.Add("@maxWaitTime", queueDS.MaxWaitTime, DbType.Int32);
                objColl.Add("@hideFromQMonitor", queueDS.HideFromQMonitor, DbType.Boolean);
                JavaScriptSerializer js = new JavaScriptSerializer();
                // Metadata is stored as JSON text, which GetQueue checks with IsJSON and
                // deserializes on read.
                objColl.Add("@metadata", js.Serialize(queueDS.Metadata), DbType.String);

				int inserted = 0;
				// inserted receives the affected row count. newID is used only for an insert,
				// where it becomes the new queue's ID.
				object newID = WriteSingleRow(objColl, sSQL, out inserted);
				if(inserted > 0)
				{
					// An update returns the caller's own ID, and 0 is returned whenever no row was
					// affected, e.g. an update for an ID that does not exist.
					if(queueDS.QueueID == 0)
					{
						queueID = Convert.ToInt32(newID);
					}
					else
					{
						queueID = queueDS.QueueID;
					}
				}
				return queueID;
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}
		/// <summary>
		/// Deletes a queue from the tblQueue table.
		/// </summary>
		public bool DeleteQueue(int queueID)
		{
			try
			{
				bool bDelete = false;
				ParamHash objColl = new ParamHash();
				// Only the tblQueue row is removed. Its tblQueue_Service and tblUserQueue links
				// are removed separately, by DeleteQueueServices and DeleteQueueMembers.
				string sSQL = "DELETE FROM tblQueue WHERE queueID=@queueID";
				objColl.Add("@queueID", queueID, DbType.Int32);
				int deleted = DeleteSingleRow(objColl, sSQL);
				if(deleted > 0)
				{
					bDelete = true;
				}
				return bDelete;
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}

		/// <summary>
		/// Checks if the given queue is in use anywhere.
		/// </summary>
		public bool IsQueueInUse(int queueID)
		{
			try
			{
				bool isInUse = false;
				DBFactory objContext = new DBFactory();
				ParamHash objColl = new ParamHash();
				// The three LEFT JOINs multiply rows, so each COUNT can exceed the true number. A
				// queue with 2 members and 3 tickets gives userCount 6. Only "greater than zero"
				// is tested below, so this does not change the result. Without GROUP BY, an
				// unknown queueID still yields one row of zeros, which reads as not in use.
				string sSQL = "SELECT COUNT(UQ.queueID) as userCount, COUNT(RT.queueID) AS ticketCount, COUNT(R.queueID) AS requestCount " +
                        " FROM tblQueue AS Q " +
                        " LEFT JOIN tblUserQueue AS UQ ON UQ.queueID=Q.queueID " +
                        " LEFT JOIN tblRequestTicket AS RT ON RT.queueID = Q.queueID " +
                        " LEFT JOIN tblRequest AS R ON R.queueID = Q.queueID " +
                        " WHERE Q.queueID=@queueID";
				objColl.Add("@queueID", queueID, DbType.Int32);
				DataRow drQDelete = GetSingleRow(objColl, sSQL);
                // The null check covers a helper that returns no row; the test below then never
                // runs and false is returned.
                if (drQDelete != null)
                {
                    //queue is in use if the queue is associated with a user or requests or if it has tickets within it.
                    //if it is only associated with services, we can delete it and delete its services.
                    if (Convert.ToInt32(drQDelete["userCount"]) > 0 || Convert.ToInt32(drQDelete["ticketCount"]) > 0 || Convert.ToInt32(drQDelete["requestCount"]) > 0)
                    {
                        isInUse = true;
                    }
                }
				return isInUse;
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}	
		
		/// <summary>
		/// Writes all services to the given queue
		/// </summary>
		public void WriteQueueServices(int queueID, QueueServiceCollection queueServiceCollection)
		{
			try
			{
				// Each element is unboxed to int, so a non-int entry throws and is wrapped below.
				// Earlier inserts stay in place, and each insert's boolean result is ignored. An
				// empty collection writes nothing.
				foreach(int serviceID in queueServiceCollection)
				{
					WriteQueueServices(queueID, serviceID);
				}
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}

		/// <summary>
		/// Writes a single service for the given queue into the assignment table
		/// </summary>
		public bool WriteQueueServices(int queueID, int serviceID)
		{
			try
			{
				bool bWrite = false;
				ParamHash objColl = new ParamHash();
				// The positional VALUES list puts queueID before serviceID, matching the column
				// order that CopyQueue's INSERT…SELECT also relies on.
				string sSQL = "INSERT INTO tblQueue_Service VALUES(@queueID,@serviceID)";
				objColl.Add("@queueID", queueID, DbType.Int32);
				objColl.Add("@serviceID", serviceID, DbType.Int32);
				int inserted = 0;
				// true means at least one row was written. An error from the database is wrapped
				// and rethrown rather than returned as false.
				WriteSingleRow(objColl, sSQL, out inserted);
				if(inserted > 0)
				{
					bWrite = true;
				}
				return bWrite;
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}



		/// <summary>
		/// Deletes all relations which associate a service with a queue.
		/// </summary>
		public bool DeleteQueueServices(int queueID)
		{
			try
			{
				bool bDelete = false;
				ParamHash objColl = new ParamHash();
				string sSQL = "DELETE FROM tblQueue_Service WHERE queueID=@queueID";
				// This overload of Add is called without a DbType. It returns false when the queue
				// had no service links, not only on failure.
				objColl.Add("@queueID", queueID);
				int deleted = DeleteSingleRow(objColl, sSQL);
				if(deleted > 0)
				{
					bDelete = true;
				}
				return bDelete;
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}

		/// <summary>
		/// Deletes all queue relations to a serviceID in the tblQueue_Service table
		/// </summary>
		public bool DeleteServiceQueueRelationship(int serviceID)
		{
			try
			{
				bool bDelete = false;
				ParamHash objColl = new ParamHash();
				// Removes this service's link to every queue. The queue rows themselves are left
				// as they are.
				string sSQL = "DELETE FROM tblQueue_Service WHERE serviceID=@serviceID";
				objColl.Add("@serviceID", serviceID);
				int deleted = DeleteSingleRow(objColl, sSQL);
				if(deleted > 0)
				{
					bDelete = true;
				}
				return bDelete;
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}

		//---Queue Members-------------------------

		/// <summary>
		/// Writes the given user to the given queue.
		/// </summary>
		public bool WriteUserQueue(int userID, int queueID)
		{
			try
			{
				bool bWrite = false;
				ParamHash objColl = new ParamHash();
				// The VALUES list is userID then queueID, the column order CopyQueue's user copy
				// also uses. The parameters are named, so the order of the Add calls below does
				// not matter.
				string sSQL = "INSERT INTO tblUserQueue VALUES(@userID,@queueID)";
				objColl.Add("@queueID", queueID, DbType.Int32);
				objColl.Add("@userID", userID, DbType.Int32);
				int inserted = 0;
				WriteSingleRow(objColl, sSQL, out inserted);
				if(inserted > 0)
				{
					bWrite = true;
				}
				return bWrite;
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}

		/// <summary>
		/// Delete all queues associated with the given userID.
		/// </summary>
		public bool DeleteUserQueues(int userID)
		{
			// A queueID of 0 selects the branch below that deletes every membership of the user.
			return DeleteUserQueues(userID, 0);
		}

		/// <summary>
		/// Remove a user from a given queue.
		/// </summary>
		public bool DeleteUserQueues(int userID, int queueID)
		{
			try
			{
				bool bDelete = false;
				ParamHash objColl = new ParamHash();
				string sSQL = "";
				// 0 is treated as "all queues" rather than as a real queue ID.
				if(queueID == 0)
				{
					sSQL = "DELETE FROM tblUserQUEUE WHERE userID=@userID";
				}
				else
				{
					sSQL = "DELETE FROM tblUserQueue WHERE userID=@userID AND queueID=@queueID";
				}
				objColl.Add("@userID", userID, DbType.Int32);
				objColl.Add("@queueID", queueID, DbType.Int32);
				
				int deleted = 0;
				// The delete runs through WriteSingleRow, and its out value gives the number of
				// rows removed. With queueID 0 this can be more than one.
				WriteSingleRow(objColl, sSQL, out deleted);

				if(deleted > 0)
				{
					bDelete = true;
				}
				return bDelete;
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}

		/// <summary>
		/// Deletes all the queue members assigned to the queue with the given queueID.
		/// </summary>
		public bool DeleteQueueMembers(int queueID)
		{
			try
			{
				bool bDelete = false;
				ParamHash objColl = new ParamHash();
				// Removes every user's membership in the queue. It returns false when the queue
				// had no members.
				string sSQL = "DELETE FROM tblUserQueue WHERE queueID=@queueID";
				objColl.Add("@queueID", queueID, DbType.Int32);
				int deleted = DeleteSingleRow(objColl, sSQL);
				if(deleted > 0)
				{
					bDelete = true;
				}
				return bDelete;
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}
	}

    /// <summary>
    /// A collection of service IDs assigned to a queue.
    /// </summary>
	[Serializable()]
	public class QueueServiceCollection : System.Collections.ArrayList
	{
		/// <summary>
		/// Creates an empty list. Callers add service IDs as boxed ints, which WriteQueueServices
		/// unboxes one at a time.
		/// </summary>
		public  QueueServiceCollection()
		{
		}		
	}
}
