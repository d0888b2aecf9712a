/*
 * DBParameter holds one name and value with an optional type. ParamHash keeps them in the order
 * they were added, and DBFactory copies each one into an SqlParameter.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace GalsaRel.DatabaseManager
{

    [Serializable]
    public class DBParameter
    {
        public string Parameter { get; set; }
        public object Value { get; set; }
        /// <summary>
        /// Held as object so that null can mean no type was given; DBFactory converts a non-null
        /// value to DbType through its name.
        /// </summary>
        public object DBType { get; set; }
        public int Size { get; set; }
    }

    public class ParamHash
    {
        /// <summary>
        /// Keeps insertion order and allows duplicates, so adding the same name twice produces two
        /// SqlParameters with that name.
        /// </summary>
        public List<DBParameter> parameters { get; private set; }
        public ParamHash()
        {
            parameters = new List<DBParameter>();
        }

        public void Add(string sqlVariable, object value)
		{
			AddToHash(sqlVariable, value, null);
		}

		public void Add(string sqlVariable, object value, DbType dbType)
		{
			AddToHash(sqlVariable, value, dbType);
		}

        private void AddToHash(string sqlVariable, object value, object dbType)
		{
			try
			{
				DBParameter pm = new DBParameter();
				pm.Parameter = sqlVariable;
				pm.Value = value;
				pm.DBType = dbType;

				parameters.Add(pm);
			}
			catch (Exception ex)
			{
				throw new Exception("ParamHash.AddToHash:  " + ex.Message);
			}
		}
    }
}
