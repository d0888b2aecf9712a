using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Reflection;

namespace GalsaRel.Utils.Data
{
    /// <summary>
    /// Static helpers that read typed values from table rows and view rows, substituting a fixed
    /// default when the stored value is empty or DBNull.
    /// </summary>
    public class DataTools
    {
        /// <summary>
        /// This function will create a data table based on the data view that is passed into it.
        /// The functional difference between this and an AsTable function is that this one will
        /// handle recent data changes in the data view.
        /// </summary>
        /// <param name="obDataView">A data view that is used to create the new table</param>
        /// <returns>A data table based on the provided data view</returns>
        public static DataTable CreateTable(DataView obDataView)
        {
            //Throw an error if anything that indicates a failure to create the datatable from the
            //data view is found.
            if (obDataView == null)
            {
                throw new ArgumentNullException("DataView", "Invalid DataView object specified");
            }

            //Instantiate the result
            DataTable obTable = obDataView.Table.Clone();
            // Index into sColumnList, advanced once per column, so the array ends up in the same
            // order as the cloned table's columns.
            int iColumn = 0;

            //Enumerate the columns in the datatable and convert them to an array.  This is done
            //to prevent errors when enumerating over all the columns in the datatable when there
            //are recent changes in the datatable.
            string[] sColumnList = new string[obTable.Columns.Count];
            foreach (DataColumn obColumn in obTable.Columns)
            {
                sColumnList[iColumn++] = obColumn.ColumnName;
            }

            //Enumerate all columns in the datarow and copy them into the result datatable.  This
            //is done to prevent errors when there are recent changes in the datatable.
            System.Collections.IEnumerator obEnumerator = obDataView.GetEnumerator();
            while (obEnumerator.MoveNext())
            {
                DataRowView obSourceRow = (DataRowView)obEnumerator.Current;
                // NewRow only builds a detached row with the cloned schema, so Rows.Add below is
                // still needed to put it in the result table.
                DataRow obNewRow = obTable.NewRow();
                try
                {
                    foreach (string s in sColumnList)
                    {
                        obNewRow[s] = obSourceRow[s];
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is kept: the original exception type and stack trace are
                    // lost to callers.
                    throw new Exception(ex.Message);
                }
                obTable.Rows.Add(obNewRow);
            }

            return obTable;
        }

        /// <summary>
        /// Returns default(T) for a null or empty value instead of parsing. For an enum this is the
        /// member whose value is zero, or plain 0 if no member has that value.
        /// </summary>
        public static T GetEnumeratorByValue<T>(string value)
        {
            try
            {
                T returnValue = default(T);

                if (!string.IsNullOrEmpty(value))
                {
                    // Enum.Parse is case-sensitive here and also accepts numeric text such as "2",
                    // even where no member has that value.
                    returnValue = (T)Enum.Parse(typeof(T), value);
                }

                return returnValue;
            }
            catch (Exception ex)
            {
                // Message format is Type.Method:message stacktrace. The inner stack trace is kept
                // only as text, not as an inner exception.
                throw new System.Exception(string.Format("{0}.{1}:{2} {3}",
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public static string GetDataRowString(DataRowView row, string columnName)
        {
            try
            {
                string value = GetDataRowForType<string>(row, columnName);
                if (!string.IsNullOrEmpty(value))
                    return value;
                else
                    return "";
            }
            catch (Exception ex)
            {
                throw new System.Exception(string.Format("{0}.{1}:{2} {3}",
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public static DateTime GetDataRowDate(DataRowView row, string columnName)
        {
            try
            {
                DateTime value = GetDataRowForType<DateTime>(row, columnName);

                // DBNull and DateTime.MinValue both come back as default(DateTime), and both are
                // mapped to 1 January 1900.
                if (value == default(DateTime))
                    return new DateTime(1900, 1, 1);
                else
                    return value;
            }
            catch (Exception ex)
            {
                throw new System.Exception(string.Format("{0}.{1}:{2} {3}",
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public static T GetDataRowForType<T>(DataRowView row, string columnName)
        {
            try
            {
                T returnValue = default(T);

                // Throws if the view's table has no column by this name. The error is then
                // rethrown below with this method's name.
                object row_value = row[columnName];

                if (row_value != System.DBNull.Value)
                {
                    // For a Nullable<T> target such as int?, the value is converted to int first,
                    // because Convert.ChangeType cannot target Nullable types. A DBNull value then
                    // yields null.
                    Type t = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                    returnValue = (T)Convert.ChangeType(row_value, t);
                }

                return returnValue;
            }
            catch (Exception ex)
            {
                throw new System.Exception(string.Format("{0}.{1}:{2} {3}",
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Turns a null string into an empty one and returns other values unchanged.
        /// </summary>
        public static string ConvertNullString(string value)
        {
            try
            {
                if (string.IsNullOrEmpty(value))
                    return "";
                else
                    return value;
            }
            catch (Exception ex)
            {
                throw new System.Exception(string.Format("{0}.{1}:{2} {3}",
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
    }
}
