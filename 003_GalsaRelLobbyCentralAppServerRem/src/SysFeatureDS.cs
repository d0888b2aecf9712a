/*
 * Serializable set of feature switches plus a license count and a kiosk trial expiry date; all are
 * plain auto-properties with no defaults.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable()]
    public class SysFeatureDS : BaseDS
    {
        public bool Core { get; set; }
        public bool Site { get; set; }
        public bool Kiosk { get; set; }
        public bool LcResv { get; set; }
        public bool LcWeb { get; set; }
        public bool QMonitor { get; set; }

        /// <summary>
        /// ServiceCenterWeb is marked Obsolete, so any use of it raises an obsolete warning at
        /// build time.
        /// </summary>
        [Obsolete] public bool ServiceCenterWeb { get; set; }
        public bool Enterprise { get; set; }
        public bool Subscription { get; set; }
        public DateTime VisitorKioskTrialExpire { get; set; }
        public bool VisitorKiosk { get; set; }
        public int LicenseCount { get; set; }
    }
}
