/*
 * Reads and maintains rows of tblLocation through the RBase query helpers: single locations by ID
 * or by a queue that belongs to them, the full list sorted by name, an in-use check against users
 * and queues, and insert, update and delete. GetLocationName reuses GetLocation, and the two
 * single-row readers copy the same columns into a LocationDS, returning an unfilled one when
 * nothing matches. WriteLocation chooses INSERT or UPDATE from whether LocationID is 0. Failures
 * are rethrown as a plain Exception carrying class name, method name, inner message and stack
 * trace, so a failure in GetLocation reached through GetLocationName is wrapped twice.
 */
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using log4net;
using System;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Remoting;
using System.Security.Cryptography;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    public class RLocation : RBase
    {
        /// <summary>
        /// Finds the location that owns a queue. The LEFT JOIN keeps every location, but the WHERE
        /// test on Q.queueID drops rows with no matching queue, so an unknown queueID yields no row
        /// and an unfilled LocationDS.
        /// </summary>
        public LocationDS GetLocationByQueue(int queueID)
        {
            try
            {
                LocationDS locationDS = new LocationDS();
                DataTable dt = new DataTable();

                ParamHash paramHash = new ParamHash();
                string sql = "SELECT L.* FROM tblLocation AS L LEFT JOIN tblQueue as Q ON Q.locationID = L.locationID WHERE Q.queueID = @queueID";
                paramHash.Add("@queueID", queueID, DbType.Int32);
                DataRow dr = this.GetSingleRow(paramHash, sql);

                if (dr != null)
                {
                    // Convert.ToInt32 accepts other numeric locationID types, while status and
                    // timezone use direct (int) unboxing and need Int32 values.
                    locationDS.LocationID = Convert.ToInt32(dr["locationID"]);
                    locationDS.LocationName = dr["locationName"].ToString();
                    locationDS.MaxWaitTime = Convert.ToDouble(dr["maxWaitTime"].ToString());
                    locationDS.Status = (int)dr["status"];
                    locationDS.Timezone = (int)dr["timezone"];
                    // A NULL timezoneID becomes an empty string rather than null.
                    locationDS.TimezoneID = dr["timezoneID"] != System.DBNull.Value ? dr["timezoneID"].ToString() : "";
                }

                return locationDS;
            }
            catch (Exception x)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", new object[] { MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                                                          MethodBase.GetCurrentMethod().Name,
                                                                                          x.Message,
                                                                                          x.StackTrace }));
            }
        }

        /// <summary>
        /// Returns the name from GetLocation, so an unknown ID gives whatever the unfilled
        /// LocationDS holds for LocationName.
        /// </summary>
        public string GetLocationName(int locationID)
        {
            try
            {
                return GetLocation(locationID).LocationName;
            }
            catch (Exception x)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", new object[] { MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                                                          MethodBase.GetCurrentMethod().Name,
                                                                                          x.Message,
                                                                                          x.StackTrace }));
            }
        }

        /// <summary>
        /// Same column mapping as the queue lookup, but keyed on locationID, which is copied from
        /// the argument.
        /// </summary>
        public LocationDS GetLocation(int locationID)
        {
            try
            {
                LocationDS locationDS = new LocationDS();
                DataTable dt = new DataTable();

                ParamHash paramHash = new ParamHash();
                string sql = "SELECT * FROM tblLocation WHERE locationID=@locationID";
                paramHash.Add("@locationID", locationID, DbType.Int32);
                DataRow dr = this.GetSingleRow(paramHash, sql);

                if (dr != null)
                {
                    locationDS.LocationID = locationID;
                    locationDS.LocationName = dr["locationName"].ToString();
                    locationDS.MaxWaitTime = Convert.ToDouble(dr["maxWaitTime"].ToString());
                    locationDS.Status = (int)dr["status"];
                    locationDS.Timezone = (int)dr["timezone"];
                    locationDS.TimezoneID = dr["timezoneID"] != System.DBNull.Value ? dr["timezoneID"].ToString() : "";
                }

                return locationDS;
            }
            catch (Exception x)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", new object[] { MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                                                          MethodBase.GetCurrentMethod().Name,
                                                                                          x.Message,
                                                                                          x.StackTrace }));
            }
        }


        /// <summary>
        /// Returns the first table of the result, holding every location row sorted by
        /// locationName.
        /// </summary>
        public DataTable GetLocations()
        {
            try
            {
                DataTable dt = new DataTable();

                ParamHash paramHash = new ParamHash();
                string sql = "SELECT * FROM tblLocation ORDER BY locationName";
                dt = this.GetRows(sql).Tables[0];

                return dt;
            }
            catch (Exception x)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", new object[] { MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                                                          MethodBase.GetCurrentMethod().Name,
                                                                                          x.Message,
                                                                                          x.StackTrace }));
            }
        }


        /// <summary>
        /// Method to see if there is a user, queue, or request using this location
        /// In order to perform a delete LocationID
        /// </summary>
        /// <param name="locationID">int Id for of the Location to be deleted</param>
        /// <returns>true if user,queue, or request is using it otherwise false</returns>
        public bool IsLocationInUse(int locationID)
        {
            try
            {
                bool result = false;
                DataTable dt = new DataTable();

                ParamHash paramHash = new ParamHash();
                // With three LEFT JOINs the rows multiply, e.g. 2 users and 3 queues give 6 joined
                // rows and a userCount of 6, so the counts only serve as zero or non-zero tests. A
                // request is joined only through a queue, so any request also makes queueCount
                // non-zero.
                string sql = "SELECT COUNT(U.userID) AS userCount, COUNT(Q.queueID) AS queueCount, COUNT(R.requestID) AS requestCount FROM tblLocation AS L LEFT JOIN tblUser AS U ON U.locationID=L.locationID LEFT JOIN tblQueue AS Q ON Q.locationID=L.locationID LEFT JOIN tblRequest AS R ON R.queueID = Q.queueID WHERE L.locationID=@locationID";
                paramHash.Add("@locationID", locationID, DbType.Int32);
                DataRow dataRow = this.GetSingleRow(paramHash, sql);

                if (dataRow != null)
                {
                    // True when at least one user or queue refers to the location; the counts are
                    // parsed from their string form.
                    if (Int32.Parse(dataRow["userCount"].ToString()) > 0 ||
                        Int32.Parse(dataRow["queueCount"].ToString()) > 0)
                    {
                        result = true;
                    }
                }

                return result;
            }
            catch (Exception x)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", new object[] { MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                                                          MethodBase.GetCurrentMethod().Name,
                                                                                          x.Message,
                                                                                          x.StackTrace }));
            }
        }


        /// <summary>
        /// Inserts when LocationID is 0, otherwise updates that row, and returns true when at least
        /// one row was affected; an update for a missing ID returns false.
        /// </summary>
        public bool WriteLocation(LocationDS locationDS)
        {
            try
            {
                bool result = false;

                ParamHash paramHash = new ParamHash();
                string sql = "";

                if (locationDS.LocationID == 0)
                {
                    // The VALUES list names no columns, so it depends on tblLocation's column
                    // order being locationName, maxWaitTime, status, timezone, timezoneID, with
                    // locationID not supplied.
                    sql = "INSERT INTO tblLocation VALUES(@locationName,@maxWaitTime,@status,@timezone,@timezoneID)";
                }
                else
                {
                    sql = "UPDATE tblLocation SET locationName=@locationName, maxWaitTime=@maxWaitTime, status=@status, timezone=@timezone, timezoneID=@timezoneID WHERE locationID=@locationID";
                }

                // Added for both statements; the INSERT does not refer to it.
                paramHash.Add("@locationID", locationDS.LocationID, DbType.Int32);
                paramHash.Add("@locationName", locationDS.LocationName, DbType.String);
                paramHash.Add("@maxWaitTime", locationDS.MaxWaitTime, DbType.Int32);
                paramHash.Add("@status", locationDS.Status, DbType.Int32);
                paramHash.Add("@timezone", locationDS.Timezone, DbType.Int32);
                paramHash.Add("@timezoneID", locationDS.TimezoneID, DbType.String);
                int rowsAffected = 0;
                Object obj = this.WriteSingleRow(paramHash, sql, out rowsAffected);

                if (rowsAffected > 0)
                    result = true;

                return result;
            }
            catch (Exception x)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", new object[] { MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                                                          MethodBase.GetCurrentMethod().Name,
                                                                                          x.Message,
                                                                                          x.StackTrace }));
            }
        }


        /// <summary>
        /// Removes the location row and returns true when one was deleted, false when no row had
        /// that ID.
        /// </summary>
        public bool DeleteLocation(int locationID)
        {
            try
            {
                bool result = false;

                ParamHash paramHash = new ParamHash();
                string sql = "DELETE FROM tblLocation WHERE locationID=@locationID";
                paramHash.Add("@locationID", locationID, DbType.Int32);
                int rowsAffected = this.DeleteSingleRow(paramHash, sql);

                if (rowsAffected > 0)
                    result = true;

                return result;
            }
            catch (Exception x)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", new object[] { MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                                                          MethodBase.GetCurrentMethod().Name,
                                                                                          x.Message,
                                                                                          x.StackTrace }));
            }
        }
    }
}
