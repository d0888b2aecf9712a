/*
 * Holds one user's account, contact, notification and display settings as a serializable data
 * object. Most string properties start empty rather than null, and the two sound files start at
 * the static defaults. Status, UserLevel and SitePref start at Active, User and Classic, and
 * WorkingHours starts as an empty list.
 */
using System;
using System.Collections.Generic;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable()]
    public class UserModel : BaseDS
    {
        #region Ignore
        /// <summary>
        /// Each new model takes this as its initial CheckInSoundFile, and the next value as its
        /// OverdueSoundFile.
        /// </summary>
        public static readonly string DefaultCheckInAudio = "Notification";
        public static readonly string DefaultOverdueAudio = "Melodic_Chime3";
        #endregion

        //variables
        #region Fields
        public int UserID { get; set; }
        public int LocationID { get; set; }
        public string UserName { get; set; } = "";
        public string Password { get; set; } = "";
        public DateTime PwdChangeDate { get; set; } = new DateTime(1900, 1, 1); // The default date is 1/1/1900
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public UserStatusType Status { get; set; } = UserStatusType.Active;
        public UserLevelType UserLevel { get; set; } = UserLevelType.User;
        public string WindowsLogin { get; set; } = "";
        public int NotificationMethod { get; set; }
        public string Email { get; set; } = "";
        public int NotificationPlugIn { get; set; }
        public string CurrentSessionID { get; set; } = "";
        public string SecurityQuestion { get; set; } = "";
        public string SecurityAnswer { get; set; } = "";
        public string CheckInSoundFile { get; set; } = DefaultCheckInAudio;
        public string OverdueSoundFile { get; set; } = DefaultOverdueAudio;
        /// <summary>
        /// The value is in milliseconds, so the default 30000 is 30 seconds.
        /// </summary>
        public int PullIntervalInMS { get; set; } = 30000;
        public bool ExpandWaitingList { get; set; }
        public bool ShowAllInServiceRequests { get; set; } = true;
        public string MobileNumber { get; set; } = "";
        public string MobileCarrier { get; set; } = "";
        /// <summary>
        /// Starts as an empty list, so entries can be added without a null check. Binary
        /// serialization of this class needs WorkingScheduleModel to be Serializable, and it is.
        /// </summary>
        public List<WorkingScheduleModel> WorkingHours { get; set; } = new List<WorkingScheduleModel>();
        public bool HideFromAssignmentLists { get; set; }
        public UserSitePref SitePref { get; set; } = UserSitePref.Classic;

        #endregion Fields

        #region Contructors + Destructor (1)

        public UserModel() { }

        #endregion Contructors + Destructor
  
    }
}
