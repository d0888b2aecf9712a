/*
 * Serializable settings for one kiosk at a location: title and subtitle text, a thank-you title
 * and message, and a flag for showing lobby statistics.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable()]
    public class KioskDS : BaseDS
    {
        private int kioskID;
        /// <summary>
        /// LocationID is a bare int; nothing here checks that it refers to an existing location.
        /// </summary>
        private int locationID;
        /// <summary>
        /// The four text fields start null, since no constructor supplies empty strings as some
        /// other classes here do.
        /// </summary>
        private string title;
        private string subtitle;
        private string thankYouTitle;
        private string thankYouMessage;
        /// <summary>
        /// ShowLobbyStats is false until set.
        /// </summary>
        private bool showLobbyStats;

        public bool ShowLobbyStats
        {
            get { return showLobbyStats; }
            set { showLobbyStats = value; }
        }

        public int KioskID
        {
            get { return kioskID; }
            set { kioskID = value; }
        }
        public int LocationID
        {
            get { return locationID; }
            set { locationID = value; }
        }
        public string Subtitle
        {
            get { return subtitle; }
            set { subtitle = value; }
        }
        public string ThankYouMessage
        {
            get { return thankYouMessage; }
            set { thankYouMessage = value; }
        }
        public string ThankYouTitle
        {
            get { return thankYouTitle; }
            set { thankYouTitle = value; }
        }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }
    }
}
