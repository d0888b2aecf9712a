using System;
using System.Collections.Generic;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Structure to define custom field value parameters
    /// </summary>
    [Serializable]
    public class CustomFieldValue
    {
        /// <summary>
        /// Whether or not the value should be shown in the service code screen
        /// </summary>
        public Boolean ShowInService { get; set; }
        /// <summary>
        /// Whether or not the value should be shown in the QMonitor when a customer is assigned to a service request
        /// </summary>
        public Boolean ShowInQMonitor { get; set; }
        /// <summary>
        /// Whether or not the value should be shown in the Pending List when a customer is assigned to a service request
        /// </summary>
        public Boolean ShowInPendingList { get; set; }
        /// <summary>
        /// XML for mapping these field to the correct input type and values in case the field is a picklist or multi-valued checkbox
        /// </summary>
        public String FieldValues { get; set; }
    }
}
