/*
 * Serializable pairing of a minute count with a color code string that defaults to "#000000".
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable()]
    public class ListAlertColorModel
    {
        public int Id { get; set; }
        public int Minutes { get; set; }
        public string ColorCode { get; set; } = "#000000";
    }
}
