

/*
 * Holds one counter's IDs, name, status and assignment as read-write properties that store any
 * value, null included, without checks.
 */
namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
	public class CounterDS : BaseDS
	{
		private int counterID;
		public int CounterID 
		{
			set { counterID = value; }
			get { return counterID; }
		}

		private int locationID;
		public int LocationID 
		{
			set { locationID = value; }
			get { return locationID; }
		}

		private string counterName;
		public string CounterName 
		{
			set { counterName = value; }
			get { return counterName; }
		}

		private int status;
		public int Status 
		{
			set { status = value; }
			get { return status; }
		}

		private int assignedTo;
		public int AssignedTo 
		{
			set { assignedTo = value; }
			get { return assignedTo; }
		}

		/// <summary>
		/// Leaves every field at its default: zero for the ints, null for CounterName.
		/// </summary>
		public CounterDS()
		{
		}
	}
}
