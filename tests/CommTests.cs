/*
 * Checks RComm's in-process event relay. Each Send method raises the matching event, and every
 * subscribed client receives the arguments through the callback methods of
 * RemotelyDelegatableObject. Client records each callback as one text line, so the order and
 * content of all seven kinds of event can be compared at once. The second test shows that a
 * subscriber that throws is removed after its first failure, while the others keep receiving.
 */
using System;
using System.Collections.Generic;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using Xunit;

#pragma warning disable 612 // RComm is marked obsolete
namespace LobbyCentral.Tests
{
    public class CommTests
    {
        /// <summary>A client as the desktop programs write one: registers its callbacks on RComm's events.</summary>
        class Client : RemotelyDelegatableObject
        {
            /// <summary>
            /// Callbacks append here in arrival order, and the assertions compare the list as a
            /// whole.
            /// </summary>
            public readonly List<string> Got = new List<string>();
            protected override void InternalRMCallback(object s, MessageDS m) { Got.Add("message " + m.UserFrom + ">" + m.UserTo + " " + m.Message); }
            protected override void InternalRUCallback(object s, int queueID) { Got.Add("queue " + queueID); }
            protected override void InternalRUCallback2(object s, int queueID, int locationID) { Got.Add("queue2 " + queueID + " " + locationID); }
            protected override void InternalRUSUCallback(object s, int userID, LoginStatus st) { Got.Add("status " + userID + " " + st); }
            protected override void InternalMonitorUpdateCallback(object s, int loc, string cust, string queue, string agent, string mobile)
            { Got.Add(string.Join(" ", "monitor", loc, cust, queue, agent, mobile)); }
            protected override void InternalAppointmentCheckInCallback(object s, int loc, int user, int req, string name, NotifyType t)
            { Got.Add(string.Join(" ", "checkin", loc, user, req, name, t)); }
            protected override void InternalReceiveTextMessageCallback(object s, int from, int to, int msgID, string session)
            { Got.Add(string.Join(" ", "text", from, to, msgID, session)); }

            /// <summary>
            /// Hooks the base class's public callback methods onto each of RComm's seven events.
            /// The test shows they reach the protected overrides above.
            /// </summary>
            public void Register(RComm comm)
            {
                comm.ReceiveMessage += ReceiveMessageCallback;
                comm.ReceiveTextMessage += ReceiveTextMessageCallback;
                comm.ReceiveUpdate += ReceiveUpdateCallback;
                comm.ReceiveUpdate2 += ReceiveUpdateCallback2;
                comm.ReceiveAppointmentCheckIn += ReceiveAppointmentCheckInCallBack;
                comm.ReceiveUserStatusUpdate += ReceiveUserStatusUpdateCallback;
                comm.ReceiveMonitorUpdate += ReceiveMonitorUpdateCallback;
            }
        }

        [Fact]
        public void RegisteredClientsReceiveEveryEvent()
        {
            RComm comm = new RComm();
            Assert.True(comm.PingServer());
            comm.SendQueueUpdateMessage(1);   // nobody listens yet: nothing happens
            Client a = new Client(), b = new Client();
            a.Register(comm);
            b.Register(comm);

            // The SessionID set here is not part of what the message callback records.
            comm.SendMessage(new MessageDS { UserFrom = 3, UserTo = 4, Message = "hi", SessionID = "ignore" });
            comm.SendTextMessage(3, 4, 55, "s1");
            comm.SendQueueUpdateMessage(7);
            comm.SendQueueUpdateMessage2(7, 2);
            // The first argument is the user and the second the location; the check-in callback
            // receives them location first, which is why the expected line reads 2 then 9.
            comm.SendAppointmentCheckIn(9, 2, 31, "Ann Lee", NotifyType.Appointment);
            comm.SendUserStatusUpdate(9, LoginStatus.Lunch);
            comm.SendMonitorUpdate(2, "Ann Lee", "Loans", "Bob", "m1");

            string[] expected = { "message 3>4 hi", "text 3 4 55 s1", "queue 7", "queue2 7 2",
                "checkin 2 9 31 Ann Lee Appointment", "status 9 Lunch", "monitor 2 Ann Lee Loans Bob m1" };
            // Both clients get the same seven lines in send order. The queue update sent before
            // anyone registered leaves no trace.
            Assert.Equal(expected, a.Got);
            Assert.Equal(expected, b.Got);
        }

        [Fact]
        public void HandlerThatThrowsIsDroppedAndOthersStillServed()
        {
            RComm comm = new RComm();
            int bad = 0, good = 0;
            // The failing handler is subscribed first, so the counting one after it also shows
            // that a failure does not stop the handlers after it.
            comm.ReceiveUserStatusUpdate += (s, u, st) => { bad++; throw new InvalidOperationException("client gone"); };
            comm.ReceiveUserStatusUpdate += (s, u, st) => good++;
            comm.SendUserStatusUpdate(1, LoginStatus.Available);
            comm.SendUserStatusUpdate(1, LoginStatus.LoggedOut);
            // bad stays at 1 after two sends because the thrower was dropped after its first
            // exception, while good counts both sends.
            Assert.Equal(1, bad);
            Assert.Equal(2, good);
        }
    }
}
