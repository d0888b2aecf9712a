/*
 * Serializable audit entry whose initializers stamp each new instance with local DateTime.Now, an
 * empty Activity and the Information log type.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable()]
    public class AuditTransactionModel
    {
        public int AuditID { get; set; }
        public int UserID { get; set; }
        public DateTime TranDateTime { get; set; } = DateTime.Now;
        public string Activity { get; set; } = "";
        public SystemTransactionAuditType LogType { get; set; } = SystemTransactionAuditType.Information;
    }
}
