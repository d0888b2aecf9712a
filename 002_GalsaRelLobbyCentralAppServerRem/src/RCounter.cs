using System;
using System.Reflection;
using System.Data;
using System.Data.SqlClient;
using GalsaRel.DatabaseManager;

using log4net;
using DS = GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
	/// <summary>
	/// This class is the remoting counter class for LobbyCentral
	/// </summary>
	public class RCounter : RBase
	{
        #region Consts
        //Get SQL
        private static readonly string GET_COUNTER = "SELECT * FROM tblCounter WHERE counterID=@counterID";
        private static readonly string GET_COUNTER_ASSIGNMENT = "SELECT * FROM tblCounter WHERE locationID=@locationID AND assignedTo=@userID";
        private static readonly string GET_COUNTERS = "SELECT (U.firstName + ' ' + U.lastName) as assignedToName, L.locationName, C.* FROM tblCounter AS C LEFT JOIN tblUser AS U ON U.userID=C.assignedTo LEFT JOIN tblLocation AS L ON L.locationID=C.locationID WHERE C.locationID=@locationID or @locationID=-1";
        //Insert SQL
        private static readonly string INSERT_COUNTER = "INSERT INTO tblCounter (locationID,counterName,status,assignedTo) VALUES(@locationID,@counterName,@status,@assignedTo)";

        //Update SQL
        private static readonly string UPDATE_COUNTER = "UPDATE tblCounter SET locationID=@locationID, counterName=@counterName, status=@status, assignedTo=@assignedTo WHERE counterID=@counterID";

        //Delete SQL
        private static readonly string DELETE_COUNTER = "DELETE FROM tblCounter WHERE counterID=@counterID";
        #endregion

        ///	Gets a counter for a user with a counter assignment set
        ///	@param locationID - the locationID
        ///	@param userID - the userID
        ///	@return a CounterDS.
        ///	@throws Exception - if there's an SQL exception
        ///	
        public CounterDS GetCounter( int locationID, int userID )
        {
            // Passing 0 as counterID forces the assignment branch in the core method.
            return GetCounter( 0, locationID, userID );
        }

        ///	Gets a counter by its counterID
        ///	@param counterID - the counterID to lookup
        ///	@return a CounterDS.
        ///	@throws Exception - if there's an SQL exception
        ///	
        public CounterDS GetCounter(int counterID)
        {
            // The zero location and user are ignored here, because a positive counterID takes the
            // id branch. A counterID of 0 or less instead searches for location 0 and user 0.
            return GetCounter( counterID, 0, 0 );
        }

        /// Performs the core getCounter gets for the above two functions
        ///	@param counterID - the counterID to lookup (0 if you're using the locationID and userID)
        ///	@param locationID - the locationID to lookup (0 if you're using the counterID to lookup)
        ///	@param userID - the userID to lookup (0 if you're using the counterID to lookup)
        ///	@return a CounterDS.
        ///	@throws Exception - if there's an SQL exception
        ///	
        private CounterDS GetCounter(int counterID, int locationID, int userID )
		{
			try
			{
				CounterDS returnValue = null;
                string sql = "";

                ParamHash gHash = new ParamHash();
                // Only a positive counterID selects by id. Zero or a negative value falls through
                // to the location and user lookup, even when both of those are 0.
                if ( counterID > 0 ) {
                    sql = GET_COUNTER;
                    gHash.Add("@counterID", counterID, DbType.Int32);
                }
                else {
                    sql = GET_COUNTER_ASSIGNMENT;
                    gHash.Add("@locationID", locationID, DbType.Int32);
                    gHash.Add("@userID", userID, DbType.Int32);
                }
				// When no row matches, returnValue stays null, so callers must check for null
				// rather than expect an exception.
				DataRow row = GetSingleRow(gHash,sql);
				if (row != null)
				{
					returnValue = new CounterDS();
					returnValue.CounterID = Convert.ToInt32(row["counterID"]);
                    returnValue.LocationID = Convert.ToInt32(row["locationID"]);
					returnValue.CounterName = row["counterName"].ToString();
                    returnValue.Status = (GeneralStatusType)Enum.Parse(typeof(GeneralExceptionType), row["status"].ToString());
                    returnValue.AssignedTo = Convert.ToInt32(row["assignedTo"]);
				}
				return returnValue;
			}
			catch(Exception e)
			{
				// Every failure is rethrown as a plain Exception, so callers cannot catch by the
				// original type. The message carries the class, the method name, the inner message
				// and the inner stack trace.
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName,MethodBase.GetCurrentMethod().Name,e.Message,e.StackTrace));
			}
		}

		/// Gets all the counters
		///	@return a DataView.
		///	@throws Exception - if there's an SQL exception
		///	
		public DataView GetCounters()
		{
            // -1 is the sentinel that GET_COUNTERS treats as "all locations"; location ids must
            // never be -1.
            return GetCounters(-1);
		}

        /// Gets all the counters by locationID
        ///	@return a DataView.
        ///	@throws Exception - if there's an SQL exception
        ///	
        public DataView GetCounters(int locationID)
        {
            try
            {
                ParamHash gHash = new ParamHash();
                gHash.Add("@locationID",locationID, DbType.Int32);
                DataSet result = GetRows(gHash, GET_COUNTERS);
                return result.Tables[0].DefaultView;
            }
            catch(Exception e)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName,MethodBase.GetCurrentMethod().Name,e.Message,e.StackTrace));
            }
        }

		///	Writes a counter into the database
		///	@param ds - the CounterDS containing the counter
		///	@return an int.
		///	@throws Exception - if there's an SQL exception
		///	
        public int WriteCounter(CounterDS ds)
		{
			try
			{
                ParamHash gHash = new ParamHash();
                string sql = "";
                int counterID = ds.CounterID;
                // A CounterID of 0 marks a new counter. The insert takes no @counterID because the
                // database assigns it.
                if ( counterID == 0 ) {
                    sql = INSERT_COUNTER;
                }
                else {
                    sql = UPDATE_COUNTER;
                    gHash.Add("@counterID",ds.CounterID,DbType.Int32);
                }

                gHash.Add("@locationID", ds.LocationID, DbType.Int32);
                gHash.Add("@counterName", ds.CounterName, DbType.String);
                // Status is stored as the numeric value of the enum, so renumbering the enum
                // changes what existing rows mean.
                gHash.Add("@status", (int)ds.Status, DbType.Int32);
                gHash.Add("@assignedTo",ds.AssignedTo,DbType.Int32);

                int rowCount = 0;
                // For an insert, the returned object is converted as the new counter id. For an
                // update, only rowCount is used.
                object result = WriteSingleRow(gHash, sql, out rowCount);

                // When no row is written, the method returns 0. For example, an update of id 42
                // that matches no row gives 0, the same value as a failed insert.
                if ( rowCount > 0 ) {
                    if ( counterID == 0 ) 
                        return Convert.ToInt32(result);
                    else 
                        return counterID;
                }
                else 
                    return 0;
			}
			catch(Exception e)
			{
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
			}
		}

		///	Deletes a counter from the database
		///	@param counterID - the id that needs to be deleted
		///	@return an int.
		///	@throws Exception - if there's an SQL exception
		///	
		public int DeleteCounter(int counterID)
		{
			try
			{
                ParamHash gHash = new ParamHash();
                gHash.Add("@counterID", counterID, DbType.Int32);
                // The caller receives whatever DeleteSingleRow reports for the single-id delete.
                return DeleteSingleRow(gHash, DELETE_COUNTER);
			}
			catch(Exception e)
			{
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
			}
		}
	}
}
