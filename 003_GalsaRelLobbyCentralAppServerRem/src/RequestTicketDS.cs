/*
 * Serializable ticket entry tying a request, queue and user to seen and out times, comments and a
 * ticket action; none of its auto-properties have defaults.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable()]
    public class RequestTicketDS : BaseDS
    {
        public int TicketID { get; set; }
        public int RequestID { get; set; }
        public int QueueID { get; set; }
        public int UserID { get; set; }
        public DateTime TimeSeen { get; set; }
        public DateTime TimeOut { get; set; }
        public string Comments { get; set; }
        public TicketActionType TicketAction { get; set; }
    }
}
