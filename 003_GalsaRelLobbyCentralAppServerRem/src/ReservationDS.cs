/*
 * Serializable reservation slot record linking a request, customer, location and queue to a slot
 * date and a slot time, plus a request status.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable()]
    public class ReservationDS : BaseDS
    {
        private int slotID;
        private int requestID;
        /// <summary>
        /// SlotDate and SlotTime are held as separate DateTime values; this class does not combine
        /// them or check that they agree.
        /// </summary>
        private DateTime slotDate;
        private DateTime slotTime;
        /// <summary>
        /// The customer ID is named CustID here, not CustomerID as in CustomerDS.
        /// </summary>
        private int custID;
        private int locationID;
        private int queueID;
        /// <summary>
        /// Status uses the same RequestStatusType as ServiceRequestDS and SearchParam.
        /// </summary>
        private RequestStatusType status;

        public ReservationDS()
        { }

        public RequestStatusType Status
        {
            get { return status; }
            set { status = value; }
        }

        public int QueueID
        {
            get { return queueID; }
            set { queueID = value; }
        }

        public int LocationID
        {
            get { return locationID; }
            set { locationID = value; }
        }

        public int SlotID
        {
            get { return slotID; }
            set { slotID = value; }
        }

        public int RequestID
        {
            get { return requestID; }
            set { requestID = value; }
        }

        public DateTime SlotDate
        {
            get { return slotDate; }
            set { slotDate = value; }
        }

        public DateTime SlotTime
        {
            get { return slotTime; }
            set { slotTime = value; }
        }

        public int CustID
        {
            get { return custID; }
            set { custID = value; }
        }

    }
}
