/*
 * Serializable bundle of search filters: a start and end date range, a request status, user,
 * location and queue IDs, and five free-text search buckets. Every member is a plain get/set
 * property over a private field with no defaults, so unset dates are DateTime.MinValue, IDs are
 * zero and buckets are null.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable()]
    public class SearchParam : BaseDS
    {
        private DateTime startDate;
        /// <summary>
        /// Nothing here checks that EndDate falls after StartDate.
        /// </summary>
        private DateTime endDate;
        /// <summary>
        /// RequestStatus holds the enum's zero value until set.
        /// </summary>
        private RequestStatusType requestStatus;
        private int userID;
        private int locationID;
        private int queueID;

        /// <summary>
        /// The five buckets are untyped strings, and this class gives no meaning to any slot, so
        /// the code that fills them and the code that reads them must agree on it.
        /// </summary>
        private string searchBucket1;
        private string searchBucket2;
        private string searchBucket3;
        private string searchBucket4;
        private string searchBucket5;

        public DateTime EndDate
        {
            get { return endDate; }
            set { endDate = value; }
        }

        public int LocationID
        {
            get { return locationID; }
            set { locationID = value; }
        }

        public int QueueID
        {
            get { return queueID; }
            set { queueID = value; }
        }

        public RequestStatusType RequestStatus
        {
            get { return requestStatus; }
            set { requestStatus = value; }
        }

        public string SearchBucket1
        {
            get { return searchBucket1; }
            set { searchBucket1 = value; }
        }

        public string SearchBucket2
        {
            get { return searchBucket2; }
            set { searchBucket2 = value; }
        }

        public string SearchBucket3
        {
            get { return searchBucket3; }
            set { searchBucket3 = value; }
        }

        public string SearchBucket4
        {
            get { return searchBucket4; }
            set { searchBucket4 = value; }
        }

        public string SearchBucket5
        {
            get { return searchBucket5; }
            set { searchBucket5 = value; }
        }

        public DateTime StartDate
        {
            get { return startDate; }
            set { startDate = value; }
        }

        public int UserID
        {
            get { return userID; }
            set { userID = value; }
        }
    }
}
