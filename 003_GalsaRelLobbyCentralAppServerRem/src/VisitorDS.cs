/*
 * Carries one visit record as a serializable data object: its location, customer, host, times,
 * status, privacy flag, image and badge. Each field is read and written through a plain property
 * with no checks, so any value passes through unchanged. Only BadgeNumber is given a starting
 * value.
 */
using System;
namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
	[Serializable()]
	public class VisitorDS : BaseDS
	{
		#region private variables
        /// <summary>
        /// These fields map one-to-one onto the properties below; the numbers start at 0, isPrivate
        /// at false and each DateTime at DateTime.MinValue.
        /// </summary>
        private int visitorID;
        private int locationID;
        private DateTime visitDate;
        private int customerID;
        private DateTime timeIn;
        private DateTime timeSeen;
        private DateTime timeOut;
        private DateTime scheduledDateTime;
        private string visitReason;
        private int status;
        private int hostEmployee;
        private int hostStatus;
        private int createdBy;
		private bool isPrivate;
		#endregion private variables

		#region properties
        /// <summary>
        /// Null until set, and serialized with the rest of the object.
        /// </summary>
        public byte[] ImageData { get; set; }
        public string BadgeNumber { get; set; }
        /// <summary>
        /// BadgeNumber starts empty rather than null, while VisitReason and ImageData stay null.
        /// </summary>
        public VisitorDS()
		{
			BadgeNumber = "";
		}
		public bool IsPrivate
		{
			get{return isPrivate;}
			set{isPrivate = value;}
		}
 		public int CreatedBy
		{
			get{ return createdBy;}
			set{createdBy = value;}
		}
	
		public int CustomerID
		{
			get{ return customerID;}
			set{customerID = value;}
		}
	
		public int HostEmployee
		{
			get{ return hostEmployee;}
			set{hostEmployee = value;}
		}
	
		public int HostStatus
		{
			get{ return hostStatus;}
			set{hostStatus = value;}
		}
	
		public int LocationID
		{
			get{ return locationID;}
			set{locationID = value;}
		}

		public DateTime ScheduledDateTime
		{
			get{ return scheduledDateTime;}
			set{scheduledDateTime = value;}
		}

	
		public int Status
		{
			get{ return status;}
			set{status = value;}
		}
	
		public DateTime TimeIn
		{
			get{ return timeIn;}
			set{timeIn = value;}
		}

		public DateTime TimeOut
		{
			get{ return timeOut;}
			set{timeOut = value;}
		}
	
		public DateTime TimeSeen
		{
			get{ return timeSeen;}
			set{timeSeen = value;}
		}

		public DateTime VisitDate
		{
			get{ return visitDate;}
			set{visitDate = value;}
		}
	
	
		public int VisitorID
		{
			get{ return visitorID;}
			set{visitorID = value;}
		}
	
		public string VisitReason
		{
			get{ return visitReason;}
			set{visitReason = value;}
		}

		#endregion properties
	}
}
