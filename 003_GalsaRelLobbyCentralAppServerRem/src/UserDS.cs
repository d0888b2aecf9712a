/*
 * Describes a user account as a serializable record, with SitePreference choosing the site style,
 * Schedule holding one day's hours and ExtJSON bundling a carrier with a default week. UserDS
 * leaves WorkingHours null; only ExtJSON fills a full week.
 */
using System;
using System.Collections.Generic;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    /// <summary>
    /// The values are fixed explicitly, so the stored or transmitted integers keep their meaning
    /// even if the members are reordered.
    /// </summary>
    public enum SitePreference
    {
        Classic = 0,
        Alaska= 1,
        Simple = 2
    }

    [Serializable]
    public class UserDS:BaseDS
    {
        /// <summary>
        /// Shared defaults that the constructor copies into CheckInSoundFile and OverdueSoundFile.
        /// </summary>
        public static readonly string DefaultCheckInAudio = "Notification";
        public static readonly string DefaultOverdueAudio = "Melodic_Chime3";

        public int UserID { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public DateTime PwdChangeDate { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public UserStatusType Status { get; set; }
        public int LocationID { get; set; }
        public UserLevelType UserLevel { get; set; }
        public string WindowsLogin { get; set; }
        public string CurrentSessionID { get; set; }

        /// <summary>
        /// Email is a public field, not a property, so code that lists properties through
        /// reflection skips it, while field-based serialization still includes it.
        /// </summary>
        public string Email;
        public string SecurityQuestion { get; set; }
        public string SecurityAnswer { get; set; }
        public string CheckInSoundFile { get; set; }
        public string OverdueSoundFile { get; set; }
        public Int32 NotificationMethod { get; set; }
        public Int32 NotificationPlugIn { get; set; }
        public int PullIntervalInMS { get; set; }
        public Boolean ExpandWaitingList { get; set; }
        public Boolean ShowAllInServiceRequests { get; set; }

        public string MobileNumber { get; set; }
        public string MobileCarrier { get; set; }
        public List<Schedule> WorkingHours { get; set; }

        public SitePreference SitePref{ get; set; }

        public bool HideFromAssignmentLists { get; set; }

        public UserDS()
        {
            UserName = "";
            Password = "";
            PwdChangeDate =  new DateTime(1900, 1, 1);
            FirstName = "";
            LastName = "";
            WindowsLogin = "";
            Email = "";
            CurrentSessionID = "";
            SecurityQuestion = "";
            SecurityAnswer = "";
            CheckInSoundFile = DefaultCheckInAudio;
            OverdueSoundFile = DefaultOverdueAudio;
            NotificationMethod = 0;
            // The pull interval starts at 1000 ms, which is one second.
            PullIntervalInMS = 1000;
            ShowAllInServiceRequests = true;
            MobileNumber= "";
            MobileCarrier = "";
            SitePref = SitePreference.Classic; 
        }

    }
    /// <summary>
    /// Starts with seven entries in the order Sunday, Saturday, then Monday through Friday, so list
    /// positions do not match DayOfWeek values and lookups must match on Day; the weekend days
    /// carry empty times and the weekdays 8:00 AM to 5:00 PM.
    /// </summary>
    [Serializable]
    public class ExtJSON
    {
        public string MobileCarrier { get; set; }
        public List<Schedule> WorkingHours { get; set;}

        public ExtJSON()
        {
            WorkingHours = new List<Schedule>();
            WorkingHours.Add(new Schedule(DayOfWeek.Sunday, "", ""));
            WorkingHours.Add(new Schedule(DayOfWeek.Saturday, "", ""));
            WorkingHours.Add(new Schedule(DayOfWeek.Monday, "8:00 AM", "5:00 PM"));
            WorkingHours.Add(new Schedule(DayOfWeek.Tuesday, "8:00 AM", "5:00 PM"));
            WorkingHours.Add(new Schedule(DayOfWeek.Wednesday, "8:00 AM", "5:00 PM"));
            WorkingHours.Add(new Schedule(DayOfWeek.Thursday, "8:00 AM", "5:00 PM"));
            WorkingHours.Add(new Schedule(DayOfWeek.Friday, "8:00 AM", "5:00 PM"));
        }
    }

    /// <summary>
    /// Times are kept as strings and never parsed, so nothing checks that StarTime comes before
    /// EndTime or that either is a valid time.
    /// </summary>
    [Serializable]
    public class Schedule
    {
        public DayOfWeek Day { get; set; }
        public string StarTime { get; set; }
        public string EndTime { get; set; }
        
        /// <summary>
        /// Lets serializers create an instance before setting its properties; it leaves Day at
        /// Sunday, the DayOfWeek zero value, and both times null.
        /// </summary>
        public Schedule()
        {
        }

        public Schedule(DayOfWeek day, string start, string end)
        {
            this.Day = day;
            this.StarTime = start;
            this.EndTime = end;
        }
    }

}
