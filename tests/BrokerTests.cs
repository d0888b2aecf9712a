/*
 * Drives the appointment broker end to end. Each test builds locations, queues, services and users
 * in the database, passes a JSON request to ProcessIncomingMessage, and checks the reply the
 * broker posts back as a URL-encoded form to a local HttpListener. Ask ties each request ID to its
 * reply and checks the token and the empty error. Message calls the message server over HTTP for
 * connect, subscribe, publish and poll, and Mailbox plays a minimal SMTP server to catch an
 * appointment's mail. Each listening helper must start before the call that causes the reply or
 * mail.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Configuration;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using ApptBrokerService;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using Xunit;

#pragma warning disable 612 // RSystemData.GetSystemData is marked obsolete; the broker calls it too

namespace LobbyCentral.Tests
{
    /// <summary>
    /// The broker's requests through BrokerProcessingService.ProcessIncomingMessage, with the reply
    /// caught at the schedulerReplyURL setting (tests/App.config) and the data written by the code.
    /// </summary>
    public class BrokerTests : DbTest
    {
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();
        /// <summary>
        /// Read fresh on each use, so replies are checked against whatever token the system data
        /// holds at that moment.
        /// </summary>
        private static string Token => new RSystemData().GetSystemData().OLSToken;
        /// <summary>
        /// Incremented before each request so every Ask uses a new ID and can match the reply's
        /// tranID to it. The counter is static, so all tests in the class share it.
        /// </summary>
        private static int requestID = 100;

        /// <summary>Listens at the schedulerReplyURL setting; the task gives the first form posted there.</summary>
        private static Task<Dictionary<string, string>> Replies(HttpListener listener)
        {
            Uri url = new Uri(ConfigurationManager.AppSettings["schedulerReplyURL"]);
            // Only the scheme, host and port go into the prefix; the path is checked on the
            // request itself below.
            listener.Prefixes.Add(url.GetLeftPart(UriPartial.Authority) + "/");
            listener.Start();
            return Task.Run(() =>
            {
                // GetContext blocks until the first request arrives, and only that one is read and
                // answered.
                HttpListenerContext post = listener.GetContext();
                Assert.Equal(url.PathAndQuery, post.Request.Url.PathAndQuery);
                // The body is decoded by hand below: pairs are split at '&' and '=', '+' becomes a
                // space, and percent escapes are undone.
                string form = new StreamReader(post.Request.InputStream).ReadToEnd();
                post.Response.Close();
                // Not HttpUtility: under Mono, using it empties ConfigurationManager.AppSettings for the process.
                return form.Split('&').Select(p => p.Split('=')).ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1].Replace('+', ' ')));
            });
        }

        /// <summary>Sends one request to the broker; returns the reply's JSON, or null when no reply came.</summary>
        private static Dictionary<string, object> Ask(string dataOut)
        {
            int id = ++requestID;
            Task<Dictionary<string, string>> posted;
            // Disposing the listener at the end of the using frees the port for the next request,
            // whether or not a reply came.
            using (HttpListener listener = new HttpListener())
            {
                posted = Replies(listener);
                // The broker runs on this thread and posts its reply to the listener task started
                // just above, which is why Replies must be called first.
                new BrokerProcessingService().ProcessIncomingMessage(Json.Serialize(new BrokerDS { RequestID = id, DataOut = dataOut }));
                // A reply that does not arrive within one second yields null, which the rejection
                // test relies on.
                if (!posted.Wait(1000))
                    return null;
            }
            // The reply form carries tranID, token and response. Response is JSON whose
            // Response.Error must be empty for every accepted request.
            Assert.Equal(id.ToString(), posted.Result["tranID"]);
            Assert.Equal(Token, posted.Result["token"]);
            var reply = (Dictionary<string, object>)Json.DeserializeObject(posted.Result["response"]);
            Assert.Equal("", ((Dictionary<string, object>)reply["Response"])["Error"]);
            return reply;
        }

        private static List<Dictionary<string, object>> List(object data)
        {
            // JavaScriptSerializer.DeserializeObject turns JSON arrays into object[] and objects
            // into Dictionary<string, object>, hence the casts.
            return ((object[])data).Cast<Dictionary<string, object>>().ToList();
        }

        /// <summary>A call to the message server (stubs/FM.WebSync/Server) at the messageServerURL setting.</summary>
        private static string Message(string op, string query, string body = null)
        {
            using (WebClient web = new WebClient())
            {
                // op and query go into the URL as given, so callers escape their own values, as
                // the channel names do with %2F or Uri.EscapeDataString.
                string url = ConfigurationManager.AppSettings["messageServerURL"] + "/request.ashx?op=" + op + "&" + query;
                // With a body the call is a POST of that body; without one it is a GET.
                return body == null ? web.DownloadString(url) : web.UploadString(url, body);
            }
        }

        /// <summary>Receives one mail at the SMTP port of the mail settings; the task gives the whole session.</summary>
        private static Task<string> Mailbox()
        {
            SmtpSection smtp = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            TcpListener listener = new TcpListener(IPAddress.Loopback, smtp.Network.Port);
            // The listener starts before the task is returned, so the mail sender can connect as
            // soon as the caller goes on.
            listener.Start();
            return Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    // Stopping right after the first accept means only one SMTP connection is ever
                    // served.
                    listener.Stop();
                    StreamReader reader = new StreamReader(client.GetStream());
                    // SMTP lines end in CRLF and each reply must go out at once, hence NewLine and
                    // AutoFlush.
                    StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
                    StringBuilder session = new StringBuilder();
                    writer.WriteLine("220 test");
                    // Every command line up to QUIT or end of stream is recorded and answered with
                    // 250. After DATA, the message lines up to the lone dot are recorded as well,
                    // and the loop's 250 then acknowledges the message.
                    for (string line; (line = reader.ReadLine()) != null && line != "QUIT"; writer.WriteLine("250 ok"))
                    {
                        session.AppendLine(line);
                        if (line != "DATA")
                            continue;
                        writer.WriteLine("354 go on");
                        while ((line = reader.ReadLine()) != ".")
                            session.AppendLine(line);
                    }
                    // The returned session holds every command and the whole message, which the
                    // appointment test searches for the recipient and the attachment.
                    writer.WriteLine("221 bye");
                    return session.ToString();
                }
            });
        }

        private static int Location(string name, int status)
        {
            new RLocation().WriteLocation(new LocationDS { LocationName = name, Status = status, Timezone = -5, TimezoneID = "Eastern Standard Time" });
            // The new location's ID is looked up by name in the full list, so the name must be one
            // that no other location has.
            return (int)new RLocation().GetLocations().Select("locationName = '" + name + "'")[0]["locationID"];
        }

        private static int Queue(int locationID, string name, GeneralStatusType status = GeneralStatusType.Active, QueueType type = QueueType.Lobby)
        {
            // The defaults make an active lobby queue, the kind getQueueServices reports.
            return new RLMQueue().WriteQueue(new LMQueueDS { LocationID = locationID, QueueName = name, QueueStatus = status, QueueType = type });
        }

        private static int Service(int queueID, string name, GeneralStatusType status = GeneralStatusType.Active)
        {
            int serviceID = new RService().WriteService(new ServiceDS { ServiceName = name, Status = status });
            // Linking the service to the queue is what makes it appear among that queue's
            // services.
            new RLMQueue().WriteQueueServices(queueID, serviceID);
            return serviceID;
        }

        private static int User(int queueID, string first, string last, UserLevelType level, UserStatusType status = UserStatusType.Active)
        {
            // The e-mail set here is the address the appointment mail is sent to when this user is
            // requested.
            int userID = new RUser().WriteUser(new UserModel { UserName = Unique("u"), FirstName = first, LastName = last, UserLevel = level, Status = status, Email = Unique("u") + "@localhost" });
            new RLMQueue().WriteUserQueue(userID, queueID);
            return userID;
        }

        [Fact]
        public void PingThroughTheMessageServer()
        {
            using (HttpListener listener = new HttpListener())
            {
                Task<Dictionary<string, string>> posted = Replies(listener);
                BrokerProcessingService broker = new BrokerProcessingService();
                // InitializeServer and then BeginMonitoringService start the broker listening on
                // the message server. Here the request arrives over a channel instead of through a
                // direct call.
                broker.InitializeServer();
                broker.BeginMonitoringService();
                // Published again until the broker has subscribed and replied.
                for (int i = 0; i < 50 && !posted.Wait(200); i++)
                    Message("publish", "channel=" + Uri.EscapeDataString("/" + Token), "{\"RequestID\":7,\"DataOut\":\"action=ping\"}");
                // The loop above waits up to 50 times 200 ms. This check allows one more second
                // for the reply.
                Assert.True(posted.Wait(1000));
                Assert.Equal("7", posted.Result["tranID"]);
                Assert.Equal(Token, posted.Result["token"]);
                // A ping reply has Data true, and its tranID is the 7 from the published message,
                // not a requestID value.
                Assert.Equal(true, ((Dictionary<string, object>)Json.DeserializeObject(posted.Result["response"]))["Data"]);
            }
        }

        [Fact]
        public void GetLocationsSendsActiveOnes()
        {
            string active = Unique("Loc"), inactive = Unique("Loc");
            int activeID = Location(active, 1);
            Location(inactive, 0);
            // getLocations treats status 1 as active and 0 as inactive, as the two assertions
            // show.
            List<Dictionary<string, object>> locations = List(Ask("action=getLocations")["Data"]);
            Assert.Contains(locations, l => (int)l["LocationID"] == activeID && (string)l["LocationName"] == active);
            Assert.DoesNotContain(locations, l => (string)l["LocationName"] == inactive);
        }

        [Fact]
        public void GetQueueServicesSendsEachActiveLobbyQueueWithItsServicesAndOther()
        {
            int locationID = Location(Unique("Loc"), 1);
            int a = Queue(locationID, "A queue"), b = Queue(locationID, "B queue");
            int a1 = Service(a, "A1"), a2 = Service(a, "A2"), b1 = Service(b, "B1");
            Service(a, "A3 off", GeneralStatusType.Inactive);
            Service(Queue(locationID, "C off", GeneralStatusType.Inactive), "C1");
            Service(Queue(locationID, "D call", type: QueueType.Call), "D1");

            List<Dictionary<string, object>> queues = List(Ask("action=getQueueServices&locID=" + locationID)["Data"]);

            // Only queues A and B come back. The inactive queue C and the call-type queue D are
            // left out even though each has a service.
            Assert.Equal(new[] { a, b }, queues.Select(q => (int)q["QueueID"]));
            // Each queue's services end with an entry of ID -1 named Other Service, and the
            // inactive service A3 is not listed.
            Assert.Equal(new[] { a1, a2, -1 }, List(queues[0]["Services"]).Select(s => (int)s["ServiceID"]));
            Assert.Equal(new[] { b1, -1 }, List(queues[1]["Services"]).Select(s => (int)s["ServiceID"]));
            Assert.Equal(new[] { "B1", "Other Service" }, List(queues[1]["Services"]).Select(s => (string)s["ServiceName"]));
        }

        [Fact]
        public void GetEmployeesSendsActiveUsersAndSupervisorsByName()
        {
            int queueID = Queue(Location(Unique("Loc"), 1), "Q");
            int zed = User(queueID, "Zed", "Able", UserLevelType.User);
            int amy = User(queueID, "Amy", "Baker", UserLevelType.Supervisor);
            User(queueID, "Bob", "Gone", UserLevelType.User, UserStatusType.Inactive);
            User(queueID, "Cid", "Admin", UserLevelType.Admin);

            List<Dictionary<string, object>> staff = List(Ask("action=getEmployees&queueID=" + queueID)["Data"]);

            // The supervisor comes before the user whose last name sorts first, which shows
            // ordering by first name. The inactive user and the admin are left out.
            Assert.Equal(new[] { amy, zed }, staff.Select(e => (int)e["UserID"]));
            Assert.Equal(new[] { "Amy Baker", "Zed Able" }, staff.Select(e => (string)e["FullName"]));
        }

        [Fact]
        public void GetSlotsForDaySendsTheQueuesReservedTimesAndTheBlackouts()
        {
            int locationID = Location(Unique("Loc"), 1);
            int queueID = Queue(locationID, "Q"), otherQueue = Queue(locationID, "R");
            DateTime day = new DateTime(2026, 12, 14);
            RReservation reservations = new RReservation();
            // Of these four reservations, only the two on the asked queue and day should be
            // reported. The slot on the other queue and the one on the next day are excluded.
            foreach (var slot in new[] { Tuple.Create(queueID, day, 10), Tuple.Create(queueID, day, 9), Tuple.Create(otherQueue, day, 11), Tuple.Create(queueID, day.AddDays(1), 12) })
                reservations.WriteReservation(new ReservationDS { LocationID = locationID, QueueID = slot.Item1, SlotDate = slot.Item2, SlotTime = new DateTime(1900, 1, 1, slot.Item3, 30, 0), Status = RequestStatusType.Appointment });
            // One blackout on the test day, which getSlotsForDay reports back with its start time
            // and duration.
            reservations.WriteBlackoutDate(new BlackOutDateDS { LocationID = locationID, BlackOutDate = day, StartTime = day.AddHours(13), Duration = 45 });

            // sdate is sent in month/day/year form.
            var slots = (Dictionary<string, object>)Ask(string.Format("action=getSlotsForDay&locID={0}&queueID={1}&sdate=12/14/2026", locationID, queueID))["Data"];

            // Reserved times come back in time order (9:30 before 10:30, although they were
            // written 10 then 9), as strings in DateTime.ToString's current-culture format.
            Assert.Equal(new object[] { new DateTime(1900, 1, 1, 9, 30, 0).ToString(), new DateTime(1900, 1, 1, 10, 30, 0).ToString() }, (object[])slots["ReservedTimes"]);
            var blackout = List(slots["BlackOutDates"]).Single();
            Assert.Equal(45, blackout["Duration"]);
            // The serializer yields DateTime values in UTC, so ToLocalTime brings the start back
            // to 13:00 on the local clock.
            Assert.Equal(new TimeSpan(13, 0, 0), ((DateTime)blackout["StartTime"]).ToLocalTime().TimeOfDay);
            // The Timezone and TimezoneID set in Location come back as TimeZoneOffset and
            // TimeZoneID.
            Assert.Equal(-5, slots["TimeZoneOffset"]);
            Assert.Equal("Eastern Standard Time", slots["TimeZoneID"]);
        }

        [Fact]
        public void WriteAppointmentBooksAlertsAndMailsTheRequestedStaff()
        {
            int locationID = Location(Unique("Loc"), 1);
            int queueID = Queue(locationID, "Q"), serviceID = Service(queueID, "Loans");
            int userID = User(queueID, "Amy", "Baker", UserLevelType.User);
            // Turning on emailQueueAlert makes the booking send mail to the requested staff
            // member.
            new RSystemData().SetSystemOption(LUTTableID.SystemOptions, "emailQueueAlert", 1, "True");
            string client = Message("connect", "");
            // A message-server client subscribed to the location's channel collects the alert the
            // booking publishes.
            Message("subscribe", "client=" + client + "&channel=%2Flocation" + locationID);
            string last = Unique("Doe");
            // The mailbox must be listening before the request, because the mail goes out while
            // the request is handled.
            Task<string> mail = Mailbox();

            // The reply's Data is the new service request's ID.
            int id = (int)Ask(string.Format("action=writeAppointment&locID={0}&queueID={1}&serviceID={2}&serviecDesc=&firstName=Jane&lastName={3}&email=jane@localhost&phone=555&comments=hi&schedDate=12/14/2026&schedTime=10:30 AM&requestedUserID={4}",
                locationID, queueID, serviceID, last, userID))["Data"];

            ServiceRequestDS request = new RServiceRequest().GetRequest(id);
            Assert.Equal(RequestStatusType.Appointment, request.Status);
            Assert.Equal(new DateTime(2026, 12, 14, 10, 30, 0), request.ScheduledDate);
            Assert.Equal(serviceID, request.ServiceID);
            Assert.Equal("Jane " + last, request.CustomerName);
            Assert.Equal(userID, request.RequestedUserID);
            // Booking also reserves a slot, found here by the request ID.
            ReservationDS slot = new RReservation().GetReservationByRequestID(id);
            Assert.Equal(new DateTime(2026, 12, 14), slot.SlotDate);
            Assert.Equal(queueID, slot.QueueID);

            // Poll returns the published messages as an array. The first message's DataJson is
            // itself JSON text holding the alert, so it is decoded twice.
            var alert = (Dictionary<string, object>)Json.DeserializeObject((string)List(Json.DeserializeObject(Message("poll", "client=" + client)))[0]["DataJson"]);
            Assert.Equal(id, alert["RequestID"]);
            // The alert's QueueID is -800 rather than the booked queue's ID.
            Assert.Equal(-800, alert["QueueID"]);

            // The mail may go out after the reply, so up to ten seconds are allowed.
            Assert.True(mail.Wait(10000));
            Assert.Contains("RCPT TO:<" + new RUser().GetUser(userID).Email + ">", mail.Result);
            // Finds the .ics attachment by its file name, which is built from the customer's first
            // and last names, then skips past the blank line that ends its headers.
            string attachment = mail.Result.Substring(mail.Result.IndexOf("LCAppt_Jane_" + last + ".ics"));
            attachment = attachment.Substring(attachment.IndexOf("\n\n") + 2);
            // The attachment's base64 body runs up to the next MIME boundary, which begins with
            // --.
            string ics = Encoding.ASCII.GetString(Convert.FromBase64String(attachment.Substring(0, attachment.IndexOf("--")).Trim()));
            // The calendar entry's UID is built from the request ID, and DTSTART is the booked
            // date and time.
            Assert.Contains("UID:" + id + "@lobbycentral", ics);
            Assert.Contains("DTSTART:2026-12-14T10:30:00", ics);
        }

        [Fact]
        public void WriteAppointmentPendingFindsTheCustomerByExactNameAndSendsNoAlert()
        {
            int locationID = Location(Unique("Loc"), 1);
            int queueID = Queue(locationID, "Q");
            string last = Unique("Doe");
            int customerID = new RCustomer().WriteCustomer(new CustomerDS { FirstName = "Jane", LastName = last });
            // A second customer whose last name only begins with the first one's checks that the
            // lookup is exact.
            new RCustomer().WriteCustomer(new CustomerDS { FirstName = "Jane", LastName = last + "son" });
            string client = Message("connect", "");
            string channel = "channel=%2Flocation" + locationID;
            Message("subscribe", "client=" + client + "&" + channel);

            // serviceID -1 is the Other Service entry, so the free-text description is stored
            // instead. requestedUserID 0 names no staff member.
            int id = (int)Ask(string.Format("action=writeAppointmentPending&locID={0}&queueID={1}&serviceID=-1&serviecDesc=Advice&firstName=Jane&lastName={2}&email=&phone=&comments=&schedDate=12/14/2026&schedTime=9:00 AM&requestedUserID=0",
                locationID, queueID, last))["Data"];

            ServiceRequestDS request = new RServiceRequest().GetRequest(id);
            Assert.Equal(RequestStatusType.Appointment_Pending_Approval, request.Status);
            // The request is linked to the customer whose names match exactly.
            Assert.Equal(customerID, request.CustomerID);
            Assert.Equal("Advice", request.ServiceDescription);
            // The request waits for approval, but its reserved slot already has Appointment
            // status.
            Assert.Equal(RequestStatusType.Appointment, new RReservation().GetReservationByRequestID(id).Status);
            // Only the marker published after the request reaches the location's channel.
            Message("publish", channel, "{\"marker\":1}");
            // A single message in the poll shows the pending booking published nothing to the
            // channel before the marker.
            Assert.Single(List(Json.DeserializeObject(Message("poll", "client=" + client))));
        }

        [Fact]
        public void RejectedRequestAndDeleteAppointmentGetNoReply()
        {
            // A non-numeric location ID gets no reply at all rather than an error reply, and
            // deleteAppointment never replies.
            Assert.Null(Ask("action=getQueueServices&locID=abc"));
            Assert.Null(Ask("action=deleteAppointment&requestID=1"));
        }
    }
}
