/*
 * Reads, lists, writes and deletes visit records in tblVisitor through the query helpers inherited
 * from RBase. Each method builds SQL text and a ParamHash, then hands both to GetSingleRow,
 * GetRows, WriteSingleRow or DeleteSingleRow. WriteVisit inserts when VisitorID is 0 and updates
 * otherwise, returning the visit id either way. GetVisitors joins customer, company, host user and
 * location data and filters by a date window and an optional location. Every method rethrows
 * failures as a new exception whose text names the class and method.
 */
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System;
using System.Data;
using System.Reflection;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    public class RVisitor : RBase
    {
        /// <summary>
        /// Always returns a VisitorDS; when no row matches, it comes back as freshly constructed,
        /// so callers can't test for null to detect a missing visit.
        /// </summary>
        public VisitorDS GetVisitor(int visitorID)
        {
            try
            {
                VisitorDS visitorDS = new VisitorDS();
                ParamHash paramHash = new ParamHash();

                string sql = "SELECT * FROM tblVisitor WHERE visitorID=@visitorID";

                paramHash.Add("@visitorID", visitorID, DbType.Int32);

                DataRow dataRow = this.GetSingleRow(paramHash, sql);

                if (dataRow != null)
                {
                    // The id is taken from the argument, which equals the matched row's visitorID.
                    visitorDS.VisitorID = visitorID;
                    visitorDS.LocationID = Convert.ToInt32(dataRow["locationID"]);
                    visitorDS.VisitDate = Convert.ToDateTime(dataRow["visitDate"]);
                    visitorDS.CustomerID = Convert.ToInt32(dataRow["customerID"]);
                    visitorDS.TimeIn = Convert.ToDateTime(dataRow["timeIn"]);
                    visitorDS.TimeSeen = Convert.ToDateTime(dataRow["timeSeen"]);
                    visitorDS.TimeOut = Convert.ToDateTime(dataRow["timeOut"]);
                    visitorDS.ScheduledDateTime = Convert.ToDateTime(dataRow["scheduledDateTime"]);
                    visitorDS.VisitReason = dataRow["visitReason"].ToString();
                    // A NULL in any column converted with Convert.ToInt32, ToDateTime or ToBoolean
                    // throws, and the catch below wraps it.
                    visitorDS.Status = Convert.ToInt32(dataRow["status"]);
                    visitorDS.HostEmployee = Convert.ToInt32(dataRow["hostEmployee"]);
                    visitorDS.HostStatus = Convert.ToInt32(dataRow["hostStatus"]);
                    visitorDS.CreatedBy = Convert.ToInt32(dataRow["createdBy"]);
                    visitorDS.IsPrivate = Convert.ToBoolean(dataRow["isPrivate"]);
                    visitorDS.BadgeNumber = dataRow["badgeNumber"].ToString();

                    // imageData is the only nullable column handled here; a NULL becomes a null
                    // array instead of failing the cast.
                    if (dataRow["imageData"] != System.DBNull.Value)
                    {
                        visitorDS.ImageData = (byte[])dataRow["imageData"];
                    }
                    else
                    {
                        visitorDS.ImageData = null;
                    }


                }
                return visitorDS;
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
        /// Returns the visits whose visit date or scheduled time falls in the window, ordered by
        /// timeIn, with location, company columns, visitor name and host employee name.
        /// </summary>
        public DataTable GetVisitors(DateTime startDate, DateTime endDate, int locationID)
        {
            try
            {
                DataTable dt = new DataTable();

                ParamHash paramHash = new ParamHash();

                string sql = "";

                // A locationID of 0 means all locations; any other value adds the V.locationID
                // filter.
                if (locationID == 0)
                {

                    // LEFT JOINs keep a visit listed even when its customer, company, host user or
                    // location row is missing; those columns are then NULL. A visit matches if
                    // either date lies in the window, so a visit scheduled inside the window still
                    // appears even if visitDate lies outside it.
                    sql = "SELECT L.locationName, V.*, CO.*, C.firstName, C.lastName, C.middleName," +
                    "(C.firstName + ' ' + C.lastName) AS visitorName, (U.firstName + ' ' + U.lastName) AS employeeName" +
                    " FROM tblVisitor AS V" +
                    " LEFT JOIN tblCustomer AS C ON C.customerID = V.customerID" +
                    " LEFT JOIN tblCompany AS CO ON CO.companyID=C.companyID" +
                    " LEFT JOIN tblUser AS U ON U.userID = V.hostEmployee" +
                    " LEFT JOIN tblLocation AS L ON L.locationID = V.locationID" +
                  " WHERE ((V.visitDate >= @startDate AND v.visitDate < @endDate + 1) OR (V.scheduledDateTime >= @startDate AND v.scheduledDateTime < @endDate + 1))" +
                  " ORDER BY V.timeIn";
                }
                else
                {

                    sql = "SELECT L.locationName, V.*, CO.*, C.firstName, C.lastName, C.middleName," +
                 "(C.firstName + ' ' + C.lastName) AS visitorName, (U.firstName + ' ' + U.lastName) AS employeeName" +
                 " FROM tblVisitor AS V" +
                 " LEFT JOIN tblCustomer AS C ON C.customerID = V.customerID" +
                 " LEFT JOIN tblCompany AS CO ON CO.companyID=C.companyID" +
                 " LEFT JOIN tblUser AS U ON U.userID = V.hostEmployee " +
                " LEFT JOIN tblLocation AS L ON L.locationID = V.locationID" +
                 " WHERE ((V.visitDate >= @startDate AND v.visitDate < @endDate + 1) OR (V.scheduledDateTime >= @startDate AND v.scheduledDateTime < @endDate + 1))" +
                 " AND V.locationID=@locationID" +
                 " ORDER BY V.timeIn";

                }


                // ToShortDateString drops the time of day, so only the calendar dates of startDate
                // and endDate reach the query.
                paramHash.Add("@startDate", startDate.ToShortDateString(), DbType.Date);
                paramHash.Add("@endDate", endDate.ToShortDateString(), DbType.Date);
                // Added in both branches; only the filtered SQL text refers to it.
                paramHash.Add("@locationID", locationID, DbType.Int32);

                // Only the first table of the result set is returned.
                dt = this.GetRows(paramHash, sql).Tables[0];

                return dt;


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
        /// Inserts a visit when VisitorID is 0, otherwise updates the row with that id; returns the
        /// new or existing id, or 0 when the write touched no row.
        /// </summary>
        public int WriteVisit(VisitorDS vistorDS)
        {

            try
            {
                int visitorID = 0;
                ParamHash paramHash = new ParamHash();

                string sql = "";

                if (vistorDS.VisitorID == 0)
                {
                    // The INSERT has no column list, so these fifteen values must follow the
                    // table's column order exactly; visitorID is not among them.
                    sql = "INSERT INTO tblVisitor VALUES(@locationID,@visitDate,@customerID,@timeIn,@timeSeen,@timeOut,@scheduledDateTime,@visitReason,@status,@hostEmployee,@hostStatus,@createdBy, @isPrivate,@imageData,@badgeNumber)";



                }
                else
                {
                    sql = "UPDATE tblVisitor SET locationID=@locationID,visitDate=@visitDate,customerID=@customerID,timeIn=@timeIn,timeSeen=@timeSeen,timeOut=@timeOut,scheduledDateTime=@scheduledDateTime,visitReason=@visitReason,status=@status,hostEmployee=@hostEmployee,hostStatus=@hostStatus, createdBy=@createdBy, isPrivate=@isPrivate, imageData=@imageData, badgeNumber=@badgeNumber WHERE visitorID=@visitorID";

                }

                // Added for both statements; only the UPDATE's WHERE clause uses it.
                paramHash.Add("@visitorID", vistorDS.VisitorID, DbType.Int32);
                paramHash.Add("@locationID", vistorDS.LocationID, DbType.Int32);
                paramHash.Add("@visitDate", vistorDS.VisitDate, DbType.DateTime);
                paramHash.Add("@customerID", vistorDS.CustomerID, DbType.Int32);
                paramHash.Add("@timeIn", vistorDS.TimeIn, DbType.DateTime);
                paramHash.Add("@timeSeen", vistorDS.TimeSeen, DbType.DateTime);
                paramHash.Add("@timeOut", vistorDS.TimeOut, DbType.DateTime);
                paramHash.Add("@scheduledDateTime", vistorDS.ScheduledDateTime, DbType.DateTime);
                paramHash.Add("@visitReason", vistorDS.VisitReason, DbType.String);
                paramHash.Add("@status", vistorDS.Status, DbType.Int32);
                paramHash.Add("@hostEmployee", vistorDS.HostEmployee, DbType.Int32);
                paramHash.Add("@hostStatus", vistorDS.HostStatus, DbType.Int32);
                paramHash.Add("@createdBy", vistorDS.CreatedBy, DbType.Int32);
                // IsPrivate is sent as 1 for true and 0 for false.
                paramHash.Add("@isPrivate", Convert.ToInt32(vistorDS.IsPrivate), DbType.Int32);
                // A null image is sent as DBNull so the column is stored as NULL rather than the
                // parameter being left without a value.
                if (vistorDS.ImageData != null)
                {
                    paramHash.Add("@imageData", vistorDS.ImageData, DbType.Binary);
                }
                else
                {

                    paramHash.Add("@imageData", System.DBNull.Value, DbType.Binary);

                }
                paramHash.Add("@badgeNumber", vistorDS.BadgeNumber, DbType.String);

                int rows = 0;
                // rows tells whether anything was written, and on insert retVal is read as the new
                // visitorID.
                object retVal = this.WriteSingleRow(paramHash, sql, out rows);
                if (rows > 0)
                {
                    // For example VisitorID 0 with one row inserted and retVal 12 returns 12; an
                    // update of id 8 that hits a row returns 8.
                    if (vistorDS.VisitorID == 0)
                    {
                        visitorID = Convert.ToInt32(retVal);
                    }
                    else
                    {
                        visitorID = vistorDS.VisitorID;
                    }
                }

                // Stays 0 when rows is 0, such as an update whose visitorID matches no row.
                return visitorID;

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
        /// Deletes the visit with this id; nothing is returned, so a call with an id that matches
        /// no row gives the caller no sign of that.
        /// </summary>
        public void DeleteVisit(int visitorID)
        {
            try
            {
                ParamHash paramHash = new ParamHash();

                string sql = "DELETE FROM tblVisitor WHERE visitorID=@visitorID";

                paramHash.Add("@visitorID", visitorID, DbType.Int32);

                this.DeleteSingleRow(paramHash, sql);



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
