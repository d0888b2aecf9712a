/*
 * Holds one message between two user ids (text, send time, priority, an IM flag and a session id)
 * as a serializable data object whose properties just read and write their fields with no checks.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{	
	/// <summary>
	/// Serializable lets the runtime serialize instances, so any field added here must also be
	/// serializable.
	/// </summary>
	[Serializable]
	public class MessageDS : BaseDS
	{
		public MessageDS()
		{
		}
		#region Private Fields
		private long messageID;
		private int userFrom;
		private int userTo;
		private string message;
		private DateTime dateTimeSent; // When the message was sent.
		private int priority;
		private bool useIM;
		#endregion

		#region Public Properties
		/// <summary>
		/// Auto-implemented, so unlike the other properties it has no named backing field.
		/// </summary>
		public String SessionID
		{
			get;
			set;
		}

		public bool UseIM
		{
			get{return useIM;}
			set{useIM = value;}
		}
		
		public DateTime DateTimeSent
		{
			get{return dateTimeSent;}
			set {dateTimeSent = value;}
		}


		public String Message
		{
			get{return message;}
			set{message = value;}
		}

		public long MessageID
		{
			get{return messageID;}
			set{messageID = value;}
		}

		public int Priority
		{
			get{return priority;}
			set {priority = value;}
		}

		public int UserFrom
		{
			get{return userFrom;}
			set{userFrom = value;}
		}

		public int UserTo
		{
			get{return userTo;}
			set{userTo = value;}
		}
		#endregion
	}
}
