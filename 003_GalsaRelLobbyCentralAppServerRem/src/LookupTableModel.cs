/*
 * Serializable lookup table row; the three text fields start empty, while Data is a byte array
 * that stays null unless assigned.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable()]
    public class LookupTableModel : BaseDS
    {
        public int LutItemID { get; set; }
        public int LutTableID { get; set; }
        public string ItemName { get; set; } = "";
        public string ItemValue { get; set; } = "";
        public string ExtDesc { get; set; } = "";
        public int ItemStatus { get; set; }
        public int ItemTypeID { get; set; }
        public byte[] Data { get; set; }
    }
}
