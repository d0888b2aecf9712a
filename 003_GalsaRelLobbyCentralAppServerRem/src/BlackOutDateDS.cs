/*
 * Serializable record for one blackout entry at a location, held as a date, a separate start time
 * and an integer duration, each behind a plain get/set property.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable()]
    public class BlackOutDateDS : BaseDS
    {
        private int blackOutID;
        private DateTime blackOutDate;
        private DateTime startTime;
        /// <summary>
        /// Duration is a bare int with no unit or range check, and nothing in this class ties it to
        /// StartTime.
        /// </summary>
        private int duration;
        private int locationID;

        public BlackOutDateDS()
        { }

        public int LocationID
        {
            get { return locationID; }
            set { locationID = value; }
        }

        public int BlackOutID
        {
            get { return blackOutID; }
            set { blackOutID = value; }
        }

        public DateTime BlackOutDate
        {
            get { return blackOutDate; }
            set { blackOutDate = value; }
        }

        public DateTime StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }

        public int Duration
        {
            get { return duration; }
            set { duration = value; }
        }
    }
}
