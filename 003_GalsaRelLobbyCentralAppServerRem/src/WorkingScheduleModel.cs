/*
 * Pairs a day of the week with start and end times kept as unparsed strings. Both times start
 * empty, and the three-argument constructor stores its values as given.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable()]
    public class WorkingScheduleModel
    {
        public DayOfWeek Day { get; set; }
        public string StarTime { get; set; } = "";
        public string EndTime { get; set; } = "";

        public WorkingScheduleModel() { }

        public WorkingScheduleModel(DayOfWeek day, string start, string end)
        {
            Day = day;
            StarTime = start;
            EndTime = end;
        }
    }
}
