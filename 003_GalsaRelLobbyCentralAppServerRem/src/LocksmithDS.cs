/*
 * Serializable lock record naming who holds a lock and when it was taken, with an IsLocked flag.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable()]
    public class LocksmithDS : BaseDS
    {
        private int lockID;
        private int lockUserID;
        private string lockUsername;
        private DateTime lockDateTime;
        /// <summary>
        /// IsLocked is stored independently of the user and time fields, so nothing here clears
        /// LockUserID or LockDateTime when it turns false.
        /// </summary>
        private bool isLocked;

        public int LockID
        {
            get { return lockID; }
            set { lockID = value; }
        }

        public int LockUserID
        {
            get { return lockUserID; }
            set { lockUserID = value; }
        }

        public string LockUsername
        {
            get { return lockUsername; }
            set { lockUsername = value; }
        }

        public DateTime LockDateTime
        {
            get { return lockDateTime; }
            set { lockDateTime = value; }
        }

        public bool IsLocked
        {
            get { return isLocked; }
            set { isLocked = value; }
        }
    }
}
