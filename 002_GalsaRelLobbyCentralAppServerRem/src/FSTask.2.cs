/*
 * Stores and reads LobbyCentral task definitions as rows of the lookup table's Tasks table,
 * keeping each task's settings as JSON in extDesc and its task kind in itemTypeID. Every task
 * method builds a fresh LookupTable, hands it the instance's PrimaryConnect and then reads, writes
 * or deletes one item or the whole table. Writes turn a TaskDS into JSON with
 * JavaScriptSerializer, and reads turn that JSON back into TaskDS or TaskDSExt objects. A separate
 * query pulls finished requests for a date range, and a static mapping gives the report file for a
 * task type. Each method rethrows failures as a new Exception whose message holds the type, the
 * method name, the original message and the stack trace.
 */
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.Web.Script.Serialization;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    public class FSTask : RBase
    {
        /// <summary>
        /// Gives the report template file name for a task type; any type other than the two report
        /// tasks yields an empty string, so callers should read "" as "no report file".
        /// </summary>
        public static string GetReportFilename(LobbyCentralTask task)
        {
            try
            {
                switch(task)
                {
                    case LobbyCentralTask.DailyReport:
                        {
                            return "DailyReport.html";
                        }
                    case LobbyCentralTask.MonthlyReport:
                        {
                            return "DailyReport.html";
                        }
                    default:
                        {
                            return "";
                        }
                }
            }
            catch (Exception e)
            {
                // The new exception keeps the original only as text in its message and does not
                // set it as InnerException, so callers cannot catch by the original exception
                // type.
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }
        /// <summary>
        /// Returns every stored task whose itemTypeID matches the requested type, or an empty list
        /// when none match. Each row's extDesc JSON becomes a TaskDSExt.
        /// </summary>
        public List<TaskDSExt> GetTasksForType(LobbyCentralTask task)
        {
            try
            {
                List<TaskDSExt> list = new List<TaskDSExt>();
                LookupTable lookupTable = new LookupTable();
                lookupTable.PrimaryConnect = PrimaryConnect;
                // Every row of the Tasks table is loaded and filtered in memory by itemTypeID, and
                // only the first table of the returned DataSet is read.
                DataView items = lookupTable.GetItems(LUTTableID.Tasks).Tables[0].DefaultView;
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                foreach (DataRowView row in items)
                {
                    // itemTypeID holds the enum value that WriteTask stores from task.Task, so it
                    // compares directly with the requested type.
                    LobbyCentralTask t = GetDataRowViewForType<LobbyCentralTask>(row, "itemTypeID");
                    if (t == task)
                    {
                        // setup the data set
                        string extendedData = GetDataRowViewForType<string>(row, "extDesc");
                        // Unlike GetTask, no IsJSON check comes first, so a row whose extDesc is
                        // not valid JSON makes the deserializer throw, and the whole call fails
                        // through the catch below.
                        TaskDSExt taskDS = serializer.Deserialize<TaskDSExt>(extendedData);
                        // The row key is attached after deserializing so callers can pass it on to
                        // GetTask, WriteTask or DeleteTask.
                        taskDS.LutID = GetDataRowViewForType<int>(row, "lutID");
                        list.Add(taskDS);
                    }
                }
                return list;
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }
        public TaskDS GetTask(int lutID)
        {
            try
            {
                // Stays null when extDesc does not hold JSON, so callers must be ready for a null
                // result.
                TaskDS taskDS = null;
                LookupTable lookupTable = new LookupTable();
                lookupTable.PrimaryConnect = PrimaryConnect;
                LookupTableModel item = lookupTable.GetItem(lutID);
                if (IsJSON(item.ExtDesc))
                {
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    taskDS = serializer.Deserialize<TaskDS>(item.ExtDesc);
                }
                return taskDS;
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }
        /// <summary>
        /// Builds one Tasks row: extDesc holds the whole TaskDS as JSON and itemTypeID holds its
        /// Task kind so GetTasksForType can find it again. lutID becomes LutItemID, the key of the
        /// row to write.
        /// </summary>
        public int WriteTask(TaskDS task, int lutID)
        {
            try
            {
                int writeCount = 0;
                LookupTable lookupTable = new LookupTable();
                lookupTable.PrimaryConnect = PrimaryConnect;
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                LookupTableModel item = new LookupTableModel();
                item.LutItemID = lutID;
                item.ItemName="LobbyCentral Task";
                item.ItemStatus=1;
                item.ExtDesc=serializer.Serialize(task);
                item.ItemValue="";
                item.LutTableID=(int)LUTTableID.Tasks;
                item.ItemTypeID=(int)task.Task;

                bool bWritten = lookupTable.WriteLUTItem(item, out writeCount);
                
                // The row count from WriteLUTItem is returned rather than its boolean result, so 0
                // tells the caller nothing was written.
                return writeCount;
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }
        public bool DeleteTask(int lutID)
        {
            try
            {
                LookupTable lookupTable = new LookupTable();
                lookupTable.PrimaryConnect = PrimaryConnect;
                return lookupTable.DeleteLUTItem(lutID);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }
        /// <summary>
        /// Returns request rows whose timeIn date lies between startDate and endDate, both days
        /// included, with status 2 or 3. Both bounds are bound as DbType.Date, so any time of day
        /// on the arguments has no effect.
        /// </summary>
        public DataView GetDailyReportData(DateTime startDate, DateTime endDate)
        {
            try
            {
                try
                {
                    ParamHash hash = new ParamHash();
                    hash.Add("@startDate", startDate, System.Data.DbType.Date);
                    hash.Add("@endDate", endDate, System.Data.DbType.Date);
                    return GetRows(hash, DAILY_REPORT).Tables[0].DefaultView;
                }
                catch (Exception e)
                {
                    throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
                }
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }
        /// <summary>
        /// Casting timeIn to date makes both bounds whole days; for example, startDate equal to
        /// endDate returns that single day. The LEFT JOINs keep requests that have no location,
        /// queue or ticket row, with nulls in those columns, and a request with several ticket rows
        /// comes back once per ticket.
        /// </summary>
        private static readonly string DAILY_REPORT = "SELECT R.requestID, R.timeIn, R.status, R.locationID,R.queueID, L.locationName, Q.queueType,RT.timeSeen, RT.timeOut, RT.ticketAction FROM tblRequest AS R LEFT JOIN tblLocation AS L ON L.locationID = R.locationID LEFT JOIN tblQueue AS Q ON Q.queueID = R.queueID LEFT JOIN tblRequestTicket AS RT on RT.requestID = R.requestID  WHERE CAST(R.timeIn AS date) >= @startDate AND CAST(R.timeIn AS date) <= @endDate AND (R.status = 2 OR R.status = 3)";
    }
}
