/*
 * Serializable record of one LUT item, carried by value across the remoting layer; the constructor
 * sets ItemName, ItemValue and ExtDesc to empty strings, leaving Data null and the numbers zero.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable]
	public class LUTDS:BaseDS
	{

        public int LutItemID {get;set;}
        public int LutTableID { get; set; }
        public string ItemName { get; set; }
        public int ItemStatus { get; set; }
        public string ItemValue { get; set; }
        public int ItemTypeID { get; set; }
        public string ExtDesc { get; set; }
        public byte[] Data { get; set; }

        public LUTDS()
        {
            ItemName = "";
            ItemValue = "";
            ExtDesc = "";
        }
		
	}
}
