/*
 * Serializable service definition plus NoteJSON, a smaller type that repeats the service's notes
 * and kiosk display fields.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable()]
    public class ServiceDS : BaseDS
    {
        public int ServiceID { get; set; }
        public string ServiceName { get; set; }
        public int CategoryID { get; set; }
        /// <summary>
        /// Priority has no default or range check; new instances hold zero.
        /// </summary>
        public int Priority { get; set; }
        public GeneralStatusType Status { get; set; }
        public string Notes { get; set; }
        public string ColorCode { get; set; }
        /// <summary>
        /// EmailList is not set by the constructor, so it is null on a new instance.
        /// </summary>
        public string[] EmailList { get; set; }
        public bool ShowInKiosk { get; set; }
        public string KioskDescription { get; set; }
        public bool IsDefaultKioskDesc { get; set; }
        public int Duration { get; set; }

        public ServiceDS()
        {
            ServiceName = "";
            Notes = "";
            ColorCode = "";
            KioskDescription = "";
            // ShowInKiosk starts true while IsDefaultKioskDesc starts false, and Duration is set
            // to zero.
            ShowInKiosk = true;
            Duration = 0;
        }
    }

    [Serializable()]
    public class NoteJSON
    {
        public string Notes { get; set; }
        public bool ShowInKiosk { get; set; }
        public string KioskDescription { get; set; }
        public bool IsDefaultKioskDesc { get; set; }
    }
}
