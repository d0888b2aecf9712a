/*
 * Runs an appointment broker that listens on a WebSync channel, answers requests from a scheduling
 * front end and posts each answer back over HTTP. InitializeServer must run first, because it sets
 * the static DBFactory connection string that every data call here reads. BeginMonitoringService
 * then connects, subscribes to a channel named after the system's OLS token, and hands each
 * non-empty JSON message to ProcessIncomingMessage. That method parses an ampersand-separated
 * name=value payload, keeps the token and request ID in instance fields, and dispatches on the
 * action to a retrieval or write helper. Each helper ends by calling WriteOutput, which reads
 * those two fields to tag the reply. Writing an appointment also creates or reuses a customer,
 * records a reservation and a service line, and may publish a location alert and mail an ICS
 * invite to the requested employee.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Mail;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

using log4net;
using FM.WebSync.Core;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using GalsaRel.Tools;


namespace ApptBrokerService
{
    /// <summary>
    /// Replies depend on instance fields set for each message, so if two messages were processed at
    /// once on one instance, the later one would overwrite the token and transaction ID that the
    /// earlier reply sends.
    /// </summary>
    public class BrokerProcessing
    {
        /// <summary>
        /// Logger named after this class, used for connection progress, incoming payloads and
        /// errors that are logged instead of rethrown.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static, so one WebSync connection is shared by every instance; it is assigned in
        /// BeginMonitoringService and used again inside its connect callback to subscribe.
        /// </summary>
        private static Client syncClient { get; set; }
        /// <summary>
        /// RequestID of the message being handled, set by ProcessIncomingMessage and posted back as
        /// tranID by WriteOutput so the reply can be matched to its request.
        /// </summary>
        private int transactionID;
        /// <summary>
        /// OLS token read from system data for each message and posted by WriteOutput as the token
        /// field; it stays empty until the first message has been processed.
        /// </summary>
        private string tokenOut = "";

        #region Public methods

        /// <summary>
        /// Start the Server
        /// </summary>
        /// <returns>True if successful</returns>
        public bool InitializeServer()
        {
            // Only ever returned as true, because any failure below is rethrown; callers see an
            // exception rather than false.
            bool retVal = false;

            try
            {
                //Determine our database server 
                string dbServer = System.Configuration.ConfigurationManager.AppSettings["dbServer"];
                // A missing setting comes back from AppSettings as null and formats as empty text
                // in the connection string, so nothing fails here; the error appears only at the
                // first database call.
                string dbName = System.Configuration.ConfigurationManager.AppSettings["dbName"];
                string dbUsername = System.Configuration.ConfigurationManager.AppSettings["dbUsername"];
                string dbPassword = System.Configuration.ConfigurationManager.AppSettings["dbPassword"];

                log.Debug(string.Format("Connect to {0} on server {1}", dbName, dbServer));

                string assemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

                log.Debug(string.Format("Appointent Broker Server ver {0}", assemblyVersion));

                string executablePath = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

                //Setup the connection string for the database
                DBFactory.ConnectionString = string.Format("Data Source={0};trusted_connection=false;database={1};UID={2};PWD={3}", dbServer, dbName, dbUsername, dbPassword);
                // The static connection string just set is copied into PrimaryConnect by every
                // data access object in this class, so all database work depends on this method
                // having run first.
                retVal = true;
            }
            catch (Exception ex)
            {
                // Wraps the error as type, method and message, for example
                // "ApptBrokerService.BrokerProcessing.InitializeServer: <message>"; only the
                // message text is carried over, not the inner exception. The other helpers use the
                // same pattern.
                throw (new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message)));
            }//End Try-Catch

            return retVal;
        }


        /// <summary>
        /// Begin monitoring for system notifications
        /// </summary>
        public void BeginMonitoringService()
        {

            try
            {
                // The request URL is the message server base address with /request.ashx appended.
                ClientArgs args = new ClientArgs();

                args.RequestUrl = string.Format("{0}/request.ashx", "https://msgserver.example");

                // Replacing the static client means that calling this method again drops the
                // reference to any earlier client.
                syncClient = new Client(args);
                log.DebugFormat("Connecting WebSync server {0}", args.RequestUrl);
                // StayConnected asks the client to keep the connection up; the subscription is
                // made only inside OnSuccess, so no channel is listened to until a connect
                // succeeds.
                syncClient.Connect(new ConnectArgs
                {
                    StayConnected = true,
                    OnSuccess = delegate (ConnectSuccessArgs success_args)
                    {
                        log.Debug("Connected to websync server");

                        // The channel name is the OLS token read fresh from system data on each
                        // successful connect; for example, token "abc" gives channel "/abc". The
                        // same token is sent back with every reply.
                        RSystemData system = new RSystemData();
                        system.PrimaryConnect = DBFactory.ConnectionString;
                        SystemDataModel appSystemData = system.GetSystemData();
                        string apptToken = appSystemData.OLSToken;

                        syncClient.Subscribe(new SubscribeArgs
                        {
                            Channel = string.Format("/{0}", apptToken),
                            OnReceive = delegate (ReceiveArgs args_inbound)
                            {
                                // Empty or null payloads are logged and dropped without any reply
                                // to the sender.
                                if (!string.IsNullOrEmpty(args_inbound.DataJson))
                                {
                                    try
                                    {
                                        // Process the message from the agent server
                                        // We have to have data
                                        ProcessIncomingMessage(args_inbound.DataJson);
                                    }
                                    catch (Exception x)
                                    {
                                        // Errors are logged so that one bad message does not stop
                                        // the subscription from handling the next one.
                                        log.Error(x);
                                    }
                                }
                                else
                                {
                                    log.Debug("Incoming message contained no data");
                                }
                            },
                            OnSuccess = delegate (SubscribeSuccessArgs args_success)
                            {
                                log.DebugFormat("Listening on channel {0}", args_success.Channel);
                            }
                        });
                    },
                    OnFailure = delegate (ConnectFailureArgs failed_args)
                    {
                        string errMsg = "Could not connect to appointment broker message server";
                        throw (new Exception(errMsg));
                    }
                });
            }
            catch (Exception ex)
            {
                throw (new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message)));
            }
        }

        /// <summary>
        /// Receive Incoming Messages
        /// </summary>
        /// <param name="data"></param>
        public void ProcessIncomingMessage(string data)
        {
            // Every exception from parsing or dispatch, including those rethrown by the helpers,
            // ends in the catch below and is only logged, so a request that fails before
            // WriteOutput is reached gets no reply.
            try
            {
                log.DebugFormat("Incoming message received:  {0}", data);

                JavaScriptSerializer js = new JavaScriptSerializer();
                string action = "";
                string tokenID = "";
                int locID = 0;
                int queueID = 0;
                // Default date used when the payload has no sdate pair.
                DateTime sdate = new DateTime(1900, 1, 1);
                RSystemData rSystem = new RSystemData();
                rSystem.PrimaryConnect = DBFactory.ConnectionString;
                // The token is fetched from the database on every message and stored in tokenOut
                // before dispatch, so replies carry it even from helpers that never receive it as
                // a parameter.
                tokenID = rSystem.GetSystemData().OLSToken;
                tokenOut = tokenID;

                //Deserialize the incoming messages
                BrokerDS broker = js.Deserialize<BrokerDS>(data);
                // RequestID from the deserialized envelope becomes the transaction ID that
                // WriteOutput echoes back.
                transactionID = broker.RequestID;

                // Apart from RequestID, only DataOut is read from the envelope; an empty or
                // missing DataOut ends processing without a reply.
                if (!string.IsNullOrEmpty(broker.DataOut))
                {
                    // DataOut is an ampersand-joined list of name=value pairs; for example,
                    // "action=getQueueServices&locID=3" sets action to getQueueServices and locID
                    // to 3. Values are used as written, without URL decoding.
                    string[] nameValues = broker.DataOut.Split('&');
                    foreach (string nv in nameValues)
                    {
                        // A recognised name with no '=' throws at items[1], while unlisted names
                        // are skipped; for write actions the same array is also passed whole to
                        // GetAppointmentParameters.
                        string[] items = nv.Split('=');
                        switch (items[0])
                        {
                            case "action":
                                action = items[1];
                                break;
                            case "subscriberID":
                                string subscriberID = items[1];
                                break;
                            case "locID":
                                // Convert.ToInt32 throws on non-numeric text, which aborts the
                                // whole message.
                                locID = Convert.ToInt32(items[1]);
                                break;
                            case "queueID":
                                queueID = Convert.ToInt32(items[1]);
                                break;
                            case "sdate":
                                // Convert.ToDateTime reads the text using the current culture's
                                // date rules.
                                sdate = Convert.ToDateTime(items[1]);
                                break;
                        }
                    }

                    // A payload without an action pair is parsed but nothing is sent back.
                    if (!string.IsNullOrEmpty(action))
                    {
                        log.DebugFormat("Action is {0}", action);
                        // An action not listed below falls through without a reply.
                        switch (action)
                        {
                            case "deleteAppointment":
                                break;
                            // A ping replies with an empty error, ErrorValue 0 and the value true
                            // as its data.
                            case "ping":
                                //Always respond to ping requests
                                AppointmentResponseObject cr = new AppointmentResponseObject();
                                cr.Error = "";
                                cr.ErrorValue = 0;
                                WriteOutput(cr, true);
                                break;
                            case "getLocations":
                                GetLocations();
                                break;
                            // getQueueServices uses locID, getEmployees uses queueID and
                            // getSlotsForDay uses locID, queueID and sdate; any pair that was not
                            // sent leaves its value at 0 or at the 1900 default date.
                            case "getQueueServices":
                                GetQueueServices(locID);
                                break;
                            case "getEmployees":
                                GetUsers(queueID);
                                break;
                            case "getSlotsForDay":
                                GetReservations(locID, queueID, sdate);
                                break;
                            case "writeAppointment":
                            case "writeAppointmentPending":  //Write the appointment.  If the queue requires a reservation it will be pending
                                                             //If it doesn't it will be a regular reservation
                                AppointmentObj ao = GetAppointmentParameters(nameValues);
                                if (ao != null)
                                {
                                    // writeAppointment stores the request as Appointment, while
                                    // writeAppointmentPending passes true, which stores it as
                                    // Pending and skips the location alert.
                                    if (action.Equals("writeAppointment"))
                                    {
                                        WriteAppointment(ao, false);
                                    }
                                    else
                                    {
                                        WriteAppointment(ao, true);
                                    }
                                }

                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged only, with no reply to the sender.
                log.Error(ex);
            }
        }
        #endregion

        #region Data Retrieval
        /// <summary>
        /// Retireve active locations
        /// </summary>
        /// <returns></returns>
        private void GetLocations()
        {
            try
            {
                List<LobbyCentralLocation> locations = new List<LobbyCentralLocation>();
                RLocation rl = new RLocation();
                rl.PrimaryConnect = DBFactory.ConnectionString;
                DataView dv = rl.GetLocations().DefaultView;
                // Only rows with status 1 are returned, each reduced to an ID and a name.
                dv.RowFilter = "status=1";
                foreach (DataRowView drv in dv)
                {
                    LobbyCentralLocation lc = new LobbyCentralLocation();
                    lc.LocationID = Convert.ToInt32(drv["locationID"]);
                    lc.LocationName = drv["locationName"].ToString();
                    locations.Add(lc);
                }

                AppointmentResponseObject cr = new AppointmentResponseObject();
                cr.Error = "";
                cr.ErrorValue = 0;

                // The list becomes the reply data; an empty list is still sent when no location
                // passes the filter.
                WriteOutput(cr, locations);
            }
            catch (Exception ex)
            {
                // Unlike most helpers, this wrapper also appends the original stack trace to the
                // message text.
                throw (new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace)));
            }
        }


        /// <summary>
        /// Get queue users
        /// </summary>
        /// <param name="queueID"></param>
        /// <returns></returns>
        private void GetUsers(int queueID)
        {
            try
            {
                List<Employee> users = new List<Employee>();
                RLMQueue lmq = new RLMQueue();
                lmq.PrimaryConnect = DBFactory.ConnectionString;
                DataView dv = lmq.GetQueueMembers(queueID).DefaultView;
                // Employees are sorted by first name, then last name, before the list is built.
                dv.Sort = "firstName, lastName";
                dv.RowFilter = "status = 1 AND userLevel = 1 OR userLevel = 2";
                foreach (DataRowView drv in dv)
                {
                    Employee u = new Employee();
                    u.UserID = Convert.ToInt32(drv["userID"]);
                    // FullName joins first and last name with a space; a null column formats as
                    // empty text, so a row with no last name gives the first name followed by a
                    // trailing space.
                    u.FullName = string.Format("{0} {1}", drv["firstName"], drv["lastName"]);
                    users.Add(u);
                }

                AppointmentResponseObject cr = new AppointmentResponseObject();
                cr.Error = "";
                cr.ErrorValue = 0;

                WriteOutput(cr, users);
            }
            catch (Exception ex)
            {
                throw (new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message)));
            }
        }

        /// <summary>
        /// Super class all lists sub queues
        /// </summary>
        /// <returns></returns>
        private void GetQueueServices(int locationID)
        {
            try
            {
                List<LCQueue> queueServices = new List<LCQueue>();
                RService rs = new RService();
                rs.PrimaryConnect = DBFactory.ConnectionString;
                DataView dv = rs.GetServicesByLocation(locationID, true).DefaultView;
                // Only active services in active queues whose queueType is 0 are listed.
                dv.RowFilter = "status=1 AND queueStatus=1 AND queueType = 0";
                // Sorting by queue name, then service name, keeps each queue's services next to
                // each other; the grouping loop below relies on this and starts a new group
                // whenever queueName differs from the previous row.
                dv.Sort = "queueName, serviceName";

                // currentQueue starts empty, so the first row opens a group without closing an
                // earlier one.
                string currentQueue = "";
                LCQueue q = null;
                LCService s = null;
                foreach (DataRowView drv in dv)
                {
                    s = new LCService();
                    // A new queue name closes the previous queue by appending an Other Service
                    // entry and adding the queue to the result, then opens a new queue from this
                    // row.
                    if (!drv["queueName"].ToString().Equals(currentQueue))
                    {
                        if (!string.IsNullOrEmpty(currentQueue))
                        {
                            //Add the "Other option"
                            s.ServiceID = -1;
                            // ServiceID -1 marks the free-text option; WriteAppointment checks for
                            // -1 to use the caller's description instead of a stored service name.
                            s.ServiceName = "Other Service";
                            s.ServiceStatus = 1;
                            q.Services.Add(s);
                            queueServices.Add(q);
                        }
                        q = new LCQueue();
                        q.QueueID = Convert.ToInt32(drv["queueID"]);
                        q.QueueName = drv["queueName"].ToString();
                        q.QueueStatus = Convert.ToInt32(drv["queueStatus"]);
                        q.Services = new List<LCService>();
                        s.ServiceID = Convert.ToInt32(drv["serviceID"]);
                        s.ServiceName = drv["serviceName"].ToString();
                        s.ServiceStatus = Convert.ToInt32(drv["status"]);
                        q.Services.Add(s);
                        currentQueue = drv["queueName"].ToString();
                    }
                    else
                    {
                        s.ServiceID = Convert.ToInt32(drv["serviceID"]);
                        s.ServiceName = drv["serviceName"].ToString();
                        s.ServiceStatus = Convert.ToInt32(drv["status"]);
                        q.Services.Add(s);
                    }
                    int queueID = Convert.ToInt32(drv["queueID"]);
                }

                // The loop closes a queue only when the next one starts, so the last queue is
                // finished here; with no rows, q stays null and an empty list is sent.
                if (q != null)
                {
                    //Add the "Other option"
                    s = new LCService();
                    s.ServiceID = -1;
                    s.ServiceName = "Other Service";
                    s.ServiceStatus = 1;
                    q.Services.Add(s);
                    queueServices.Add(q);
                }
                //else no queue / service data

                AppointmentResponseObject cr = new AppointmentResponseObject();
                cr.Error = "";
                cr.ErrorValue = 0;

                WriteOutput(cr, queueServices);
            }
            catch (Exception ex)
            {
                throw (new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message)));
            }
        }

        /// <summary>
        /// Retrieve slots for availability
        /// </summary>
        /// <param name="locationID"></param>
        /// <param name="queueID"></param>
        /// <param name="scheduledDate"></param>
        /// <returns></returns>
        private void GetReservations(int locationID, int queueID, DateTime scheduledDate)
        {
            try
            {
                RReservation rReserve = new RReservation();
                rReserve.PrimaryConnect = DBFactory.ConnectionString;

                LCReservations lcr = new LCReservations();

                // Reservations for the date and location are fetched for all queues and then
                // narrowed to the requested queue by the row filter.
                DataView dv = rReserve.GetReservations(scheduledDate, locationID).DefaultView;
                // Sorting by slotTime puts ReservedTimes in time order.
                dv.Sort = "slotTime";
                dv.RowFilter = string.Format("queueID = {0}", queueID);

                // Blackouts are not filtered by queue, so every blackout at the location for that
                // date is returned, ordered by start time.
                DataView blackouts = rReserve.GetBlackoutTimes(scheduledDate, locationID).DefaultView;
                blackouts.Sort = "startTime";

                RLocation rl = new RLocation();
                rl.PrimaryConnect = DBFactory.ConnectionString;
                LocationDS location = rl.GetLocation(locationID);
                // Offset and time zone ID come from the location record and are returned alongside
                // the taken slots.
                lcr.TimeZoneOffset = location.Timezone;
                lcr.TimeZoneID = location.TimezoneID;

                lcr.ReservedTimes = new List<string>();

                foreach (DataRowView drv in dv)
                {
                    // Each slot is sent as the column value's ToString text, so its format follows
                    // the column's data type and the current culture.
                    lcr.ReservedTimes.Add(drv["slotTime"].ToString());
                }

                lcr.BlackOutDates = new List<BlackOutDateDS>();

                foreach (DataRowView drv in blackouts)
                {
                    BlackOutDateDS bds = new BlackOutDateDS();
                    bds.StartTime = Convert.ToDateTime(drv["startTime"]);
                    bds.Duration = Convert.ToInt32(drv["duration"]);
                    lcr.BlackOutDates.Add(bds);
                }

                AppointmentResponseObject cr = new AppointmentResponseObject();
                cr.Error = "";
                cr.ErrorValue = 0;

                WriteOutput(cr, lcr);
            }
            catch (Exception ex)
            {
                throw (new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message)));
            }
        }
        #endregion

        /// <summary>
        /// Parse out the request data
        /// </summary>
        /// <param name="nameValues"></param>
        /// <returns></returns>
        private AppointmentObj GetAppointmentParameters(string[] nameValues)
        {
            try
            {
                AppointmentObj ao = new AppointmentObj();
                // OtherServiceDesc defaults to empty, so the service line gets an empty override
                // when no serviecDesc pair is sent.
                ao.OtherServiceDesc = "";
                //Start getting the name value pairs
                foreach (string nv in nameValues)
                {
                    string[] items = nv.Split('=');
                    string lastValue = "";
                    // A pair with no '=' or with more than one '=' leaves lastValue empty; for
                    // example, "comments=a=b" stores an empty comment. Numeric and date fields
                    // then fail on the empty text, and the exception aborts the write.
                    if (items.Length == 2)
                    {
                        lastValue = items[1].Trim();
                    }
                    // Pairs not listed here, such as action, are ignored; fields that are never
                    // sent keep whatever default AppointmentObj gives them.
                    switch (items[0])
                    {
                        case "locID":
                            ao.LocationID = Convert.ToInt32(lastValue);
                            break;
                        case "queueID":
                            ao.QueueID = Convert.ToInt32(lastValue);
                            break;
                        case "serviceID":
                            ao.ServiceID = Convert.ToInt32(lastValue);
                            break;
                        case "serviecDesc":
                            ao.OtherServiceDesc = lastValue;
                            break;
                        case "firstName":
                            ao.FirstName = lastValue;
                            break;
                        case "lastName":
                            ao.LastName = lastValue;
                            break;
                        case "email":
                            ao.Email = lastValue;
                            break;
                        case "phone":
                            ao.Phone = lastValue;
                            break;
                        case "comments":
                            ao.Comments = lastValue;
                            break;
                        case "schedDate":
                            ao.ScheduledDate = Convert.ToDateTime(lastValue);
                            break;
                        case "schedTime":
                            // Only the time part of schedTime is used later; WriteAppointment
                            // combines it with the date part of schedDate.
                            ao.ScheduledTime = Convert.ToDateTime(lastValue);
                            break;
                        case "requestedUserID":
                            ao.RequestedUserID = Convert.ToInt32(lastValue);
                            break;
                    }
                }
                return ao;
            }
            catch (Exception ex)
            {
                throw (new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message)));
            }
        }

        /// <summary>
        /// Write and appointment from the DirectRequest
        /// </summary>
        /// <param name="nameValues"></param>
        /// <returns></returns>
        private void WriteAppointment(AppointmentObj appointment, bool requiresApproval)
        {
            // Declared outside the try, so the ID returned by WriteRequest is what the reply and
            // the ICS UID carry.
            int requestID = 0;
            try
            {
                int customerID = 0;
                RCustomer rc = new RCustomer();
                rc.PrimaryConnect = DBFactory.ConnectionString;
                // Customers are matched only on first and last name among active customers;
                // exactly one match reuses that customer, while no match or several matches create
                // a new one.
                DataView dv = rc.FindCustomers(appointment.FirstName, appointment.LastName, "", "", CustomerStatus.Active).Tables[0].DefaultView;
                if (dv.Count == 1)
                {
                    customerID = Convert.ToInt32(dv[0]["customerID"]);
                }


                int sequence = 0;
                int ticket = 0;
                // The request is recorded as created by the fixed user ID -102.
                int createdBy = -102;
                CustomerDS customer = null;

                if (customerID == 0)
                {
                    customer = new CustomerDS();
                    customer.FirstName = appointment.FirstName;
                    customer.LastName = appointment.LastName;
                    // Fields not carried by the request are written as empty text, with a birth
                    // date in 1900.
                    customer.DateOfBirth = new DateTime(1900, 1, 1);
                    customer.SocialSecurityNumber = "";
                    customer.MiddleName = "";
                    customer.Email = appointment.Email;
                    customer.Address = "";
                    customer.City = "";
                    customer.State = "";
                    customer.Postal = "";
                    customer.Phone = appointment.Phone;
                    customer.Country = "";
                    customer.Mobile = "";
                    customer.InternalCustomerID = "";
                    customer.ScanID = "";
                    // WriteCustomer returns the new customer's ID, which ties the request below to
                    // that customer.
                    customerID = rc.WriteCustomer(customer);
                }
                else
                {
                    customer = rc.GetCustomer(customerID);
                }


                //Build the request
                RServiceRequest rsreq = new RServiceRequest();
                rsreq.PrimaryConnect = DBFactory.ConnectionString;
                ServiceRequestDS serviceRequest = new ServiceRequestDS();
                serviceRequest.CustomerID = customerID;
                // DateCreated is the current time in the location's time zone rather than the
                // server's.
                serviceRequest.DateCreated = GetLocalDateTime(appointment.LocationID);
                serviceRequest.CreatedBy = createdBy;
                serviceRequest.TimeIn = new DateTime(1900, 1, 1);
                serviceRequest.OriginatingRequestID = 0;
                serviceRequest.CounterID = 0;
                // sequence and ticket stay 0, so TicketNumber is (0 % 100) + 1 = 1 and AccountID
                // is 0 for every appointment written here.
                serviceRequest.TicketNumber = ((ticket % 100) + 1);
                serviceRequest.AccountID = sequence;
                // requiresApproval true stores the request as Pending; false stores it as
                // Appointment.
                if (requiresApproval)
                {
                    serviceRequest.Status = RequestStatusType.Pending;
                }
                else
                {
                    serviceRequest.Status = RequestStatusType.Appointment;
                }
                serviceRequest.QueueID = appointment.QueueID;
                serviceRequest.Note = appointment.Comments;
                // Joins the date part of ScheduledDate with the time of ScheduledTime. For example,
                // a scheduled day with 14:30:00 as the time gives that day at 14:30:00.
                serviceRequest.ScheduledDate = new DateTime(appointment.ScheduledDate.Year, appointment.ScheduledDate.Month, appointment.ScheduledDate.Day, appointment.ScheduledTime.Hour, appointment.ScheduledTime.Minute, appointment.ScheduledTime.Second);
                serviceRequest.RequestedUserID = appointment.RequestedUserID;
                serviceRequest.NotifyBySMS = false;
                serviceRequest.ReferredBy = 0;
                serviceRequest.SpecialNeeds = null;

                //Visit the queue and write the requst
                requestID = rsreq.WriteRequest(serviceRequest, QueueType.Lobby, true);
                // If WriteRequest leaves RequestID at 0 on the object, the returned ID is copied
                // in, so the later steps read one ID either way.
                if (serviceRequest.RequestID == 0)
                {
                    serviceRequest.RequestID = requestID;
                }

                // An ID of zero or less skips the reservation, service line, alert and mail, but a
                // reply is still sent with that ID.
                if (serviceRequest.RequestID > 0)
                {
                    //Write a reservation
                    ReservationDS reservation = new ReservationDS();
                    reservation.RequestID = serviceRequest.RequestID;
                    reservation.LocationID = appointment.LocationID;
                    reservation.CustID = serviceRequest.CustomerID;
                    reservation.QueueID = serviceRequest.QueueID;
                    // The reservation is always stored as Appointment, even when the request itself is Pending.
                    reservation.Status = RequestStatusType.Appointment;
                    // SlotDate and SlotTime are stored as given, separately from the combined
                    // ScheduledDate on the request.
                    reservation.SlotDate = appointment.ScheduledDate;
                    reservation.SlotTime = appointment.ScheduledTime;
                    RReservation rr = new RReservation();
                    rr.PrimaryConnect = DBFactory.ConnectionString;
                    rr.WriteReservation(reservation);

                    //Write the service
                    ServiceTicketDS ticketDS = new ServiceTicketDS();
                    ticketDS.ReqServID = 0;
                    ticketDS.RequestID = serviceRequest.RequestID;
                    ticketDS.Ordinal = 0;
                    ticketDS.TimeStart = new DateTime(1900, 1, 1, 0, 0, 0);
                    ticketDS.TimeEnd = new DateTime(1900, 1, 1, 0, 0, 0);
                    // One service line is written for the request with the chosen service ID and,
                    // for the -1 Other Service choice, the caller's free-text description.
                    ticketDS.ServiceID = appointment.ServiceID;
                    ticketDS.ServiceDescOvrd = appointment.OtherServiceDesc;
                    rsreq.WriteRequestService(ticketDS);

                    // Pending appointments publish no alert; the -800 first argument goes into the
                    // alert's QueueID field.
                    if (!requiresApproval)
                    {
                        //Send an alert that someone new is waiting
                        SendAlert(-800, appointment.LocationID, serviceRequest.RequestID, "appointment", appointment.CompanyID);
                    }

                    //Check to see if we should send email to requestor
                    RSystemData system = new RSystemData();
                    system.PrimaryConnect = DBFactory.ConnectionString;
                    SystemDataModel systemData = system.GetSystemData();

                    // Mail is sent only when system data enables queue update email and the
                    // appointment names an employee; that employee must also have an email
                    // address.
                    if (systemData.SendQueueUpdateEmail && appointment.RequestedUserID > 0)
                    {
                        RUser ru = new RUser();
                        ru.PrimaryConnect = DBFactory.ConnectionString;
                        UserModel rUser = ru.GetUser(appointment.RequestedUserID);

                        if (!string.IsNullOrEmpty(rUser.Email))
                        {
                            // Mail-building errors are logged and swallowed, so the appointment is
                            // still confirmed to the caller.
                            try
                            {
                                //Write the ICS file
                                string service = "";
                                // -1 is the Other Service choice, whose name is the caller's
                                // description rather than a stored service.
                                if (appointment.ServiceID == -1)
                                {
                                    service = appointment.OtherServiceDesc;
                                }
                                else
                                {
                                    RService rs = new RService();
                                    rs.PrimaryConnect = DBFactory.ConnectionString;
                                    service = rs.GetService(appointment.ServiceID).ServiceName;
                                }
                                RLocation loc = new RLocation();
                                loc.PrimaryConnect = DBFactory.ConnectionString;
                                LocationDS lds = loc.GetLocation(appointment.LocationID);

                                string subject = "";
                                StringBuilder sb = new StringBuilder();
                                sb.AppendLine("A LobbyCentral appointment has been assigned to you.\n");
                                sb.AppendFormat("Name:  {0} {1}\n", appointment.FirstName, appointment.LastName);
                                sb.AppendFormat("Date: {0}\n", appointment.ScheduledDate.ToShortDateString());
                                sb.AppendFormat("Time: {0}\n", appointment.ScheduledTime.ToShortTimeString());
                                sb.AppendFormat("Location:  {0}\n", lds.LocationName);
                                sb.AppendFormat("Service: {0}\n", service);
                                sb.AppendFormat("Comments: {0}\n", appointment.Comments);

                                string emailBody = sb.ToString();
                                // Each Environment.NewLine, which AppendLine writes, becomes the
                                // quoted-printable CR LF escape so the DESCRIPTION value stays on
                                // one line of the calendar file; the plain mail body below uses
                                // the unconverted builder text.
                                emailBody = emailBody.Replace(Environment.NewLine, "=0D=0A");

                                // The attachment is a calendar with one event whose UID is built
                                // from requestID, for example "42@lobbycentral".
                                string attachmentBody = "BEGIN:VCALENDAR" + Environment.NewLine;
                                attachmentBody += "VERSION:2.0" + Environment.NewLine;
                                attachmentBody += "BEGIN:VEVENT" + Environment.NewLine;
                                attachmentBody += "UID:" + string.Format("{0}@lobbycentral", requestID) + Environment.NewLine;
                                // ToString("s") gives the yyyy-MM-ddTHH:mm:ss form with no zone;
                                // the event always lasts 60 minutes, so a 14:30:00 start ends at
                                // 15:30:00.
                                attachmentBody += "DTSTART:" + serviceRequest.ScheduledDate.ToString("s") + Environment.NewLine;
                                attachmentBody += "DTEND:" + serviceRequest.ScheduledDate.AddMinutes(60d).ToString("s") + Environment.NewLine;
                                attachmentBody += "SUMMARY:LobbyCentral Appointment: " + string.Format("{0} {1}", appointment.FirstName, appointment.LastName) + Environment.NewLine;
                                attachmentBody += "LOCATION:" + lds.LocationName + Environment.NewLine;
                                attachmentBody += "DESCRIPTION;ENCODING=QUOTED-PRINTABLE:" + emailBody + Environment.NewLine;
                                attachmentBody += "PRIORITY:3" + Environment.NewLine;
                                attachmentBody += "END:VEVENT" + Environment.NewLine;
                                attachmentBody += "END:VCALENDAR";

                                subject = string.Format("LobbyCentral Appointment:  {0}", appointment.LastName);

                                AsyncMailManager a = new AsyncMailManager();
                                a.Recipients = new System.Collections.ArrayList();
                                a.Recipients.Add(rUser.Email);

                                // The calendar text is encoded as ASCII, so any non-ASCII
                                // character in names, comments or the location becomes '?'.
                                Byte[] attachmentBytes = System.Text.Encoding.ASCII.GetBytes(attachmentBody);
                                MemoryStream attachmentStream = new System.IO.MemoryStream(attachmentBytes);
                                attachmentStream.Write(attachmentBytes, 0, attachmentBytes.Length);
                                // Position is reset to 0 so that the attachment is read from the
                                // start of the stream.
                                attachmentStream.Position = 0;
                                // The attachment file name is built from the customer's first and
                                // last names, as LCAppt_First_Last.ics.
                                a.Attachments.Add(new System.Net.Mail.Attachment(attachmentStream, string.Format("LCAppt_{0}_{1}.ics", appointment.FirstName, appointment.LastName)));
                                a.Subject = subject;
                                a.Body = sb.ToString();
                                a.FriendlyName = "LobbyCentral Online Appointment";
                                a.SendAsHTML = false;

                                // Sending runs on a separate thread, so this method does not wait
                                // for the mail, and errors raised inside SendMail are not caught
                                // by the handler here.
                                Thread t = new Thread(a.SendMail);
                                a.ProcessingThread = t;
                                t.Start();
                            }
                            catch (Exception ex)
                            {
                                log.Error("Mail error occured while sending the appointment ICS:  " + ex.Message);
                            }
                        }
                    }

                }

                AppointmentResponseObject cr = new AppointmentResponseObject();
                cr.Error = "";
                cr.ErrorValue = 0;

                // The reply data is the request ID from WriteRequest, posted whether or not the
                // follow-up writes ran.
                WriteOutput(cr, requestID);
            }
            catch (Exception ex)
            {
                throw (new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message)));
            }
        }

        /// <summary>
        /// Serialize the object and write it out to the message router
        /// </summary>
        /// <param name="streamResponse"></param>
        private void WriteOutput(AppointmentResponseObject aro, object data)
        {
            try
            {
                //Serialize a function call
                JavaScriptSerializer js = new JavaScriptSerializer();
                // The reply envelope pairs the status object with the action's data, such as a
                // list of locations, a reservation summary or a request ID, and is serialized to
                // JSON.
                OutputObject oj = new OutputObject();
                oj.Response = aro;
                oj.Data = data;
                string reply = js.Serialize(oj);

                string url = "https://schedule.example/handlers/Op2CloudBroker.ashx?version=2";

                // A new HttpClient is created and disposed for each reply.
                using (var client = new HttpClient())
                {
                    // The form fields are response for the JSON, token for the OLS token and
                    // tranID for the request ID; the last two come from the instance fields set by
                    // ProcessIncomingMessage.
                    var values = new Dictionary<string, string>
                                {
                                    { "response", reply },
                                    { "token", tokenOut },
                                    { "tranID", transactionID.ToString() }
                                    };

                    var content = new FormUrlEncodedContent(values);

                    // .Result blocks this thread until the POST completes, and a failure to send
                    // surfaces as an exception that is wrapped below.
                    var response = client.PostAsync(url, content).Result;
                }


            }
            catch (Exception ex)
            {
                throw (new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message)));
            }
        }

        /// <summary>
        /// Send a notification alert
        /// </summary>
        /// <param name="queueID"></param>
        /// <param name="locationID"></param>
        /// <param name="requestID"></param>
        private void SendAlert(int queueID, int locationID, int requestID, string action, string companyID)
        {
            try
            {
                //Connect t the web sync service
                PublisherArgs args = new PublisherArgs();
                args.RequestUrl = string.Format("{0}/request.ashx", System.Configuration.ConfigurationManager.AppSettings["notificationServiceURL"]);
                var publisher = new Publisher(args);
                // The name, report-to and counter fields are sent empty, and the return and
                // global-queue flags are 0.
                SenderDS sds = new SenderDS();
                sds.QueueID = queueID;
                sds.LocationID = locationID;
                sds.CustomerName = "";
                sds.ReportToName = "";
                sds.Counter = "";
                sds.RequestID = requestID;
                sds.IsReturn = 0;
                sds.IsGlobalQueue = 0;
                string channel;

                // Alerts go to a per-location channel; for example, location 5 gives /location5.
                channel = string.Format("/location{0}", locationID);
                JavaScriptSerializer j = new JavaScriptSerializer();
                string message = j.Serialize(sds);
                Publication result = publisher.Publish(channel, message);
                // A failed publication is logged and not retried; since the catch below only logs,
                // alert errors never reach WriteAppointment.
                if (result.Successful == false)
                {
                    log.Error(result.Error);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

        }

        /// <summary>
        /// Get the local time based on location's time zone
        /// </summary>
        /// <param name="locationID"></param>
        /// <returns></returns>
        public static DateTime GetLocalDateTime(int locationID)
        {
            try
            {
                DateTime localDateTimeNow = DateTime.Now;
                RLocation rl = new RLocation();
                rl.PrimaryConnect = DBFactory.ConnectionString;
                LocationDS location = rl.GetLocation(locationID);
                string timezoneOffset = "";
                // An empty or null TimezoneID falls back to Eastern Standard Time, a Windows time
                // zone ID.
                if ("".Equals(location.TimezoneID) || location.TimezoneID == null)
                {//No timezone has been set so we might not know a timezone or we know the time zone by offset
                    timezoneOffset = "Eastern Standard Time";
                }
                else
                {
                    timezoneOffset = location.TimezoneID;
                }
                // Converts the current UTC time into the chosen zone; an unknown ID makes
                // FindSystemTimeZoneById throw, and that error is rethrown with its stack trace.
                return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById(timezoneOffset));
            }
            catch (Exception ex)
            {
                throw (new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace)));
            }
        }
    }
}
