using System;
using System.Data;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System.Reflection;
using System.Web.Script.Serialization;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Service manager that gets and updates services for the LobbyCentral
    /// service database
    /// </summary>
    public class RService : RBase
    {

        /// <summary>
        /// Gets a service based on a service ID
        /// </summary>
        /// <param name="serviceID">service ID of the requested service</param>
        /// <returns>ServiceDS containing the DataStruct for the requested service</returns>
        public ServiceDS GetService(int serviceID)
        {
            try
            {
                // If no row matches, the empty ServiceDS is returned rather than null, so callers
                // have to check ServiceID to tell that nothing was found.
                ServiceDS service = new ServiceDS();
                ParamHash paramHash = new ParamHash();
                string stmtSQL = "SELECT * FROM tblService WHERE serviceID= @serviceID";
                paramHash.Add("@serviceID", serviceID, DbType.Int32);
                DataRow row = this.GetSingleRow(paramHash, stmtSQL);
                if (row != null)
                {
                    service.ServiceID = (int)row["serviceID"];
                    service.ServiceName = row["serviceName"].ToString();
                    // Enum.Parse accepts the stored number as text, for example "1", and maps it
                    // to the matching GeneralStatusType member.
                    service.Status = (GeneralStatusType)Enum.Parse(typeof(GeneralStatusType), row["status"].ToString());
                    service.CategoryID = (int)row["categoryID"];
                    service.Priority = (int)row["priority"];
                    service.ColorCode = row["colorCode"].ToString();                    
                    // Need to combine the email list into an array
                    if (!string.IsNullOrEmpty(row["emailList"].ToString()))
                    {
                        // No trimming is done, so "a@x,b@y" gives two entries, but a stored "a@x,
                        // b@y" keeps the leading space on the second entry.
                        service.EmailList = row["emailList"].ToString().Split(',');                        
                    }

                    // Check if we have a note section that is JSON string, this is a quick check if it is of valid format
                    string note = row["notes"].ToString();
                    if (!string.IsNullOrEmpty(note))
                    {
                        // The notes column can hold plain text as well as the JSON written by
                        // WriteService. Only JSON notes fill the notes and kiosk fields, so plain
                        // text notes leave service.Notes unset.
                        if (IsJSON(note))
                        {
                            // Because we can have both text and other info in the Notes section, we need to determine
                            // if the note is valid JSON
                            JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
                            NoteJSON noteJSON = javaScriptSerializer.Deserialize<NoteJSON>(note);
                            service.Notes = noteJSON.Notes;
                            service.ShowInKiosk = noteJSON.ShowInKiosk;
                            service.KioskDescription = noteJSON.KioskDescription;
                            service.IsDefaultKioskDesc = noteJSON.IsDefaultKioskDesc;
                        }
                    }

                    service.Duration = Convert.ToInt32(row["duration"]);
                }
                return service;
            }
            catch (Exception ex)
            {
                // The original exception is flattened into the message, with the class and method
                // name in front. The outer exception has no InnerException, so callers see only
                // this text.
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public string GetServiceName(int serviceID)
        {
            try
            {
                // An unknown serviceID returns the empty string rather than null or an exception.
                string serviceName = "";
                
                DBFactory dbFactory = new DBFactory();
                ParamHash paramHash = new ParamHash();
                string stmtSQL = "SELECT * FROM tblService WHERE serviceID= @serviceID";
                paramHash.Add("@serviceID", serviceID, DbType.Int32);
                DataRow row = this.GetSingleRow(paramHash, stmtSQL);

                if (row != null)
                {
                    serviceName = row["serviceName"].ToString();
                }

                return serviceName;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Returns all services that are available at a particular queue
        /// </summary>
        /// <param name="queueID">queue ID of the queue to return a service list for</param>
        /// <returns>DataTable containing the services for the queue</returns>
        public DataTable GetServicesByQueue(int queueID, GeneralStatusType status)
        {
            try
            {
                DataTable dataTableResult = new DataTable();
                ParamHash paramHash = new ParamHash();
                string stmtSQL = "";
                // The cast gives the enum's underlying number, so the branches below can test it
                // against -1; a status of -1 means "any status", just as a queueID of -1 means
                // "any queue".
                int statusInt = (int)status; // because we're dealing with enums and nullable types it's not possible to compare

                // Grab a list of services
                // Get the list of services that are offered at our site from tblService based on queueID we will return different services.
                // If we don't have a queueID we will just return a list of all services that match a particular status

                if (queueID > -1 && statusInt > -1)
                {
                    // Filtering on QS.queueID in the WHERE clause drops the rows where the LEFT
                    // JOIN found no queue, so this returns only services linked to the queue. A
                    // service linked to the same queue more than once appears once per link.
                    stmtSQL = "SELECT * FROM tblService AS S " +
                                " LEFT JOIN tblQueue_Service AS QS ON QS.serviceID = S.serviceID " +                                
                                " WHERE S.status = @status AND QS.queueID = @queueID " +                                
                                " ORDER BY serviceName";
                }
                else if (queueID > -1 && statusInt == -1)
                {
                    stmtSQL = "SELECT * FROM tblService AS S" +
                                " LEFT JOIN tblQueue_Service AS QS ON QS.serviceID = S.serviceID" +
                                " WHERE QS.queueID = @queueID" +
                                " ORDER BY serviceName";
                }    
                else if (queueID == -1 && statusInt > -1)
                {
                    stmtSQL = "SELECT * FROM tblService" +
                                " WHERE status = @status" +
                                " ORDER BY serviceName";
                }
                else
                {
                    // Get all services and include their category names
                    stmtSQL = "SELECT S.*, L.itemName FROM tblService AS S LEFT JOIN tblLUT AS L ON L.lutID = S.categoryID ORDER BY priority, serviceName";
                }

                // Both parameters are always added, even when the chosen statement does not use
                // them, so each branch can pick its SQL without changing the parameter list.
                paramHash.Add("@queueID", queueID, DbType.Int32);
                paramHash.Add("@status", (int)status, DbType.Int32);                    

                dataTableResult = GetRows(paramHash, stmtSQL).Tables[0];

                return dataTableResult;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        /// <summary>
        /// Returns all services allocated to the location
        /// </summary>
        /// <param name="locationID">location ID of the queue to return a service list for
        /// This can be zero which means it returns services allocated to all locations</param>
        /// <param name="returnUnique">whether the result set should return unique services
        /// This it true it will return an easier-to-read, compact list used for displaying the
        /// status of activated services at a location, e.g. on the admin page</param>
        /// <returns>DataTable containing the services for the queue</returns>
        public DataTable GetServicesByLocation(int locationID, bool returnUnique)
        {
            try
            {
                DataTable dataTableResult = new DataTable();
                ParamHash paramHash = new ParamHash();
                string stmtSQL = "";

                if (returnUnique)
                {
                    // With a locationID of 0 the OR clause matches every queue, so services at all
                    // locations are returned. DISTINCT removes only duplicate rows across all the
                    // selected columns, so a service on two queues still appears twice.
                    stmtSQL = "SELECT DISTINCT S.serviceID, S.serviceName, S.status, Q.queueStatus, Q.queueName, Q.queueType,Q.queueID " +
                                "FROM tblQueue_Service AS QS " +
                                "LEFT JOIN tblQueue AS Q ON Q.queueID = QS.queueID " +
                                "LEFT JOIN tblService AS S ON S.serviceID = QS.serviceID " +
                                "WHERE (Q.locationID = @locationID or @locationID = 0) ORDER BY serviceName";
                }
                else
                {
                    // This statement has no 0 shortcut, so a locationID of 0 matches only queues
                    // whose locationID is literally 0. Services on no queue are dropped because
                    // Q.locationID is NULL for them.
                    stmtSQL = "SELECT S.*, Q.queueName,Q.queueStatus, Q.queueID, Q.queueType " +
                                "FROM tblService AS S " +
                                "LEFT JOIN tblQueue_Service AS QS ON QS.serviceID = S.serviceID " +
                                "LEFT JOIN tblQueue AS Q ON Q.queueID=QS.queueID " +
                                "WHERE Q.locationID=@locationID ORDER BY S.serviceName";
                }
                
                paramHash.Add("@locationID", locationID, DbType.Int32);                

                dataTableResult = GetRows(paramHash, stmtSQL).Tables[0];

                return dataTableResult;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Gets all services without any restrictions
        /// </summary>        
        /// <returns>DataTable containing all the services</returns>
        public DataTable GetServices()
        {
            try
            {
                DataTable dataTableResult = new DataTable();
                ParamHash paramHash = new ParamHash();
                string stmtSQL = "";

                // Get all services and include their category names
                stmtSQL = "SELECT S.*, L.itemName FROM tblService AS S LEFT JOIN tblLUT AS L ON L.lutID = S.categoryID ORDER BY priority, serviceName";
                  
                dataTableResult = GetRows(stmtSQL).Tables[0];

                return dataTableResult;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Updates a service based on the ServiceDS dataset
        /// </summary>
        /// <param name="serviceDS">DataStuct with updated information on the service
        /// to update or create</param>
        /// <returns>service ID of the service that has been updated or created</returns>
        public int WriteService(ServiceDS serviceDS)
        {
            try
            {
                // Default the service ID to zero, which is returned if there is an error only
                int serviceID = 0;
                ParamHash paramHash = new ParamHash();
                string stmtSQL = "";

                // A ServiceID of 0 marks a new service. The INSERT lists no columns, so its values
                // must stay in the table's column order after the identity column.
                if (serviceDS.ServiceID == 0)
                {
                    stmtSQL = "INSERT INTO tblService VALUES(@serviceName, @status, @categoryID, @priority, @notes, @colorCode, @emailList,@duration)";
                }
                else
                {
                    stmtSQL = "UPDATE tblService SET serviceName = @serviceName, status = @status, categoryID=@categoryID, priority=@priority, notes=@notes, colorCode=@colorCode, emailList=@emailList, duration=@duration WHERE serviceID = @serviceID";
                }

                // The @serviceID parameter is added even for the INSERT, which does not use it.
                paramHash.Add("@serviceID", serviceDS.ServiceID, DbType.Int32);
                paramHash.Add("@serviceName", serviceDS.ServiceName, DbType.String);
                paramHash.Add("@status", (int)serviceDS.Status, DbType.Int32);
                paramHash.Add("@categoryID", serviceDS.CategoryID, DbType.Int32);
                paramHash.Add("@priority", serviceDS.Priority, DbType.Int32);
                paramHash.Add("@colorCode", serviceDS.ColorCode, DbType.String);               

                // Bundle up the notes into a JSON object for better flexibilty for stuff like adding kiosk notes
                NoteJSON noteJSON = new NoteJSON();
                noteJSON.Notes = serviceDS.Notes;
                noteJSON.ShowInKiosk = serviceDS.ShowInKiosk;
                noteJSON.KioskDescription = serviceDS.KioskDescription;
                noteJSON.IsDefaultKioskDesc = serviceDS.IsDefaultKioskDesc;
               
                JavaScriptSerializer javaScriptSerailizer = new JavaScriptSerializer();
                // The notes are always stored as JSON, even when only Notes is set. This keeps
                // them readable by the IsJSON branch in GetService.
                paramHash.Add("@notes", javaScriptSerailizer.Serialize(noteJSON), DbType.String);

                // Compile the email list into a comma-delimited string
                string emailListString = "";
                if (serviceDS.EmailList != null)
                {
                    string[] emailList = serviceDS.EmailList;
                    // Joined with a bare comma to match the Split(',') in GetService. An address
                    // that contains a comma would come back split in two.
                    emailListString = string.Join(",", emailList);                   
                }
                paramHash.Add("@emailList", emailListString, DbType.String);

                // Add the duration
                paramHash.Add("@duration", serviceDS.Duration, DbType.Int32);

                int rowsAffected = 0;
                // Will return the ID of the newly created service if it was an insert, otherwise it can be ignored since it's the same
                object objServiceID = WriteSingleRow(paramHash, stmtSQL, out rowsAffected);

                // Make sure we performed a proper insert and didn't just trigger an error
                if (rowsAffected > 0)
                {
                    // We're not sure if we're inserting or updating, so make sure we test first
                    if (serviceDS.ServiceID == 0)
                    {
                        // This is a new service so get the ID back as an integer
                        serviceID = Convert.ToInt32(objServiceID);
                    }
                    else
                    {
                        // We're just updating the service so serviceID stays the same for return
                        serviceID = serviceDS.ServiceID;
                    }
                }

                return serviceID;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Deletes a record from the service table based on a particyular ID
        /// </summary>
        /// <param name="serviceID">service ID of the service that will be deleted</param>
        /// <returns>whether service delete was successful</returns>
        public bool DeleteService(int serviceID)
        {
            try
            {
                bool isDeleted = false;
                ParamHash paramHash = new ParamHash();
                string stmtSQL = "DELETE FROM tblService WHERE serviceID=@serviceID";
                
                paramHash.Add("@serviceID", serviceID, DbType.Int32);
                // The method returns false when no row has that ID. Foreign key errors from linked
                // rows arrive as the wrapped exception thrown below. IsServiceInUse can be called
                // first to avoid them.
                int rowsAffected = DeleteSingleRow(paramHash, stmtSQL);

                if (rowsAffected > 0)
                {
                    isDeleted = true;
                }

                return isDeleted;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Determines if a service is in use by checking against the Queue_Service and Request_Service tables.
        /// 
        /// </summary>
        /// <param name="serviceID">Service ID that needs to be checked.</param>
        /// <returns>Returns true is the service is in use or false if it is not in use.</returns>
        public bool IsServiceInUse(int serviceID)
        {
            try
            {
                bool isInUse = false;
                ParamHash paramHash = new ParamHash();
                // Both counts come back in one row, so a single round trip covers queue links and
                // request history. COUNT returns 0 rather than NULL when nothing matches.
                string stmtSQL = "SELECT " +

                "(SELECT COUNT(QS.serviceID) " +
                "FROM tblQueue_Service AS QS " +
                "WHERE QS.serviceID=@serviceID)AS queueCount, " +

                "(SELECT COUNT(R.serviceID) " +
                "FROM tblRequest_Service AS R " +
                "WHERE R.serviceID=@serviceID) AS requestCount";

                paramHash.Add("@serviceID", serviceID, DbType.Int32);

                // Okay we want to count the number of queues and requests that the service is being performed at or has been performed at
                DataRow row = this.GetSingleRow(paramHash, stmtSQL);
                if (row != null)
                {
                    // A service is in use if it is linked to any queue, or if it appears in any
                    // request, even an old one.
                    if (Convert.ToInt32(row["queueCount"]) > 0 || Convert.ToInt32(row["requestCount"]) > 0)
                    {
                        isInUse = true;
                    }
                }

                return isInUse;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
    }
}
