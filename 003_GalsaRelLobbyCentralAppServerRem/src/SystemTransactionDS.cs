/*
 * Serializable audit record of one logged activity; unlike the other records it does not derive
 * from BaseDS, and its empty constructor leaves Activity null.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable]
    public class SystemTransactionDS
    {
        public int AuditID { get; set; }
        public DateTime TranDateTime { get; set; }
        public string Activity{ get; set; }
        public int UserID{ get; set; }
        public SystemTransactionAuditType LogType { get; set; }

        public SystemTransactionDS()
        {
        }
    }
}
