/*
 * Tests staff chat through FSMessage and the message log through RMessage and RComm. The chat test
 * writes, updates and lists messages between two consecutive random user ids. The log test records
 * two messages in one session a day apart, then filters them by recipient and date range, by
 * session, and through the per-session log. Fixed future dates keep the date-range checks to known
 * bounds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using GalsaRel.LobbyCentral.AppServer.Remoting.Messenger;
using Xunit;

#pragma warning disable 612 // RMessage and RComm are marked obsolete
namespace LobbyCentral.Tests
{
    /// <summary>Staff chat (FSMessage) and the message log (RMessage), both on tblMessage.</summary>
    public class MessageTests : DbTest
    {
        [Fact]
        public void ChatWriteReadListConversations()
        {
            FSMessage fs = new FSMessage();
            int ann = Rnd.Next(100000, 999999), bob = ann + 1;
            DateTime sent = new DateTime(2031, 2, 3, 10, 0, 0), unseen = new DateTime(1900, 1, 1);
            int id = fs.WriteMessage(new ChatMessage { UserIDFrom = ann, UserIDTo = bob, NameFrom = "Ann", NameTo = "Bob", Message = "hello",
                SentAt = sent, SeenAt = unseen, ExpiresOn = sent.AddDays(1) });
            ChatMessage read = fs.GetMessage(id);
            Assert.Equal(id, read.MsgID);
            Assert.Equal("hello", read.Message);
            Assert.Equal("Bob", read.NameTo);
            Assert.Equal(sent, read.SentAt);

            read.SeenAt = sent.AddMinutes(1);
            // Writing a message that already has an id updates it and returns the same id; here
            // only SeenAt changes.
            Assert.Equal(id, fs.WriteMessage(read));
            Assert.Equal(sent.AddMinutes(1), fs.GetMessage(id).SeenAt);
            fs.WriteMessage(new ChatMessage { UserIDFrom = bob, UserIDTo = ann, NameFrom = "Bob", NameTo = "Ann", Message = "hi",
                SentAt = sent.AddMinutes(2), SeenAt = unseen, ExpiresOn = sent.AddDays(1) });

            Assert.Equal("hello", fs.GetMessages(ann, bob).Cast<DataRowView>().Single()["message"]);   // one direction only
            // Active conversations for ann include her sent message and Bob's reply; sorting by
            // sentAt puts ann's 10:00 message before Bob's 10:02 one.
            List<DataRowView> talks = fs.GetActiveConversationsForUser(ann).Cast<DataRowView>().OrderBy(r => (DateTime)r["sentAt"]).ToList();
            Assert.Equal(new[] { ann, bob }, talks.Select(r => (int)r["userIDFrom"]));
            Assert.Equal(sent.AddMinutes(2), talks[1]["sentAt"]);
            Assert.Equal("Bob", talks[1]["nameFrom"]);
            // An unknown chat id yields null, whereas RMessage.GetMessage below returns an object
            // with MessageID 0.
            Assert.Null(fs.GetMessage(-1));
        }

        [Fact]
        public void LogRecordReadListByUserDatesSessionAndLog()
        {
            RMessage rm = new RMessage();
            int ann = Rnd.Next(100000, 999999), bob = ann + 1;
            string session = Unique("s");
            DateTime day = new DateTime(2031, 3, 4);
            int first = rm.RecordMessage(new MessageDS { UserFrom = ann, UserTo = bob, Message = "late", DateTimeSent = day.AddHours(23), SessionID = session });
            RComm comm = new RComm();   // what RComm sends on a session goes into the log too
            MessageDS got = null;
            // The handler keeps the message passed to ReceiveMessage, so the test can check that
            // SendMessage raises the event with the same instance.
            comm.ReceiveMessage += (s, m) => got = m;
            MessageDS next = new MessageDS { UserFrom = bob, UserTo = ann, Message = "next day", DateTimeSent = day.AddDays(1).AddHours(9), SessionID = session };
            comm.SendMessage(next);
            Assert.Same(next, got);

            MessageDS read = rm.GetMessage(first);
            Assert.Equal(first, read.MessageID);
            Assert.Equal("late", read.Message);
            Assert.Equal(bob, read.UserTo);
            Assert.Equal(day.AddHours(23), read.DateTimeSent);
            Assert.Equal(0, rm.GetMessage(-1).MessageID);

            Assert.Equal("late", rm.GetMessages(bob, day, day).Rows.Cast<DataRow>().Single()["message"]);   // the end day counts whole
            // Bob sent the 09:00 message on the next day, yet this range finds nothing, so the
            // user filter matches the recipient and not the sender.
            Assert.Empty(rm.GetMessages(bob, day.AddDays(1), day.AddDays(2)).Rows);
            // User 0 drops the user filter; over both days, both messages of the session are
            // returned.
            Assert.Equal(2, rm.GetMessages(0, day, day.AddDays(1)).Rows.Cast<DataRow>().Count(r => r["sessionID"] as string == session));
            // Rows for the session come back in send order, the 23:00 message before the next
            // morning's.
            Assert.Equal(new[] { "late", "next day" }, rm.GetMessages(session).Rows.Cast<DataRow>().Select(r => (string)r["message"]));
            // The log gives one row per session, taking its user and time from one of the
            // session's messages, so the test accepts either.
            DataRow log = rm.GetMessageLog().Rows.Cast<DataRow>().Single(r => r["sessionID"] as string == session);
            Assert.Contains((int)log["userFrom"], new[] { ann, bob });
            Assert.Contains((DateTime)log["dateTimeSent"], new[] { day.AddHours(23), day.AddDays(1).AddHours(9) });
        }
    }
}
