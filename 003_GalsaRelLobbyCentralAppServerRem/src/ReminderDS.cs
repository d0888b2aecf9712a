/*
 * Serializable reminder linking a user and a customer to an event time and message text, with an
 * integer status code.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable()]
    public class ReminderDS : BaseDS
    {
        private int reminderID;
        private int userID;
        private int customerID;
        /// <summary>
        /// EventDateTime is DateTime.MinValue until set.
        /// </summary>
        private DateTime eventDateTime;
        /// <summary>
        /// ReminderMsg is null until assigned.
        /// </summary>
        private string reminderMsg;
        /// <summary>
        /// Status is a raw int rather than an enum, so this class does not constrain which codes
        /// are valid.
        /// </summary>
        private int status;

        public int Status
        {
            get { return status; }
            set { status = value; }
        }
        public int CustomerID
        {
            get { return customerID; }
            set { customerID = value; }
        }

        public DateTime EventDateTime
        {
            get { return eventDateTime; }
            set { eventDateTime = value; }
        }

        public int ReminderID
        {
            get { return reminderID; }
            set { reminderID = value; }
        }

        public string ReminderMsg
        {
            get { return reminderMsg; }
            set { reminderMsg = value; }
        }

        public int UserID
        {
            get { return userID; }
            set { userID = value; }
        }
    }
}
