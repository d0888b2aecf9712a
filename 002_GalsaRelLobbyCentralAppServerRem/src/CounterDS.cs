namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Class CounterDS.
    /// </summary>
    [System.Serializable]
    public class CounterDS
    {
        /// <summary>
        /// Gets or sets the counter ID.
        /// </summary>
        /// <value>The counter ID.</value>
        public int CounterID { get; set; }
        /// <summary>
        /// Gets or sets the location ID.
        /// </summary>
        /// <value>The location ID.</value>
        public int LocationID { get; set; }
        /// <summary>
        /// Gets or sets the name of the counter.
        /// </summary>
        /// <value>The name of the counter.</value>
        public string CounterName { get; set; }
        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public GeneralStatusType Status { get; set; }
        /// <summary>
        /// Gets or sets the assigned to.
        /// </summary>
        /// <value>The assigned to.</value>
        public int AssignedTo { get; set; }
    }
}
