/*
 * Serializable location record with ID, name, maximum wait time, status code and two time zone
 * values: an integer Timezone and a string TimezoneID.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable()]
    public class LocationDS : BaseDS
    {
        private int locationID;
        private string locationName;
        /// <summary>
        /// MaxWaitTime is a double here, unlike the int MaxWaitTime on LMQueueDS, and this class
        /// gives it no unit.
        /// </summary>
        private double maxWaitTime;
        private int status;
        private int timezone;
        public string TimezoneID { get; set; }

        public int Timezone
        {
            get { return timezone; }
            set { timezone = value; }
        }

        public int LocationID
        {
            get { return locationID; }
            set { locationID = value; }
        }

        public string LocationName
        {
            get { return locationName; }
            set { locationName = value; }
        }

        public double MaxWaitTime
        {
            get { return maxWaitTime; }
            set { maxWaitTime = value; }
        }

        public int Status
        {
            get { return status; }
            set { status = value; }
        }
    }
}
