/*
 * Serializable service request record; identity, timing and status are public fields, while
 * display names, location, appointment ID and image data are auto-properties. The constructor
 * empties the display strings and leaves ImageData null.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable()]
    public class ServiceRequestDS : BaseDS
    {
        public int RequestID;
        public int CustomerID;
        public DateTime DateCreated;
        public int CreatedBy;
        public DateTime TimeIn;
        public int ServiceID;
        public string ServiceDescOvrd;
        public RequestStatusType Status;
        public int QueueID;
        /// <summary>
        /// OriginatingRequestID and ReferredBy are plain ints; this class does not check that they
        /// refer to existing records.
        /// </summary>
        public int OriginatingRequestID;
        public int RequestedUserID;
        public string Note;
        public int AccountID;
        public int CounterID;
        public int TicketNumber;
        public DateTime ScheduledDate;
        public int WorkTimeDur;
        public bool NotifyBySMS;
        public int ReferredBy { get; set; }
        /// <summary>
        /// SpecialNeeds is not initialized, so it is null on a new instance, as are the string
        /// fields the constructor skips, such as Note and ServiceDescOvrd.
        /// </summary>
        public string[] SpecialNeeds { get; set; }

        public string RequestedUserName { get; set; }
        public string ServiceDescription { get; set; }
        public string CustomerName { get; set; }
        public string CounterName { get; set; }
        public int LocationID { get; set; }
        public string ExchangeAppointmentID { get; set; }
        public DateTime RQDateIn { get; set; }
        public byte[] ImageData { get; set; }
        public string ImageFilename { get; set; }

        public ServiceRequestDS()
        {
            ExchangeAppointmentID = "";
            CounterName = "";
            CustomerName = "";
            ServiceDescription = "";
            ImageData = null;
            ImageFilename = "";
        }

    }
}
