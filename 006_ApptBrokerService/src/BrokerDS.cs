/*
 * Plain data classes carry broker requests, queue and location listings, reservations, staff and
 * appointment bookings as settable properties with no logic. All but OutputObject are marked
 * Serializable. LCQueue nests a list of LCService, LCReservations nests blackout dates from the
 * imported remoting types, and OutputObject pairs an AppointmentResponseObject with an untyped
 * payload. Unset members keep the language defaults: 0 for int, null for strings and lists,
 * DateTime.MinValue for dates.
 */
using System;
using System.Collections.Generic;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;


namespace ApptBrokerService
{
    /// <summary>
    /// Holds an outgoing and an incoming string payload side by side, with an int Status that reads
    /// 0 until it is set.
    /// </summary>
    [Serializable]
    public class BrokerDS
    {
        public int RequestID { get; set; }
        public string OpToken { get; set; }
        public string DataOut { get; set; }
        public string DataIn { get; set; }
        public int Status { get; set; }
    }

    [Serializable]
    public class OPResponse
    {
        public string Token { get; set; }
        public int RequestID { get; set; }
        public string DataIn { get; set; }
    }

    [Serializable]
    public class ResponseObject
    {
        public int ErrorValue { get; set; }
        public string Error { get; set; }
    }


    [Serializable]
    public class SingleResponseObject
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }



    /// <summary>
    /// It has the same two members as ResponseObject but is a separate type, so one cannot be
    /// passed where the other is expected.
    /// </summary>
    [Serializable]
    public class AppointmentResponseObject
    {
        public int ErrorValue { get; set; }
        public string Error { get; set; }
    }


    [Serializable]
    public class LobbyCentralLocation
    {
        public int LocationID { get; set; }
        public string LocationName { get; set; }
    }

     [Serializable]
    public class LCQueue
    {
        public int QueueID { get; set; }
        public string QueueName { get; set; }
        public int QueueStatus { get; set; }

        /// <summary>
        /// Has no initializer, so it stays null until a list is assigned; code that adds services
        /// must create the list first.
        /// </summary>
        public List<LCService> Services { get; set; }
    }

    [Serializable]
    public class LCService
    {
        public int ServiceID { get; set; }
        public string ServiceName { get; set; }
        public int ServiceStatus { get; set; } 
    }


    [Serializable]
    public class LCReservations
    {
        public int TimeZoneOffset { get; set; }
        public string TimeZoneID { get; set; }
        /// <summary>
        /// Times are kept as strings rather than DateTime, so any parsing or comparison is left to
        /// the code that reads them.
        /// </summary>
        public List<string> ReservedTimes { get; set; }
        public List<BlackOutDateDS> BlackOutDates { get; set; }
    }





     [Serializable]
     public class Employee
     {
         public int UserID { get; set; }
         public string FullName { get; set; }
     }



     /// <summary>
     /// Data is typed object, so a reader must cast it to the type it expects; a wrong cast fails
     /// at run time, not at compile time.
     /// </summary>
     public class OutputObject
     {
         public AppointmentResponseObject Response { get; set; }
         public object Data { get; set; }
     }


     [Serializable]
    public class SenderDS
    {
        public int QueueID { get; set; }
        public int LocationID { get; set; }
        public string CustomerName { get; set; }
        public string ReportToName { get; set; }
        public string Counter { get; set; }
        public int RequestID { get; set; }
        public int IsReturn { get; set; }
        public int IsGlobalQueue { get; set; }
    }



     [Serializable]
     public class AppointmentSenderDS
     {
         public int QueueID { get; set; }
         public int LocationID { get; set; }
         public int RequestID { get; set; }
         public string CustomerName { get; set; }
         public int NotifyType { get; set; }
         public int UserID { get; set; }
     }

     /// <summary>
     /// One booking as parsed from a request's name=value pairs. ScheduledDate gives the day and
     /// ScheduledTime the time of day.
     /// </summary>
     [Serializable]
     public class AppointmentObj
     {
         public int LocationID { get; set; }
         public int QueueID { get; set; }
         public int ServiceID { get; set; }
         public int RequestedUserID { get; set; }
         public string OtherServiceDesc { get; set; }
         public string FirstName { get; set; }
         public string LastName { get; set; }
         public string Email { get; set; }
         public string Phone { get; set; }
         public string Comments { get; set; }
         public string CompanyID { get; set; }
         public DateTime ScheduledDate { get; set; }
         public DateTime ScheduledTime { get; set; }
     }

    /// <summary>
    /// The members have fixed negative values of -100, -101 and -102, so the numbers stay the same
    /// even if the order of members changes.
    /// </summary>
    public enum MobileDeviceUserID{ mobileUser = -100, mobileKiosk = -101 , WebScheduler = -102};

}
