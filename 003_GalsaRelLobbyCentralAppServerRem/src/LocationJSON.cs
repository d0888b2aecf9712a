/*
 * Serializable location summary with its hours held as one string, plus OperationTime, which gives
 * a weekday with start and end DateTime values.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable()]
    public class LocationJSON
    {
        public int LocationID { get; set; }
        public string LocationName { get; set; }
        public string Hours { get; set; }

        public LocationJSON()
        {

        }
    }

    [Serializable()]
    public class OperationTime
    {
        public DayOfWeek Day { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }
}
