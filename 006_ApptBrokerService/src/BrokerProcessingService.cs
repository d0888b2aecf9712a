/*
 * Runs a background broker between an online scheduler and the LobbyCentral database.
 * InitializeServer builds the shared database connection string, and BeginMonitoringService then
 * opens a persistent WebSync connection and subscribes to a channel named after the system token.
 * Each incoming JSON message goes to ProcessIncomingMessage, which parses its `DataOut` name=value
 * string and sends the action to one query or write method. Every handler builds a result and
 * calls WriteOutput, which posts it to the configured reply URL along with the token and request
 * ID that the dispatcher stored on the instance. Handler failures are wrapped and rethrown up to
 * the dispatcher, which logs them, so a failed request gets no reply.
 */
using FM.WebSync;
using FM.WebSync.Core;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using GalsaRel.LobbyCentral;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Net.Http;
using System.Net.Mail;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace ApptBrokerService {
    /// <summary>
    /// Holds per-message state in instance fields and the socket client in a static property, so
    /// the connection it opens is shared by every instance.
    /// </summary>
    public class BrokerProcessingService {
        /// <summary>
        /// Log4net logger.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>        
        /// The LobbyCentral web socket client.
        /// </summary>
        private static Client syncClient { get; set; }

        /// <summary>
        /// The RequestID of the message being handled. ProcessIncomingMessage sets it before
        /// dispatching, and WriteOutput sends it back as `tranID` so the scheduler can match the
        /// reply to its request.
        /// </summary>
        private int transactionID;

        /// <summary>
        /// The system token read during the latest ProcessIncomingMessage call. WriteOutput posts
        /// it as the `token` field, so it must be set before any handler replies.
        /// </summary>
        private string tokenOut = "";

        /// <summary>
        /// Constructor
        /// </summary>
        public BrokerProcessingService() {

        }

        /// <summary>
        /// Initialize the database connection used by the appointment broker server
        /// </summary>
        /// <returns>True if successful, false if not.</returns>
        public bool InitializeServer() {
            // Stays false only until the try block finishes; any failure throws instead, so
            // callers get either true or an exception.
            bool success = false;

            try {
                // All four settings are read from the application config; a missing key gives
                // null, which string.Format writes as an empty part of the connection string.
                string dbServer = ConfigurationManager.AppSettings["dbServer"];
                string dbName = ConfigurationManager.AppSettings["dbName"];
                string dbUsername = ConfigurationManager.AppSettings["dbUsername"];
                string dbPassword = ConfigurationManager.AppSettings["dbPassword"];

                log.Debug(string.Format("Connect to {0} on server {1}", dbName, dbServer));

                // The assembly version is only logged, to identify the running build in the debug
                // log.
                string appVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                log.Debug(string.Format("Appointent Broker Server ver {0}", appVersion));

                string currentPath = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);

                // Sets the static connection string that every repository object below copies into
                // PrimaryConnect, so this must run before BeginMonitoringService or any handler
                // touches the database. It uses SQL login credentials rather than Windows
                // authentication.
                DBFactory.ConnectionString = string.Format("Data Source={0};trusted_connection=false;database={1};UID={2};PWD={3}", dbServer, dbName, dbUsername, dbPassword);

                success = true;
            }
            catch (Exception ex) {
                // Rewraps the error with the declaring class and method name; only the message
                // survives, not the inner exception or its stack trace.
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }

            return success;
        }

        /// <summary>
        /// Connect to the Web Socket Server and subscribe to listen for events.
        /// </summary>
        public void BeginMonitoringService() {
            // Must run after InitializeServer, because the connect callback reads system data
            // through DBFactory.ConnectionString.
            try {
                //Connect to the server to listen for messages
                ClientArgs args = new ClientArgs {
                    RequestUrl = string.Format("{0}/request.ashx", ConfigurationManager.AppSettings["messageServerURL"])
                };

                // Stored in the static property so the subscribe call inside the success callback
                // can reach the same client.
                syncClient = new Client(args);
                log.DebugFormat("Connecting WebSync server {0}", args.RequestUrl);

                // With StayConnected set, the client keeps the connection alive. The subscription
                // is made inside OnSuccess, so listening starts only once the connection is up.
                ConnectArgs connectArgs = new ConnectArgs {
                    StayConnected = true,
                    OnSuccess = delegate (ConnectSuccessArgs success_args) {
                        log.Debug("Connected to websync server");

                        // The token is read from the database at connect time, so the channel name
                        // follows whatever OLSToken holds when the connection succeeds.
                        RSystemData rsys = new RSystemData() {
                            PrimaryConnect = DBFactory.ConnectionString
                        };

                        string token = rsys.GetSystemData().OLSToken;

                        // The channel is the token with a leading slash; for a token "abc" the
                        // channel is "/abc".
                        syncClient.Subscribe(new SubscribeArgs() {
                            Channel = string.Format("/{0}", token),
                            OnReceive = delegate (ReceiveArgs args_inbound) {
                                // Only non-empty payloads are processed. Exceptions are logged
                                // here so a bad message does not escape the client's receive
                                // callback.
                                if (!String.IsNullOrEmpty(args_inbound.DataJson)) {
                                    try {
                                        ProcessIncomingMessage(args_inbound.DataJson);
                                    }
                                    catch (Exception ex) {
                                        log.Error(ex);
                                    }
                                }
                                else {
                                    log.Debug("Incoming message contained no data");
                                }
                            },
                            OnSuccess = delegate (SubscribeSuccessArgs args_success) {
                                log.DebugFormat("Listening on channel {0}", args_success.Channel);
                            }
                        });
                    },
                    OnFailure = delegate (ConnectFailureArgs failed_args) {
                        // A failed connection is reported by throwing from the failure callback.
                        throw new Exception("Could not connect to appointment broker message server");
                    }
                };

                // The connect call itself is wrapped by the catch below; errors raised later
                // inside callbacks are handled by their own code.
                syncClient.Connect(connectArgs);
            }
            catch (Exception ex) {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Parses one broker message and runs the requested action. The message's DataOut is an
        /// ampersand-separated list such as "action=getQueueServices&amp;locID=5", split on '&amp;'
        /// and then on '='. Unknown keys are ignored, a repeated key keeps its last value, and an
        /// unknown or empty action produces no reply. Any exception, including one thrown by a
        /// handler, is logged here and not rethrown.
        /// </summary>
        public void ProcessIncomingMessage(string data) {
            try {
                log.DebugFormat("Incoming message received:  {0}", data);

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                string action = "";
                string tokenIn = "";
                int locationID = 0;
                int queueID = 0;
                // Fixed default date used when the message has no `sdate` pair.
                DateTime scheduledDate = new DateTime(1900, 1, 1);

                RSystemData rsys = new RSystemData() {
                    PrimaryConnect = DBFactory.ConnectionString
                };

                // The token is read again for every message and copied to tokenOut, so replies
                // carry the current database value even if it changed after subscribing.
                tokenIn = rsys.GetSystemData().OLSToken;
                this.tokenOut = tokenIn;

                // The JSON must map onto BrokerDS. Malformed JSON throws and is logged by the
                // catch below.
                BrokerDS message = serializer.Deserialize<BrokerDS>(data);
                this.transactionID = message.RequestID;

                if (!String.IsNullOrEmpty(message.DataOut)) {
                    // A pair without '=' makes nameVals[1] throw IndexOutOfRangeException, and a
                    // non-numeric locID or queueID makes Convert throw. Either drops the whole
                    // message through the outer catch.
                    string[] nameValuePairs = message.DataOut.Split('&');
                    foreach (string nameValue in nameValuePairs) {
                        string[] nameVals = nameValue.Split('=');
                        // This first pass takes only the values that the query actions need;
                        // appointment fields are parsed again from the same pairs by
                        // GetAppointmentParameters.
                        switch (nameVals[0]) {
                            case "action":
                                action = nameVals[1];
                                break;
                            case "subscriberID":
                                string subscriberIn = nameVals[1];
                                break;
                            case "locID":
                                locationID = Convert.ToInt32(nameVals[1]);
                                break;
                            case "queueID":
                                queueID = Convert.ToInt32(nameVals[1]);
                                break;
                            case "sdate":
                                scheduledDate = Convert.ToDateTime(nameVals[1]);
                                break;
                        }
                    }

                    // With no action pair, the message is parsed but nothing is run and no reply
                    // is posted.
                    if (!String.IsNullOrEmpty(action)) {
                        log.DebugFormat("Action is {0}", action);
                        switch (action) {
                            case "deleteAppointment":
                                break;
                            // Ping replies with a zero error value and the boolean true as its
                            // data, with no database access.
                            case "ping":
                                AppointmentResponseObject pResponse = new AppointmentResponseObject();
                                pResponse.Error = "";
                                pResponse.ErrorValue = 0;
                                WriteOutput(pResponse, true);
                                break;
                            case "getLocations":
                                GetLocations();
                                break;
                            case "getQueueServices":
                                // locationID is 0 when the message had no locID pair, and the
                                // query runs with 0.
                                GetQueueServices(locationID);
                                break;
                            case "getEmployees":
                                GetUsers(queueID);
                                break;
                            case "getSlotsForDay":
                                // Uses all three parsed values. Any value missing from the message
                                // keeps its default (0, 0, or the fixed default date).
                                GetReservations(locationID, queueID, scheduledDate);
                                break;
                            // Both actions share one parse and differ only in the requiresApproval
                            // flag: "writeAppointmentPending" passes true, and the plain action
                            // passes false.
                            case "writeAppointment":
                            case "writeAppointmentPending":
                                AppointmentObj appointment = GetAppointmentParameters(nameValuePairs);
                                if (appointment != null) {
                                    if (action.Equals("writeAppointment")) {
                                        WriteAppointment(appointment, false);
                                    }
                                    else {
                                        WriteAppointment(appointment, true);
                                    }
                                }
                                break;
                        }

                    }

                }
            }
            catch (Exception ex) {
                // This catch ends handling for the message. Because the reply is posted only at
                // the end of each handler, a failure here means the scheduler gets no response for
                // this transaction.
                log.Error(ex);
            }
        }

        /// <summary>
        /// Get active lobbyCentral locations
        /// </summary>
        private void GetLocations() {
            try {
                List<LobbyCentralLocation> locations = new List<LobbyCentralLocation>();

                RLocation rl = new RLocation() {
                    PrimaryConnect = DBFactory.ConnectionString
                };

                // The filter is applied to the DataView in memory, after all locations are loaded
                // from the database.
                DataView dataView = rl.GetLocations().DefaultView;
                dataView.RowFilter = "status=1";
                foreach (DataRowView rowView in dataView) {
                    LobbyCentralLocation location = new LobbyCentralLocation();
                    location.LocationID = Convert.ToInt32(rowView["locationID"]);
                    location.LocationName = rowView["locationName"].ToString();

                    locations.Add(location);
                }

                AppointmentResponseObject response = new AppointmentResponseObject();
                response.Error = "";
                response.ErrorValue = 0;

                // An empty list is still posted when no location matches, with error value 0.
                this.WriteOutput(response, locations);
            }
            catch (Exception ex) {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                        MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Get active employees in a specific queue
        /// </summary>
        private void GetUsers(int queueID) {
            try {
                List<Employee> employees = new List<Employee>();

                RLMQueue rlmQueue = new RLMQueue() {
                    PrimaryConnect = DBFactory.ConnectionString
                };

                DataView dataView = rlmQueue.GetQueueMembers(queueID).DefaultView;
                dataView.Sort = "firstName, lastName";
                dataView.RowFilter = "status = 1 AND (userLevel = 1 OR userLevel = 2)";

                foreach (DataRowView rowView in dataView) {
                    Employee employee = new Employee();
                    employee.UserID = Convert.ToInt32(rowView["userID"]);
                    // FullName joins the two columns with one space; a DBNull column formats as an
                    // empty string, leaving a leading or trailing space.
                    employee.FullName = string.Format("{0} {1}", rowView["firstName"], rowView["lastName"]);
                    employees.Add(employee);
                }

                AppointmentResponseObject response = new AppointmentResponseObject();
                response.Error = "";
                response.ErrorValue = 0;

                this.WriteOutput(response, employees);
            }
            catch (Exception ex) {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Get Lobby Central Queues with Service.
        /// </summary>
        /// <param name="locationID"></param>
        private void GetQueueServices(int locationID) {
            try {
                List<LCQueue> queues = new List<LCQueue>();

                RService rservice = new RService() {
                    PrimaryConnect = DBFactory.ConnectionString
                };

                // The second argument is passed as true to GetServicesByLocation; the rows must
                // carry the queue and service columns read below.
                DataView dataView = rservice.GetServicesByLocation(locationID, true).DefaultView;
                dataView.RowFilter = "status=1 AND queueStatus=1 AND queueType = 0";
                // Grouping below detects a new queue by a change in queueName, so this sort is
                // what keeps each queue's rows adjacent. Two different queues with the same name
                // would be merged into one.
                dataView.Sort = "queueName, serviceName";

                // Empty means no queue has been opened yet, so the first row does not close a
                // previous queue.
                string compareQueueName = "";
                LCQueue queue = null;
                LCService service = null;

                // Trace for the rows A/s1, A/s2, B/s3: row 1 opens queue A with s1; row 2 adds s2;
                // row 3 closes A by adding Other Service and storing it, then opens B with s3;
                // after the loop B gets Other Service. The result is A[s1, s2, Other] and B[s3,
                // Other].
                foreach (DataRowView rowView in dataView) {
                    service = new LCService();

                    if (!rowView["queueName"].ToString().Equals(compareQueueName)) {

                        if (!String.IsNullOrEmpty(compareQueueName)) {
                            // Closes the previous queue. The service object just made for this row
                            // becomes its "Other Service" entry, so the current row's real service
                            // gets a new one.
                            service.ServiceID = -1;
                            service.ServiceName = "Other Service";
                            service.ServiceStatus = 1;
                            queue.Services.Add(service);
                            queues.Add(queue);
                            service = new LCService();
                        }

                        // Queue ID and status come from the first row of each group; later rows of
                        // the same name only add services.
                        queue = new LCQueue();
                        queue.QueueID = Convert.ToInt32(rowView["queueID"]);
                        queue.QueueName = rowView["queueName"].ToString();
                        queue.QueueStatus = Convert.ToInt32(rowView["queueStatus"]);
                        queue.Services = new List<LCService>();

                        service.ServiceID = Convert.ToInt32(rowView["serviceID"]);
                        service.ServiceName = rowView["serviceName"].ToString();
                        service.ServiceStatus = Convert.ToInt32(rowView["status"]);

                        queue.Services.Add(service);

                        compareQueueName = rowView["queueName"].ToString();
                    }
                    else {
                        // The service object created at the top of the loop is used for this row,
                        // so each service is a separate instance.
                        service.ServiceID = Convert.ToInt32(rowView["serviceID"]);
                        service.ServiceName = rowView["serviceName"].ToString();
                        service.ServiceStatus = Convert.ToInt32(rowView["status"]);

                        queue.Services.Add(service);
                    }

                    int queueID = Convert.ToInt32(rowView["queueID"]);
                }

                // Closes the last open queue. When no row matched, queue is still null and an
                // empty list is sent.
                if (queue != null) {
                    service = new LCService();
                    service.ServiceID = -1;
                    service.ServiceName = "Other Service";
                    service.ServiceStatus = 1;
                    queue.Services.Add(service);
                    queues.Add(queue);
                }

                AppointmentResponseObject response = new AppointmentResponseObject();
                response.Error = "";
                response.ErrorValue = 0;

                this.WriteOutput(response, queues);
            }
            catch (Exception ex) {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Retrieve current reservation times at a specific lobbyCentral location
        /// </summary>
        /// <param name="locationID"></param>
        /// <param name="scheduledDate"></param>
        private void GetReservations(int locationID, int queueID, DateTime scheduledDate) {
            try {
                RReservation rreservation = new RReservation() {
                    PrimaryConnect = DBFactory.ConnectionString
                };

                LCReservations reservations = new LCReservations();

                DataView dataView = rreservation.GetReservations(scheduledDate, locationID).DefaultView;
                dataView.Sort = "slotTime";
                // The queue filter applies only to reservations. Blackout times below are read for
                // the location and are not filtered by queue.
                dataView.RowFilter = string.Format("queueID = {0}", queueID);
                DataView dvBlackout = rreservation.GetBlackoutTimes(scheduledDate, locationID).DefaultView;
                dvBlackout.Sort = "startTime";

                RLocation rlocation = new RLocation() {
                    PrimaryConnect = DBFactory.ConnectionString
                };

                // The time zone offset and ID come from the location record, so the scheduler can
                // read the slot times in the location's local time.
                LocationDS location = rlocation.GetLocation(locationID);
                reservations.TimeZoneOffset = location.Timezone;
                reservations.TimeZoneID = location.TimezoneID;
                reservations.ReservedTimes = new List<string>();
                reservations.BlackOutDates = new List<BlackOutDateDS>();

                // Slot times are sent as strings in the order the slotTime sort gives; an empty
                // day sends an empty list.
                foreach (DataRowView rowView in dataView) {
                    reservations.ReservedTimes.Add(rowView["slotTime"].ToString());
                }

                // Each blackout carries its start time and a duration integer read from its row;
                // both columns must convert or the whole request fails.
                foreach (DataRowView rowView in dvBlackout) {
                    BlackOutDateDS blackout = new BlackOutDateDS();
                    blackout.StartTime = Convert.ToDateTime(rowView["startTime"]);
                    blackout.Duration = Convert.ToInt32(rowView["duration"]);
                    reservations.BlackOutDates.Add(blackout);
                }

                AppointmentResponseObject response = new AppointmentResponseObject();
                response.Error = "";
                response.ErrorValue = 0;

                this.WriteOutput(response, reservations);
            }
            catch (Exception ex) {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Retrieve the appointment post parameters
        /// </summary>
        /// <param name="nameValues"></param>
        /// <returns></returns>
        private AppointmentObj GetAppointmentParameters(string[] nameValues) {
            try {
                AppointmentObj appt = new AppointmentObj();
                // Starts empty so a missing description is stored as an empty string rather than
                // null.
                appt.OtherServiceDesc = "";

                foreach (string nameValue in nameValues) {
                    string[] nameVals = nameValue.Split('=');

                    // Stays empty unless the pair splits into exactly two parts, so a value that
                    // itself contains '=' is read as empty.
                    string value = "";
                    if (nameVals.Length == 2) {
                        value = nameVals[1].Trim();
                    }

                    // An empty value for a numeric or date key makes Convert throw
                    // FormatException, which is rethrown wrapped and ends the request.
                    switch (nameVals[0]) {
                        case "locID":
                            appt.LocationID = Convert.ToInt32(value);
                            break;
                        case "queueID":
                            appt.QueueID = Convert.ToInt32(value);
                            break;
                        case "serviceID":
                            appt.ServiceID = Convert.ToInt32(value);
                            break;
                        // The key is matched exactly as written here, so the sender must use the
                        // same spelling for the description to be read.
                        case "serviecDesc":
                            appt.OtherServiceDesc = value;
                            break;
                        case "firstName":
                            appt.FirstName = value;
                            break;
                        case "lastName":
                            appt.LastName = value;
                            break;
                        case "email":
                            appt.Email = value;
                            break;
                        case "phone":
                            appt.Phone = value;
                            break;
                        case "comments":
                            appt.Comments = value;
                            break;
                        // Date and time arrive as separate values; WriteAppointment takes the day
                        // from schedDate and the clock time from schedTime.
                        case "schedDate":
                            appt.ScheduledDate = Convert.ToDateTime(value);
                            break;
                        case "schedTime":
                            appt.ScheduledTime = Convert.ToDateTime(value);
                            break;
                        case "requestedUserID":
                            appt.RequestedUserID = Convert.ToInt32(value);
                            break;
                    }
                }

                return appt;
            }
            catch (Exception ex) {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }


        /// <summary>
        /// Write an appointment to LobbyCentral.
        /// </summary>
        /// <param name="appointment"></param>
        private void WriteAppointment(AppointmentObj appointment, bool requiresApproval) {
            try {
                int customerID = 0;

                RCustomer rcustomer = new RCustomer() {
                    PrimaryConnect = DBFactory.ConnectionString
                };

                // A match is by exact first and last name among active customers only. Zero matches or
                // more than one both create a new customer, so two people with the same name
                // always get a new record.
                DataView dataView = rcustomer.FindCustomers(appointment.FirstName, appointment.LastName, "", "", CustomerStatus.Active, "", true).Tables[0].DefaultView;
                // Only a single match reuses an existing customer ID; zero or several matches
                // leave customerID at 0.
                if (dataView.Count == 1) {
                    customerID = Convert.ToInt32(dataView[0]["customerID"]);
                }

                int accountID = 0;
                int ticketID = 0;
                int requestorID = -102;
                CustomerDS cust = null;
                // A new customer gets only name, email and phone from the request; the remaining
                // fields are set empty so none is null.
                if (customerID == 0) {
                    cust = new CustomerDS();
                    cust.FirstName = appointment.FirstName;
                    cust.LastName = appointment.LastName;
                    cust.DateOfBirth = new DateTime(1900, 1, 1);
                    cust.SocialSecurityNumber = "";
                    cust.MiddleName = "";
                    cust.Email = appointment.Email;
                    cust.Address = "";
                    cust.City = "";
                    cust.State = "";
                    cust.Postal = "";
                    cust.Phone = appointment.Phone;
                    cust.Country = "";
                    cust.Mobile = "";
                    cust.InternalCustomerID = "";
                    cust.ScanID = "";
                    customerID = rcustomer.WriteCustomer(cust);
                }
                else {
                    // The record loaded for an existing customer is kept in cust but is not
                    // updated with the request's email or phone.
                    cust = rcustomer.GetCustomer(customerID);
                }

                RServiceRequest rservice = new RServiceRequest() {
                    PrimaryConnect = DBFactory.ConnectionString
                };

                ServiceRequestDS rreq = new ServiceRequestDS();
                rreq.CustomerID = customerID;
                // The creation time is the current wall-clock time in the appointment location's
                // zone, not the server's.
                rreq.DateCreated = GetLocalDateTime(appointment.LocationID); //Current tz;
                rreq.CreatedBy = requestorID; //-102;
                rreq.TimeIn = new DateTime(1900, 1, 1);
                rreq.OriginatingRequestID = 0;
                rreq.CounterID = 0;
                // ticketID is still 0 at this point, so this always gives (0 % 100) + 1 = 1.
                rreq.TicketNumber = (ticketID % 100) + 1;
                rreq.AccountID = accountID;
                // A pending request gets Appointment_Pending_Approval, and the same flag later
                // skips the location alert.
                if (requiresApproval) {
                    rreq.Status = RequestStatusType.Appointment_Pending_Approval;
                }
                else {
                    rreq.Status = RequestStatusType.Appointment;
                }

                rreq.QueueID = appointment.QueueID;
                rreq.Note = appointment.Comments;
                // Combines the calendar day of ScheduledDate with the hour, minute and second of
                // ScheduledTime; a time of 14:30:00 gives 14:30:00 on the scheduled day, and any
                // time part in ScheduledDate is dropped.
                rreq.ScheduledDate = new DateTime(appointment.ScheduledDate.Year, appointment.ScheduledDate.Month, appointment.ScheduledDate.Day,
                    appointment.ScheduledTime.Hour, appointment.ScheduledTime.Minute, appointment.ScheduledTime.Second);
                rreq.RequestedUserID = appointment.RequestedUserID;
                rreq.NotifyBySMS = false;
                rreq.ReferredBy = 0;
                rreq.SpecialNeeds = null;

                // Writes the service request for a lobby queue; its return value is kept as
                // ticketID and is what the reply sends back.
                ticketID = rservice.WriteRequest(rreq, QueueType.Lobby, true);

                // If RequestID is still 0 after the write, the returned value is used as the
                // request ID.
                if (rreq.RequestID == 0) {
                    rreq.RequestID = ticketID;
                }

                // The reservation, service line, alert and email all need a positive request ID;
                // otherwise only the reply is sent.
                if (rreq.RequestID > 0) {
                    ReservationDS reservation = new ReservationDS();
                    reservation.RequestID = rreq.RequestID;
                    reservation.LocationID = appointment.LocationID;
                    reservation.CustID = rreq.CustomerID;
                    reservation.QueueID = rreq.QueueID;
                    reservation.Status = RequestStatusType.Appointment;
                    reservation.SlotDate = appointment.ScheduledDate;
                    reservation.SlotTime = appointment.ScheduledTime;

                    RReservation rres = new RReservation() {
                        PrimaryConnect = DBFactory.ConnectionString
                    };

                    // The reservation is stored as its own slot date and time rather than the
                    // combined ScheduledDate.
                    rres.WriteReservation(reservation);

                    // Links the request to the chosen service. OtherServiceDesc is stored as the
                    // override text, which for ordinary services is usually empty.
                    ServiceTicketDS serviceTicket = new ServiceTicketDS();
                    serviceTicket.ReqServID = 0;
                    serviceTicket.RequestID = rreq.RequestID;
                    serviceTicket.Ordinal = 0;
                    serviceTicket.TimeStart = new DateTime(1900, 1, 1, 0, 0, 0);
                    serviceTicket.TimeEnd = new DateTime(1900, 1, 1, 0, 0, 0);
                    serviceTicket.ServiceID = appointment.ServiceID;
                    serviceTicket.ServiceDescOvrd = appointment.OtherServiceDesc;

                    rservice.WriteRequestService(serviceTicket);

                    // Only confirmed appointments publish an alert. SendAlert logs its own errors,
                    // so a failed alert does not stop the reply.
                    if (!requiresApproval) {
                        this.SendAlert(-800, appointment.LocationID, rreq.RequestID, "appointment", appointment.CompanyID);
                    }

                    RSystemData rsys = new RSystemData() {
                        PrimaryConnect = DBFactory.ConnectionString
                    };

                    SystemDataModel sysData = rsys.GetSystemData();
                    // Email goes out only when the system setting is on and the request named an
                    // employee; the employee also needs a non-empty address.
                    if (sysData.SendQueueUpdateEmail && appointment.RequestedUserID > 0) {
                        RUser ruser = new RUser() {
                            PrimaryConnect = DBFactory.ConnectionString
                        };

                        UserModel user = ruser.GetUser(appointment.RequestedUserID);
                        if (!String.IsNullOrEmpty(user.Email)) {
                            try {
                                string service = "";
                                // ID -1 is the "Other Service" entry added by GetQueueServices, so
                                // its name comes from the free-text description instead of the
                                // service table.
                                if (appointment.ServiceID == -1) {
                                    service = appointment.OtherServiceDesc;
                                }
                                else {
                                    RService rserv = new RService() {
                                        PrimaryConnect = DBFactory.ConnectionString
                                    };

                                    service = rserv.GetService(appointment.ServiceID).ServiceName;
                                }

                                RLocation rloc = new RLocation() {
                                    PrimaryConnect = DBFactory.ConnectionString
                                };

                                LocationDS location = rloc.GetLocation(appointment.LocationID);

                                string subject = "";

                                //build the appt email body
                                StringBuilder emailMessage = new StringBuilder();
                                // Builds the plain-text body. It is used both as the mail body
                                // and, after encoding, as the calendar event description.
                                emailMessage.AppendLine("A LobbyCentral appointment has been assigned to you.\n");
                                emailMessage.AppendFormat("Name:  {0} {1}\n", appointment.FirstName, appointment.LastName);
                                emailMessage.AppendFormat("Date: {0}\n", appointment.ScheduledDate.ToShortDateString());
                                emailMessage.AppendFormat("Time: {0}\n", appointment.ScheduledTime.ToShortTimeString());
                                emailMessage.AppendFormat("Location:  {0}\n", location.LocationName);
                                emailMessage.AppendFormat("Service: {0}\n", service);
                                emailMessage.AppendFormat("Comments: {0}\n", appointment.Comments);
                                string msgBody = emailMessage.ToString();

                                //replace any new lines with the CRLF encoding characters
                                msgBody = msgBody.Replace(Environment.NewLine, "=0D=0A");

                                // Builds a one-event iCalendar document; its lines are joined with
                                // Environment.NewLine.
                                string content = "BEGIN:VCALENDAR" + Environment.NewLine;
                                content = content + "VERSION:2.0" + Environment.NewLine;
                                content = content + "BEGIN:VEVENT" + Environment.NewLine;
                                // The UID comes from the WriteRequest return value, so repeated
                                // invites for the same request would share an identifier.
                                content = content + "UID:" + ticketID.ToString() + "@lobbycentral" + Environment.NewLine;
                                // The "s" format gives a sortable local time such as
                                // 2000-01-31T14:30:00, with no time zone marker.
                                content = content + "DTSTART:" + rreq.ScheduledDate.ToString("s") + Environment.NewLine;
                                // Every invite is given a fixed length of 60 minutes, whatever the
                                // service.
                                content = content + "DTEND:" + rreq.ScheduledDate.AddMinutes(60).ToString("s") + Environment.NewLine;
                                content = content + "SUMMARY:LobbyCentral Appointment: " + string.Format("{0} {1}", appointment.FirstName, appointment.LastName) + Environment.NewLine;
                                content = content + "LOCATION:" + location.LocationName + Environment.NewLine;
                                content = content + "DESCRIPTION;ENCODING=QUOTED-PRINTABLE:" + msgBody + Environment.NewLine;
                                content = content + "PRIORITY:3" + Environment.NewLine;
                                content = content + "END:VEVENT" + Environment.NewLine;
                                content += "END:VCALENDAR";


                                subject = string.Format("LobbyCentral Appointment:  {0}", appointment.LastName);
                                //send email
                                GalsaRel.Tools.AsyncMailManager mailman = new GalsaRel.Tools.AsyncMailManager();
                                mailman.Recipients = new ArrayList();
                                mailman.Recipients.Add(user.Email);

                                //Create the ICS attachment the the email calendar invite
                                byte[] bytes = System.Text.Encoding.ASCII.GetBytes(content);
                                MemoryStream stream = new MemoryStream(bytes);
                                stream.Write(bytes, 0, bytes.Length);
                                stream.Position = 0;
                                // The attachment name is built from the customer's first and last
                                // name.
                                mailman.Attachments.Add(new System.Net.Mail.Attachment(stream, string.Format("LCAppt_{0}_{1}.ics", appointment.FirstName, appointment.LastName)));

                                mailman.Subject = subject;
                                // The mail body comes from the StringBuilder, so it keeps normal
                                // line breaks rather than the encoded ones in msgBody.
                                mailman.Body = emailMessage.ToString();
                                mailman.FriendlyName = "LobbyCentral Online Appointment";
                                mailman.SendAsHTML = false;

                                // Sending runs on a separate thread, so the reply to the scheduler
                                // does not wait for mail delivery; errors raised on that thread
                                // are not seen by this catch.
                                Thread worker = new Thread(new ThreadStart(mailman.SendMail));
                                mailman.ProcessingThread = worker;

                                worker.Start();
                            }
                            catch (Exception mex) {
                                // A mail failure is only logged; the appointment is already saved
                                // and the reply is still sent.
                                log.Error("Mail error occured while sending the appointment ICS:  " + mex.Message);
                            }
                        }
                    }
                }


                AppointmentResponseObject response = new AppointmentResponseObject();
                response.Error = "";
                response.ErrorValue = 0;

                // The data sent back is the value returned by WriteRequest.
                this.WriteOutput(response, ticketID);

            }
            catch (Exception ex) {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Write the results back to the online scheduler
        /// </summary>
        /// <param name="aro"></param>
        /// <param name="data"></param>
        private void WriteOutput(AppointmentResponseObject aro, object data) {
            try {
                string olsURL = ConfigurationManager.AppSettings["schedulerReplyURL"];

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                OutputObject resp = new OutputObject();
                resp.Response = aro;
                resp.Data = data;
                // The response object and its data are serialized together, so the scheduler
                // receives one JSON string with Response and Data properties.
                string responseObj = serializer.Serialize(resp);

                log.DebugFormat("Posting data to {0}", olsURL);

                using (var client = new HttpClient()) {
                    var values = new Dictionary<string, string> {
                        { "response", responseObj },
                        { "token", tokenOut },
                        { "tranID", this.transactionID.ToString() }
                    };

                    // Reading .Result blocks the calling thread until the POST completes. A
                    // network error is rethrown wrapped, but a non-success status code is only
                    // logged below.
                    var response = client.PostAsync(olsURL, new FormUrlEncodedContent(values)).Result;

                    log.DebugFormat("HttpResponseMessage.StatusCode {0}", response.StatusCode);
                }
            }
            catch (Exception ex) {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Publishes a notification that a request was added at a location. It does not throw:
        /// connection and publish failures are only logged.
        /// </summary>
        private void SendAlert(int queueID, int locationID, int requestID, string action, string companyID) {
            try {
                //Connect to the notification server to publish the alert
                PublisherArgs args = new PublisherArgs() {
                    RequestUrl = string.Format("{0}/request.ashx", ConfigurationManager.AppSettings["notificationServiceURL"])
                };

                Publisher eventPublisher = new Publisher(args);

                SenderDS info = new SenderDS();
                info.QueueID = queueID;
                info.LocationID = locationID;
                info.CustomerName = "";
                info.ReportToName = "";
                info.Counter = "";
                info.RequestID = requestID;
                info.IsReturn = 0;
                info.IsGlobalQueue = 0;

                string channel;
                // Alerts go to a per-location channel; location 12 publishes to "/location12".
                channel = channel = "/location" + locationID;

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                string requestor = serializer.Serialize(info);

                // The sender details are sent as a JSON string; most name fields are left empty
                // and the queue ID comes from the caller.
                Publication qresult = eventPublisher.Publish(channel, requestor);

                if (qresult.Successful == false) {
                    log.Error(qresult.Error);
                }
            }
            catch (Exception ex) {
                //cannot get to websocket server
                log.Error(ex);
            }

        }

        /// <summary>
        /// Returns the time in local time
        /// </summary>
        /// <returns></returns>
        public static DateTime GetLocalDateTime(int locationID) {
            try {
                RLocation rloc = new RLocation() {
                    PrimaryConnect = DBFactory.ConnectionString
                };

                LocationDS location = rloc.GetLocation(locationID);
                String tzname = "";

                // A location without a zone ID falls back to the Windows zone "Eastern Standard
                // Time".
                if ("".Equals(location.TimezoneID) || location.TimezoneID == null) {
                    tzname = "Eastern Standard Time";
                }
                else {
                    tzname = location.TimezoneID;
                }

                // An ID not found on the machine makes FindSystemTimeZoneById throw, and the error
                // is rethrown wrapped with its stack trace.
                return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById(tzname));
            }
            catch (Exception ex) {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                       MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
    }
}
