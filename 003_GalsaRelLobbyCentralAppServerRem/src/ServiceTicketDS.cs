/*
 * Serializable record of one service within a request, with an ordinal position, start and end
 * times, a description override and the service name.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable()]
    public class ServiceTicketDS : BaseDS
    {
        private int reqServID;
        private int requestID;
        private int serviceID;
        private string serviceDescOvrd;
        private int ordinal;
        private DateTime timeStart;
        private DateTime timeEnd;

        public int ReqServID
        {
            get { return reqServID; }
            set { reqServID = value; }
        }

        public int RequestID
        {
            get { return requestID; }
            set { requestID = value; }
        }

        public int ServiceID
        {
            get { return serviceID; }
            set { serviceID = value; }
        }

        public string ServiceDescOvrd
        {
            get { return serviceDescOvrd; }
            set { serviceDescOvrd = value; }
        }
        /// <summary>
        /// Ordinal is a plain int; this class does not check that it is unique within a request or
        /// in sequence.
        /// </summary>
        public int Ordinal
        {
            get { return ordinal; }
            set { ordinal = value; }
        }

        public DateTime TimeStart
        {
            get { return timeStart; }
            set { timeStart = value; }
        }

        /// <summary>
        /// TimeEnd is not checked against TimeStart, and both are DateTime.MinValue until set.
        /// </summary>
        public DateTime TimeEnd
        {
            get { return timeEnd; }
            set { timeEnd = value; }
        }

        public string ServiceName { get; set; }
    }
}
