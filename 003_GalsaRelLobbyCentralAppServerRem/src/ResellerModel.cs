/*
 * Serializable reseller profile with support contact details and a list of InstanceModel entries,
 * each describing a company instance with its database connection values, polling interval and
 * license string.
 */
using System;
using System.Collections.Generic;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable()]
    public class ResellerModel
    {
        public string PrivateKey { get; set; }
        public string CompanyName { get; set; }
        public string SupportURL { get; set; }
        public string SupportPhone { get; set; }
        public string SupportEmail { get; set; }
        public string ProductName { get; set; }
        /// <summary>
        /// Instances has no initializer, so it is null until a list is assigned.
        /// </summary>
        public List<InstanceModel> Instances { get; set; }
    }

    [Serializable()]
    public class InstanceModel
    {
        public string Company { get; set; }
        public string CompanyID { get; set; }
        public string DBServer { get; set; }
        public string DBName { get; set; }
        public string DBUsername { get; set; }
        public string DBPassword { get; set; }
        public bool TrustedConnection { get; set; }
        public int PollingInterval { get; set; }
        public string InternalCustomerIDURL { get; set; }
        public string License { get; set; }
    }
}
