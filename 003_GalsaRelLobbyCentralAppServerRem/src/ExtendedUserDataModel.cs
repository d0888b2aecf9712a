/*
 * Serializable per-user extra data: a mobile carrier string and a list of working schedule entries
 * that the constructor prefills with seven default days.
 */
using System;
using System.Collections.Generic;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable()]
    public class ExtendedUserDataModel
    {
        public string MobileCarrier { get; set; }
        public List<WorkingScheduleModel> WorkingHours { get; set; }

        public ExtendedUserDataModel()
        {
            // List order is Sunday, Saturday, then Monday to Friday, not DayOfWeek order, so index
            // 1 is Saturday and index 2 is Monday; the weekend days get empty start and end
            // strings.
            WorkingHours = new List<WorkingScheduleModel>();
            //default setting for current user
            WorkingHours.Add(new WorkingScheduleModel(DayOfWeek.Sunday, "", ""));
            WorkingHours.Add(new WorkingScheduleModel(DayOfWeek.Saturday, "", ""));
            WorkingHours.Add(new WorkingScheduleModel(DayOfWeek.Monday,  "8:00 AM", "5:00 PM"));
            WorkingHours.Add(new WorkingScheduleModel(DayOfWeek.Tuesday, "8:00 AM", "5:00 PM"));
            WorkingHours.Add(new WorkingScheduleModel(DayOfWeek.Wednesday, "8:00 AM", "5:00 PM"));
            WorkingHours.Add(new WorkingScheduleModel(DayOfWeek.Thursday, "8:00 AM", "5:00 PM"));
            WorkingHours.Add(new WorkingScheduleModel(DayOfWeek.Friday, "8:00 AM", "5:00 PM"));
        }
    }
}
