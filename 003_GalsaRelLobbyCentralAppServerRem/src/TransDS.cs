/*
 * Serializable transaction log entry with an ID, timestamp, integer transaction code, extra
 * message text and the related user and request IDs.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable()]
    public class TransDS : BaseDS
    {

        private int tranID;
        /// <summary>
        /// TranDateTime has no initializer, so it is DateTime.MinValue until set, whereas
        /// AuditTransactionModel stamps DateTime.Now.
        /// </summary>
        private DateTime tranDateTime;
        /// <summary>
        /// TranCode is a raw int, unlike the LogType enum on AuditTransactionModel.
        /// </summary>
        private int tranCode;
        private string extraMsg;
        private int userID;
        private int requestID;

        public int TranID
        {
            get { return tranID; }
            set { tranID = value; }
        }

        public DateTime TranDateTime
        {
            get { return tranDateTime; }
            set { tranDateTime = value; }
        }

        public int TranCode
        {
            get { return tranCode; }
            set { tranCode = value; }
        }

        public string ExtraMsg
        {
            get { return extraMsg; }
            set { extraMsg = value; }
        }

        public int UserID
        {
            get { return userID; }
            set { userID = value; }
        }

        public int RequestID
        {
            get { return requestID; }
            set { requestID = value; }
        }
    }
}
