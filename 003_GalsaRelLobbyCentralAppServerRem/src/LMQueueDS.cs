/*
 * Describes a queue, mixing public fields and auto-properties; the constructor sets the type to
 * Lobby and attaches empty escalation metadata, so Metadata is not null on new instances.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable()]
    public class LMQueueDS : BaseDS
    {
        public int QueueID;
        public string QueueName;
        public QueueType QueueType { get; set; }
        /// <summary>
        /// QueueStatus is a public field, so unlike QueueType it gets no constructor default and
        /// holds the enum's zero value.
        /// </summary>
        public GeneralStatusType QueueStatus;
        public int LocationID;
        public int MaxWaitTime { get; set; }
        public bool HideFromQMonitor { get; set; }
        public QueueMetaData Metadata { get; set; }

        public LMQueueDS()
        {
            // New queues default to the Lobby type.
            QueueType = QueueType.Lobby;
            Metadata = new QueueMetaData();
        }
    }

    [Serializable()]
    public class QueueMetaData
    {
        public int EscalateRequestMin { get; set; }
        public string EscalationEmail { get; set; }

        public QueueMetaData()
        {
            EscalateRequestMin = 0;
            EscalationEmail = "";
        }
    }
}
