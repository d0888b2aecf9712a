/*
 * Declares serializable data carriers for tasks. TaskDS holds the task kind, two lists of email
 * strings, start and end dates, a period count with its LobbyCentralTaskPeriod unit, queue and
 * location IDs and an active flag. TaskDSExt adds LutID, which the other classes here use for the
 * lookup row ID.
 */
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System;
using System.Collections.Generic;

namespace GalsaRel.LobbyCentral.AppServer.Remoting {

    [Serializable]
    public class TaskDS {
        public LobbyCentralTask Task { get; set; }
        public List<string> Email { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate {  get; set;  }
        public int Period {  get;  set;  }
        public LobbyCentralTaskPeriod PeriodType {  get;  set;  }
        public List<string> FailureNotification {  get;  set;  }

        public int QueueID { get; set; }
        public int LocationID { get; set; }
        public bool IsActive {  get; set;  }
    }

    [Serializable]
    public class TaskDSExt : TaskDS {
        public int LutID { get; set; }
    }
}
