/*
 * Serializable record of one cross-sell entry tying an item to a request and a user, with a date,
 * a status and free-text comments.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable()]
    public class CrossSellDS : BaseDS
    {
        private int sellID;
        private int itemID;
        private DateTime sellDate;
        private int requestID;
        private int userID;

        /// <summary>
        /// Status is a public field rather than a property, so it holds the enum's zero value until
        /// set.
        /// </summary>
        public CrossSellStatus Status;
        public CrossSellDS()
        {
            // Comments starts empty rather than null.
            Comments = "";
        }
        public string Comments { get; set; }

        public int SellID
        {
            get { return sellID; }
            set { sellID = value; }
        }

        public int ItemID
        {
            get { return itemID; }
            set { itemID = value; }
        }

        public DateTime SellDate
        {
            get { return sellDate; }
            set { sellDate = value; }
        }

        public int RequestID
        {
            get { return requestID; }
            set { requestID = value; }
        }

        public int UserID
        {
            get { return userID; }
            set { userID = value; }
        }
    }
}
