/*
 * Holds one named parameter value with an optional type and a length, all set through the
 * constructor and changeable afterwards.
 */
using System;

namespace GalsaRel.DatabaseManager
{

    [Serializable]
    public class Parameters
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public object DBType { get; set; }
        public int Length { get; set; }
        public Parameters(string name, object value, object DBType, int length)
        {
            this.Name = name;
            this.Value = value;
            this.DBType = DBType;
            this.Length = length;
        }
    }
}
