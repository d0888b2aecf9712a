/*
 * Reads, searches, saves and deletes reservation slots in tblReservation and blackout periods in
 * tblBlackoutDate, using the query helpers inherited from RBase. A single reservation or blackout
 * comes back as a data object filled from one row, which keeps its default values when nothing
 * matches, while date, location and customer searches return DataTables. The write methods insert
 * when the ID field is 0 and update otherwise, and they return the row's ID, or 0 when nothing was
 * written. Dates and times are sent as short date or short time strings in several places, and
 * each method wraps any failure in a new Exception that names the type and the method.
 */
using System;
using System.Linq;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System.Data;
using GalsaRel.DatabaseManager;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    public class RReservation : RBase
    {
        #region GetReservation
        /// <summary>
        /// Looks up a reservation by slot ID; the request ID 0 that is passed along is ignored
        /// because slotID takes priority.
        /// </summary>
        public ReservationDS GetReservation(int slotID)
        {
            return GetReservation(slotID, 0);
        }

        /// <summary>
        /// Looks up a reservation by request ID by passing slotID 0, which sends the private
        /// overload to its requestID branch.
        /// </summary>
        public ReservationDS GetReservationByRequestID(int requestID)
        {
            return GetReservation(0, requestID);
        }

        private ReservationDS GetReservation(int slotID, int requestID)
        {
            try
            {
                ReservationDS reservationDS = new ReservationDS();

                ParamHash dbparams = new ParamHash();
                String sql = "";

                if (slotID > 0)
                {
                    dbparams.Add("@slotID", slotID, DbType.Int32);
                    sql = "SELECT slotID,requestID,slotDate,slotTime,custID,locationID,queueID,status " +
                        "FROM tblReservation WHERE slotID=@slotID";
                }
                else
                {
                    dbparams.Add("@requestID", requestID, DbType.Int32);
                    sql = "SELECT slotID,requestID,slotDate,slotTime,custID,locationID,queueID,status " +
                        "FROM tblReservation WHERE requestID=@requestID";
                }
                
                //Execute our query

                DataRow dr = GetSingleRow(dbparams, sql);
                
                // With no matching row, the returned ReservationDS keeps its constructor defaults,
                // so callers see SlotID at its default rather than null.
                if (dr != null)
                {
                    // Convert.ToInt32 is used here instead of a direct cast, so any numeric column
                    // type converts; a DBNull value still throws and is wrapped below.
                    reservationDS.SlotID = Convert.ToInt32(dr["slotID"]);
                    reservationDS.RequestID = Convert.ToInt32(dr["requestID"]);
                    reservationDS.SlotDate = Convert.ToDateTime(dr["slotDate"]);
                    reservationDS.SlotTime = Convert.ToDateTime(dr["slotTime"]);
                    reservationDS.CustID = Convert.ToInt32(dr["custID"]);
                    reservationDS.LocationID = Convert.ToInt32(dr["locationID"]);
                    reservationDS.QueueID = Convert.ToInt32(dr["queueID"]);
                    // Status is parsed from the string form of the stored value into
                    // RequestStatusType, which accepts a member name or its numeric value.
                    reservationDS.Status = (RequestStatusType)Enum.Parse(typeof(RequestStatusType), dr["status"].ToString());
                }
                return reservationDS;
            }
            catch (Exception ex)
            {
                // Unlike the other methods in this class, this wrapper puts only the original
                // message into the new exception and leaves out the stack trace.
                throw new Exception(String.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
        #endregion

        #region GetReservations
        /// <summary>
        /// Retrieve a collection of Reservation
        /// </summary>
        /// <param name="scheduledDate"></param>
        /// <param name="locationID"></param>
        /// <returns></returns>
        public DataTable GetReservations(DateTime scheduledDate, int locationID)
        {
            try
            {
                DataTable reservationDT = new DataTable();

                ParamHash dbparams = new ParamHash();
                // The service join is limited to ordinal 0, so each reservation picks up at most
                // its first-ordinal service; reservations with no customer or service row still
                // appear, with NULLs in those columns.
                String sql = "SELECT R.slotID,R.requestID,R.slotDate,R.slotTime,R.custID,R.locationID,R.queueID,R.status, C.firstName, C.lastName, RS.serviceID " +
                    "FROM tblReservation AS R " +
                    "LEFT JOIN tblCustomer AS C ON C.customerID=R.custID " +
                    "LEFT JOIN tblRequest_Service AS RS ON RS.requestID = R.requestID AND RS.ordinal = 0 " +
                    "WHERE R.slotDate=@slotDate AND R.locationID=@locationID ORDER BY R.slotTime";
                
                // The date is sent as the short date string of scheduledDate, so any time part of
                // the argument is dropped and slotDate is matched on the date alone.
                dbparams.Add("@slotDate", scheduledDate.ToShortDateString(), DbType.Date);
                dbparams.Add("@locationID", locationID, DbType.Int32);
                
                //Execute our query
                reservationDT = GetRows(dbparams, sql).Tables[0];

                return reservationDT;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        #endregion

        #region FindReservations
        /// <summary>
        /// Find all reservation(s), customer name by either email or accountNumber
        /// </summary>
        /// <param name="searchVal"></param>
        /// <param name="searchBy"></param>
        /// <returns></returns>
        public DataTable FindReservations(string searchVal, int searchBy)
        {
            try
            {
                DataTable reservationDT = new DataTable();

                ParamHash dbparams = new ParamHash();
                string sql = "";
                
                if (searchBy == 0)
                {
                    // Because the WHERE clause tests a column of the joined customer row,
                    // reservations whose customer row is missing are filtered out even though the
                    // join is LEFT.
                    sql = "SELECT R.slotID,R.requestID,R.slotDate,R.slotTime,R.custID,R.locationID,R.queueID,R.status, C.firstName, C.lastName " +
                    "FROM tblReservation AS R " +
                    "LEFT JOIN tblCustomer AS C ON C.customerID=R.custID " +
                    "WHERE C.email=@searchVal ORDER BY R.slotTime";
                }
                if(searchBy == 1)
                {
                    // The account search goes from reservation to customer to customer-account
                    // link to account, and only rows whose linked account number equals searchVal
                    // are kept.
                    sql = "SELECT R.slotID,R.requestID,R.slotDate,R.slotTime,R.custID,R.locationID,R.queueID,R.status, C.firstName, C.lastName " +
                    "FROM tblReservation AS R " +
                    "LEFT JOIN tblCustomer AS C ON C.customerID=R.custID " +
                    "LEFT JOIN tblCustomerAccount AS AC ON AC.customerID=R.custID " +
                    "LEFT JOIN tblAccount AS A ON A.accountID=AC.accountID " +
                    "WHERE A.accountNumber=@searchVal ORDER BY R.slotTime";
                }
                
                dbparams.Add("@searchVal", searchVal, DbType.String);
                
                //Execute our query
                reservationDT = GetRows(dbparams, sql).Tables[0];

                return reservationDT;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        #endregion

        #region WriteReservation
        /// <summary>
        /// Saves a reservationDS to DB
        /// </summary>
        /// <param name="reservationDS"></param>
        /// <returns></returns>
        public int WriteReservation(ReservationDS reservationDS)
        {
            try
            {
                int result = 0;

                ParamHash dbparams = new ParamHash();
                String sql = "";

                // A SlotID of 0 marks a new reservation to insert; any other value updates the row
                // with that slot ID.
                if (reservationDS.SlotID == 0)
                {
                    sql = "INSERT INTO tblReservation (requestID,slotDate,slotTime,custID,locationID,queueID,status) " +
                     "VALUES(@requestID,@slotDate,@slotTime,@custID,@locationID,@queueID,@status)";
                }
                else
                {
                    sql = "UPDATE tblReservation SET requestID=@requestID, slotDate=@slotDate, slotTime=@slotTime, custID=@custID, " +
                        "locationID=@locationID, queueID=@queueID, status=@status WHERE slotID=@slotID";
                }
                
                dbparams.Add("@slotID", reservationDS.SlotID, DbType.Int32);
                dbparams.Add("@requestID", reservationDS.RequestID, DbType.Int32);
                // Date and time are sent as culture-formatted short strings; the time goes as a
                // DbType.String, so the database converts it to its column type when the statement
                // runs.
                dbparams.Add("@slotDate", reservationDS.SlotDate.ToShortDateString(), DbType.Date);
                dbparams.Add("@slotTime", reservationDS.SlotTime.ToShortTimeString(), DbType.String);
                dbparams.Add("@custID", reservationDS.CustID, DbType.Int32);
                dbparams.Add("@locationID", reservationDS.LocationID, DbType.Int32);
                dbparams.Add("@queueID", reservationDS.QueueID, DbType.Int32);
                dbparams.Add("@status", (int)reservationDS.Status, DbType.Int32);

                int rowAff = 0;

                //Execute our query

                object returnVal = WriteSingleRow(dbparams, sql, out rowAff);

                if (rowAff > 0)
                {
                    // For an insert, the new slot ID is the value returned by WriteSingleRow,
                    // converted to int.
                    if (reservationDS.SlotID == 0)
                    {
                        result = Convert.ToInt32(returnVal);  //retrieve Slot ID 
                    }
                    else
                    {
                        result = reservationDS.SlotID;
                    }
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

        #region DeleteReservation
        /// <summary>
        /// Deletes a Reservation from DB given the ID
        /// </summary>
        /// <param name="slotID"></param>
        /// <returns></returns>
        public bool DeleteReservation(int slotID)
        {
            try
            {
                bool result = false;

                ParamHash dbparams = new ParamHash();
                String sql = "DELETE FROM tblReservation WHERE slotID=@slotID";

                dbparams.Add("@slotID", slotID, DbType.Int32);
                
                int rowAff = DeleteSingleRow(dbparams, sql);

                if (rowAff > 0)
                {
                    result = true;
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


        #region GetBlackout
        /// <summary>
        /// Loads one blackout by blockID and copies its date, start time, duration and location
        /// into a BlackOutDateDS; if no row matches, the object keeps its default values.
        /// </summary>
        public BlackOutDateDS GetBlackout(int blockID)
        {
            try
            {
                BlackOutDateDS blackoutDS = new BlackOutDateDS();

                DBFactory dbf = new DBFactory();
                ParamHash dbparams = new ParamHash();
                String sql = "SELECT * FROM tblBlackoutDate WHERE blockID=@blockID";

                dbparams.Add("@blockID", blockID, DbType.Int32);
                //Execute our query
                DataRow dr = GetSingleRow(dbparams, sql);

                
                if (dr != null)
                {
                    // The table's blockID column fills the BlackOutID property, and that is the ID
                    // WriteBlackoutDate and DeleteBlockOut use to find the row.
                    blackoutDS.BlackOutID = Convert.ToInt32(dr["blockID"]);
                    blackoutDS.BlackOutDate = Convert.ToDateTime(dr["blockDate"]);
                    blackoutDS.Duration = Convert.ToInt32(dr["duration"]);
                    blackoutDS.StartTime = Convert.ToDateTime(dr["startTime"]);
                    blackoutDS.LocationID = Convert.ToInt32(dr["locationID"]);
                }
                
                return blackoutDS;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        #endregion

        #region GetBlackoutTimes
        /// <summary>
        /// Lists every blackout row for a location on a given blockDate.
        /// </summary>
        public DataTable GetBlackoutTimes(DateTime blockDate, int locationID)
        {
            try
            {
                DataTable blackoutDT = new DataTable();

                ParamHash dbparams = new ParamHash();
                String sql = "SELECT * FROM tblBlackoutDate WHERE blockDate=@blockDate AND locationID=@locationID";

                // Unlike GetReservations, the full DateTime is sent here, so a time of day on
                // blockDate takes part in the equality match against the stored value.
                dbparams.Add("@blockDate", blockDate, DbType.DateTime);
                dbparams.Add("@locationID", locationID, DbType.Int32);
                //Execute our query

                blackoutDT = GetRows(dbparams, sql).Tables[0];
               
                return blackoutDT;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        #endregion

        #region WriteBlackoutDate
        /// <summary>
        /// Saves a blackout and returns its ID, inserting when BlackOutID is 0 and updating
        /// otherwise; the result is 0 when no row was written.
        /// </summary>
        public int WriteBlackoutDate(BlackOutDateDS blackoutDS)
        {
            try
            {
                int result = 0;

                ParamHash dbparams = new ParamHash();
                String sql = "";

                if (blackoutDS.BlackOutID == 0)
                {
                    sql = "INSERT INTO tblBlackoutDate (blockDate,startTime,duration,locationID) VALUES(@blockDate,@startTime,@duration,@locationID)";
                }
                else
                {
                    sql = "UPDATE tblBlackoutDate SET blockDate=@blockDate, startTime=@startTime, duration=@duration," +
                        "locationID=@locationID WHERE blockID=@blockID";
                }
                
                dbparams.Add("@blockID", blackoutDS.BlackOutID);
                dbparams.Add("@blockDate", blackoutDS.BlackOutDate.ToShortDateString(), DbType.Date);
                // The start time is sent as its culture-formatted short time string, typed as
                // DbType.Time, and the blackout date is sent as its short date string.
                dbparams.Add("@startTime", blackoutDS.StartTime.ToShortTimeString(), DbType.Time);
                dbparams.Add("@duration", blackoutDS.Duration, DbType.Int32);
                dbparams.Add("@locationID", blackoutDS.LocationID, DbType.Int32);

                int rowAff = 0;

                //Execute our query

                object returnVal = WriteSingleRow(dbparams, sql, out rowAff);

                if (rowAff > 0)
                {
                    if (blackoutDS.BlackOutID == 0)
                    {
                        // For an insert, the new blockID is taken from the value returned by
                        // WriteSingleRow.
                        result = Convert.ToInt32(returnVal);  //retrieve BlockOut ID 
                    }
                    else
                    {
                        result = blackoutDS.BlackOutID;
                    }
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

        #region DeleteBlockOut
        /// <summary>
        /// Deletes one blackout row by its blockID and returns true when a row was removed.
        /// </summary>
        public bool DeleteBlockOut(int blackoutID)
        {
            try
            {
                bool result = false;

                ParamHash dbparams = new ParamHash();
                String sql = "DELETE FROM tblBlackoutDate WHERE blockID=@blockID";

                dbparams.Add("@blockID", blackoutID, DbType.Int32);
                
                int rowAff = DeleteSingleRow(dbparams, sql);

                
                if (rowAff > 0)
                {
                    result = true;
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

        #region DeleteReservationByRequestID
        /// <summary>
        /// Deletes every reservation tied to a request and returns the number of rows deleted
        /// rather than a bool, so 0 means the request had no reservation.
        /// </summary>
        public int DeleteReservationByRequestID(int requestID)
        {
            try
            {
                ParamHash dbparams = new ParamHash();
                dbparams.Add("@requestID", requestID, DbType.Int32);
                return DeleteSingleRow(dbparams, "DELETE FROM tblReservation WHERE requestID=@requestID");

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
