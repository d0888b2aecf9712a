/*
 * Serializable record pairing a serial number with a registration name and the date it was added,
 * each a plain get/set property with no validation or defaults.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable()]
    public class KeyDS : BaseDS
    {
        private string serialNumber;
        private string regName;
        private DateTime dateAdded;

        public DateTime DateAdded
        {
            get { return dateAdded; }
            set { dateAdded = value; }
        }

        public string RegName
        {
            get { return regName; }
            set { regName = value; }
        }

        public string SerialNumber
        {
            get { return serialNumber; }
            set { serialNumber = value; }
        }
    }
}
