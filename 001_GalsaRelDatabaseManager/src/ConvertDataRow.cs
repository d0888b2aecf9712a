/*
 * Reads typed values out of DataRow or DataRowView cells by column name. Every typed helper
 * funnels into the generic ToType<T> pair, which maps DBNull to default(T), parses enums from the
 * cell's text and otherwise uses Convert.ChangeType against the nullable's underlying type. The
 * string and date helpers then replace empty results with fixed fallbacks. Failures are rethrown
 * as a plain Exception whose message carries the class, the method, the original message and the
 * stack trace.
 */
using System;
using System.Data;
using System.Reflection;

namespace GalsaRel.DatabaseManager
{
    public class ConvertDataRow
    {
        #region UNKNOWN space
        /// <summary>
        /// Returns "" rather than null when the cell is DBNull or converts to an empty string, so
        /// callers can use the result without null checks.
        /// </summary>
        public static string ToString(DataRow row, string columnName)
		{
			try
			{
				string temp = ToType<string>(row, columnName);

				if (temp != null && temp.ToString().Length > 0)
				{
					return temp;
				}
				else
				{
					return "";
				}
			}
			catch (Exception ex)
			{
				// Builds a new Exception whose message starts with
				// "GalsaRel.DatabaseManager.ConvertDataRow.ToString:" followed by the inner
				// message and stack trace; only that text is carried over, not the inner exception
				// object.
				throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}

		}

		public static string ToString(DataRowView row, string columnName)
		{
			try
			{
				string temp = ToType<string>(row, columnName);

				if (temp != null && temp.ToString().Length > 0)
				{
					return temp;
				}
				else
				{
					return "";
				}
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}

		}

        /// <summary>
        /// DBNull yields default(DateTime), which is 0001-01-01, and that is swapped for
        /// 1900-01-01. A cell that really holds 0001-01-01 at midnight is mapped the same way,
        /// because the two cases can't be told apart here.
        /// </summary>
        public static DateTime ToDate(DataRow row, string columnName)
		{
			try
			{
				var temp = ToType<DateTime>(row, columnName);
				if (temp == default(DateTime))
				{
					return new DateTime(1900, 1, 1);
				}
				return temp;
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}

		public static DateTime ToDate(DataRowView row, string columnName)
		{
			try
			{
				var temp = ToType<DateTime>(row, columnName);
				if (temp == default(DateTime))
				{
					return new DateTime(1900, 1, 1);
				}
				return temp;
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}

        /// <summary>
        /// DBNull becomes 0 through default(int). A non-numeric value makes ChangeType throw; that
        /// error is wrapped once by ToType and then wrapped again here.
        /// </summary>
        public static int ToInt(DataRow row, string columnName)
		{
			try
			{
				return ToType<int>(row, columnName);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}

		public static int ToInt(DataRowView row, string columnName)
		{
			try
			{
				return ToType<int>(row, columnName);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}

        public static T ToType<T>(DataRowView row, string columnName)
		{
			try
			{
				T returnValue = default(T);
				var value = row[columnName];

				if (value != DBNull.Value)
				{

					// Enum.Parse takes either a member name or a number written as text and is
					// case-sensitive. For example, a cell holding "2" becomes the enum value 2.
					if (typeof(T).IsEnum)
					{
						returnValue = (T)Enum.Parse(typeof(T), value.ToString());

					}
					else
					{

						// For T = int? the underlying type is int, so ChangeType converts to int
						// and the boxed result is then unboxed into int?. Passing typeof(int?) to
						// ChangeType directly would throw InvalidCastException.
						var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);

						returnValue = (T)Convert.ChangeType(value, type);
					}

				}
				return returnValue;
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));

			}
		}

		/// <summary>
		/// row[columnName] throws ArgumentException for an unknown column, and that error surfaces
		/// wrapped by the catch below.
		/// </summary>
		public static T ToType<T>(DataRow row, string columnName)
		{
			try
			{
				T returnValue = default(T);
				var value = row[columnName];

				if (value != DBNull.Value)
				{

					if (typeof(T).IsEnum)
					{
						returnValue = (T)Enum.Parse(typeof(T), value.ToString());

					}
					else
					{

						var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);

						returnValue = (T)Convert.ChangeType(value, type);
					}

				}
				return returnValue;
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));

			}
		}
		#endregion
    }
}
