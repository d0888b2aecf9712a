/*
 * Serializable record describing one file attachment, linking a filename and timestamp to a
 * request ID and a user ID through plain get/set properties with no validation.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable()]
    public class AttachmentDS :BaseDS
    {
        private int attachmentID;
        private int requestID;
        private string filename;
        /// <summary>
        /// Left unset, AttachmentDate is DateTime.MinValue and Filename is null, since no
        /// constructor assigns defaults.
        /// </summary>
        private DateTime attachmentDate;
        private int userID;

        public int AttachmentID
        {
            get { return attachmentID; }
            set { attachmentID = value; }
        }

        public int RequestID
        {
            get { return requestID; }
            set { requestID = value; }
        }

        public string Filename
        {
            get { return filename; }
            set { filename = value; }
        }

        public DateTime AttachmentDate
        {
            get { return attachmentDate; }
            set { attachmentDate = value; }
        }

        public int UserID
        {
            get { return userID; }
            set { userID = value; }
        }
    }
}
