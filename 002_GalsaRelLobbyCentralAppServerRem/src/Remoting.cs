/*
 * Declares public delegate signatures for queue, text-message, monitor, message, appointment
 * check-in and user-status callbacks, plus enumerations for report tasks, task periods, import
 * field kinds and badge states, with no executable logic.
 */
using System;

using System.Security.Cryptography;

using System.Resources;
using GalsaRel.DatabaseManager;

using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;


using System.Data.SqlClient;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
	#region Delegates
	public delegate void ReceiveUpdateHandler(object sender, int queueID);
	/// <summary>
	/// Same as ReceiveUpdateHandler but also carries the location identifier.
	/// </summary>
	public delegate void ReceiveUpdateHandler2(object sender, int queueID, int locationID);
	public delegate void ReceiveTextMessageHandler(object sender, int userFrom, int userTo, int msgID, string sessionID);
	public delegate void ReceiveMonitorUpdateHandler(object sender, int locationID, string customerName, string queueName, string agentName, string mobile);
	public delegate void ReceiveMessageHandler(object sender, MessageDS messageDS);
	public delegate void ReceiveAppointmentCheckInHandler(object sender, int locationID, int userID, int requestID, string name, NotifyType notifyType);
	public delegate void ReceiveUserStatusUpdateHandler(object sender, int userID, LoginStatus loginStatus);

	#endregion Delegates

	public enum LobbyCentralTask
	{
		DailyReport = 0,
		MonthlyReport = 1
	}

	public enum LobbyCentralTaskPeriod
	{
		Days = 0,
		Hours = 1
	}

	[Serializable]
	public enum FieldType : int
	{
		/// <summary>
		/// Ignore is zero, so a default or unset FieldType value means the field is skipped.
		/// </summary>
		Ignore = 0,
		InternalID = 1,
		FirstName = 2,
		LastName = 3,
		Address1 = 4,
		Address2 = 5,
		City = 6,
		State = 7,
		Zip = 8,
		Phone = 9,
		AccountNumber = 10
	}

	public enum BadgeStatus : int
	{
		/// <summary>
		/// Zero is Uninssued, so a default BadgeStatus value reads as Uninssued.
		/// </summary>
		Uninssued = 0,
		Issued = 1,
		Revoked = 2
	}
}
