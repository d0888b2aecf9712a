/*
 * Base class for the remoted server objects: it builds connection strings, runs parameterized SQL
 * through DBFactory, and turns DataRow columns into typed values with fixed defaults. Each query
 * method follows the same order: GetConnectionString chooses PrimaryConnect or
 * DBFactory.ConnectionString, rewrites the database key to master and returns the real database
 * name, which is set as the factory's TargetDatabase; then SetCommands attaches the
 * isolation-level commands before the query runs. Derived classes such as RCompany pass their SQL
 * and a ParamHash to GetSingleRow, GetRows and WriteSingleRow. Failures are rethrown as plain
 * Exceptions carrying the declaring type, method name, message and usually the stack trace.
 */
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using log4net;
using System;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Web.Script.Serialization;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    public class RBase : MarshalByRefObject
    {
        /// <summary>
        /// Logger named "PrimaryLog", fetched in the constructor; derived classes write to it, for
        /// example in RComm's event raising and in ThrowException.
        /// </summary>
        protected readonly ILog log;

        /// <summary>
        /// When null or empty, queries use DBFactory.ConnectionString; any other value replaces it,
        /// and SetSystemOption passes it on to LookupTable so option writes use the same database.
        /// </summary>
        public string PrimaryConnect { get; set; }
        #region constructors and destructors

        public RBase()
        {
            log = log4net.LogManager.GetLogger("PrimaryLog");
        }
        #endregion

        #region Error Handling

        /// <summary>
        /// The message argument is only logged, together with the original exception. The thrown
        /// text is built from GetCurrentMethod, which here is ThrowException itself, so the prefix
        /// always names RBase.ThrowException, followed by e.Message.
        /// </summary>
        protected void ThrowException(GeneralExceptionType exceptionType, string message, Exception e)
        {
            log.Error(message, e);
            throw new Exception(string.Format("{0}.{1}: {2}",System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message));
        }
        #endregion

        #region common methods

        public DateTime GetServerTime()
        {
            // Server local time; GetServerUTCTime gives the same instant in UTC, so clients can
            // compare clocks without knowing the server's time zone.
            return DateTime.Now;
        }

        public DateTime GetServerUTCTime()
        {
            return DateTime.UtcNow;
        }

        public string GetConnectionString(out string databaseName)
        {
            try
            {
                databaseName = "";
                // A non-empty PrimaryConnect wins over the factory default; null and "" are
                // treated alike.
                bool isAdmin = (PrimaryConnect == null || PrimaryConnect.Equals("")) ? false : true;

                string connectString = "";
                var sb = new StringBuilder();

                if (!isAdmin)
                {
                    connectString = DBFactory.ConnectionString;
                }
                else
                {
                    connectString = PrimaryConnect;
                }

                // Each ';' segment is split on '=' and tokenStr2[1] is read, so every segment
                // needs an '='; a segment without one, such as the empty one left by a trailing
                // ';', throws and is rewrapped by the catch below.
                string[] tokenStr = connectString.Split(';');

                foreach (string str in tokenStr)
                {
                    string[] tokenStr2 = str.Split('=');
                    string val = "";
                    // The key match is case-insensitive but exact, so "Database" matches while "
                    // Database" with a leading space does not. Example: "Server=s1;Database=Lobby"
                    // sets databaseName to "Lobby" and returns "Server=s1;Database=master;".
                    if (tokenStr2[0].ToLower().Equals("database"))
                    {
                        databaseName = tokenStr2[1];
                        val = "master";
                    }
                    else
                    {
                        val = tokenStr2[1];
                    }

                    // Each rebuilt segment ends with ';', so the result always has a trailing
                    // semicolon even when the input had none.
                    sb.AppendFormat("{0}={1};", tokenStr2[0], val);
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /*
         * Add Pre and Post command to set the ISOLATIONLEVEL
         */
        private DBFactory SetCommands(DBFactory dbFactory)
        {
            try
            {
                // The pre command sets READ UNCOMMITTED and the post command sets READ COMMITTED.
                // The same factory instance is returned, so callers that reassign db still hold
                // one object.
                dbFactory.PreProcessorCommand = "SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED;";
                dbFactory.PostProcessorCommand = "SET TRANSACTION ISOLATION LEVEL READ COMMITTED;";
                return dbFactory;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public object GetSingleValue(ParamHash paramHash, string SQL, string fieldName)
        {
            try
            {
                DBFactory db = new DBFactory();
                string databaseName = "";
                string connectString = GetConnectionString(out databaseName);
                // The connection string now points at master, and the real database name travels
                // separately through TargetDatabase.
                db.TargetDatabase = databaseName;

                db = SetCommands(db);

                // Returns the value of fieldName as an untyped object; the generic overload below
                // converts it.
                return db.ExecuteQueryForSingleColumn(SQL, CommandType.Text, paramHash, fieldName, connectString);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public T GetSingleValue<T>(ParamHash paramHash, string SQL, string fieldName)
        {
            try
            {
                T value = default(T);
                object obj = GetSingleValue(paramHash, SQL, fieldName);
                // Nullable targets are converted to their underlying type, so int? converts as
                // int. A null or DBNull result cannot be changed to a value type, so it surfaces
                // as a wrapped exception rather than as default(T).
                Type t = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                value = (T)Convert.ChangeType(obj, t);
                return value;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public void SetSystemOption(LUTTableID tableID, string optionName, int itemStatus, string itemValue)
        {
            // Shorter overloads pass itemTypeID 0 and extDesc "", so they also clear ExtDesc on an
            // existing item.
            SetSystemOption(tableID, optionName, itemStatus, itemValue, 0, "");
        }

        public void SetSystemOption(LUTTableID tableID, string optionName, int itemStatus, string itemValue, int itemTypeID)
        {
            SetSystemOption(tableID, optionName, itemStatus, itemValue, itemTypeID, "");
        }

        public void SetSystemOption(LUTTableID tableID, string optionName, int itemStatus, string itemValue, int itemTypeID, string extDesc)
        {
            try
            {

                LookupTable lut = new LookupTable();
                lut.PrimaryConnect = this.PrimaryConnect;
                // The lookup is by table, option name and item type, so the same name with another
                // itemTypeID is a separate item.
                LookupTableModel lutItem = lut.GetItem((int)tableID, optionName, itemTypeID);

                // A LutItemID of 0 means no item was found. Only a new item gets its table, name,
                // status and type filled, so an existing item keeps its stored ItemStatus even
                // when itemStatus differs.
                if (lutItem.LutItemID == 0)
                { //New Item
                    lutItem.LutTableID = (int)tableID;
                    lutItem.ItemName = optionName;
                    lutItem.ItemStatus = itemStatus;
                    lutItem.ItemTypeID = itemTypeID;
                }

                // The value is always overwritten, while ExtDesc is left untouched only when
                // extDesc is null.
                lutItem.ItemValue = itemValue;

                if (extDesc != null)
                    lutItem.ExtDesc = extDesc;

                lut.WriteLUTItem(lutItem, 0);

            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public DataRow GetSingleRow(ParamHash paramHash, string SQL)
        {
            try
            {
                DBFactory db = new DBFactory();
                string databaseName = "";
                string connectString = GetConnectionString(out databaseName);
                db.TargetDatabase = databaseName;

                db = SetCommands(db);

                DataTable dt = db.ExecuteQuery(SQL, CommandType.Text, paramHash, connectString);
                // Only the first row is returned and any others are ignored. A result with no rows
                // gives null, which callers must check; RCompany.GetCompany then returns an empty
                // CompanyDS.
                if (dt.Rows.Count > 0)
                {
                    return dt.Rows[0];
                }

                return null;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public DataSet GetRows(string SQL)
        {
            // A null ParamHash is passed for SQL that has no parameters.
            return GetRows(null, SQL);
        }

        public DataSet GetRows(ParamHash paramHash, string SQL)
        {
            try
            {
                DBFactory db = new DBFactory();
                string databaseName = "";
                string connectString = GetConnectionString(out databaseName);
                db.TargetDatabase = databaseName;

                db = SetCommands(db);
                // Returns the whole DataSet; callers such as RCompany.FindCompanies read
                // Tables[0].
                return db.ExecuteQueryForDataset(SQL, CommandType.Text, paramHash, connectString);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public int DeleteSingleRow(ParamHash paramHash, string SQL)
        {
            try
            {
                DBFactory db = new DBFactory();
                string databaseName = "";
                string connectString = GetConnectionString(out databaseName);
                db.TargetDatabase = databaseName;

                db = SetCommands(db);
                // Returns the count reported by ExecuteQueryForWrite; the SQL alone decides how
                // many rows are affected.
                return db.ExecuteQueryForWrite(SQL, CommandType.Text, paramHash, connectString);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public object WriteSingleRow(ParamHash paramHash, string SQL)
        {
            try
            {
                int ret = 0;
                // The record count is discarded; callers that must tell whether anything was
                // written use the three-argument overload.
                return WriteSingleRow(paramHash, SQL, out ret);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public object WriteSingleRow(ParamHash paramHash, string SQL, out int recs)
        {
            try
            {
                DBFactory db = new DBFactory();
                string databaseName = "";
                string connectString = GetConnectionString(out databaseName);
                db.TargetDatabase = databaseName;

                db = SetCommands(db);

                object ret = null;

                // recs is the count from ExecuteQueryForWrite and ret is the object the factory
                // returns. RCompany.WriteCompany converts ret to the new ID only when recs > 0 and
                // it inserted a row.
                recs = db.ExecuteQueryForWrite(SQL, CommandType.Text, paramHash, connectString, out ret);

                return ret;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public static bool IsJSON(string valueToCheck)
        {
            try
            {
                // Only the first character is checked and nothing is parsed: "{x" returns true,
                // while " {}" with a leading space, null and "" return false.
                if (!string.IsNullOrEmpty(valueToCheck))
                {
                    if (valueToCheck.StartsWith("{") || valueToCheck.StartsWith("["))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
        public static bool IsJsonValid<TSchema>(string value) where TSchema : new()
        {
            try
            {
                bool retVal = false;
                JavaScriptSerializer js = new JavaScriptSerializer();
                // Any deserialization exception is swallowed and yields false, so callers learn
                // only whether the text can be read as TSchema, not why it failed.
                try
                {
                    TSchema def = js.Deserialize<TSchema>(value);
                    retVal = true;
                }
                catch
                {
                }
                return retVal;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));

            }
        }


        #endregion

        #region IMPORTANT string columns may be undefined

        /// <summary>
        /// Lengthify shortens string to MAX length
        /// </summary>
        public string Lengthify(string source, int maxLen)
        {
            try
            {
                // Example: ("abcdef", 3) gives "abc" and ("ab", 3) gives "ab". A null source or a
                // negative maxLen throws, and the catch rewraps it.
                if (source.Length > maxLen)
                    return source.Substring(0, maxLen);
                else
                    return source;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public string ToString(DataRow row, string columnName)
        {
            try
            {
                // GetDataRowForType already turns a missing column or DBNull into "", so this
                // returns "" in those cases as well.
                string value = GetDataRowForType<string>(row, columnName);

                if (!string.IsNullOrEmpty(value))
                    return value;

                return "";
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public string ToString(DataRowView row, string columnName)
        {
            try
            {
                string value = GetDataRowViewForType<string>(row, columnName);

                if (!string.IsNullOrEmpty(value))
                    return value;

                return "";
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// ToDate guarantees that a valid date will be returned 01/01/1900 over a DBNull
        /// </summary>
        public System.DateTime ToDate(DataRow row, string columnName)
        {
            try
            {
                // A missing column or DBNull leaves default(DateTime), which becomes 1 Jan 1900; a
                // stored 0001-01-01 is mapped the same way.
                DateTime value = GetDataRowForType<DateTime>(row, columnName);

                if (value == default(DateTime))
                    return new DateTime(1900, 1, 1);

                return value;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public System.DateTime ToDate(DataRowView row, string columnName)
        {
            try
            {
                // Same rule as the DataRow overload, reading through the view's underlying table.
                DateTime value = GetDataRowViewForType<DateTime>(row, columnName);

                if (value == default(DateTime))
                    return new DateTime(1900, 1, 1);

                return value;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// ToInt returns either a valid integer or 0 to ensure no null errors
        /// </summary>
        public int ToInt(DataRow row, string columnName)
        {
            try
            {
                // A missing column or DBNull gives 0, so a stored 0 and an absent value look the
                // same to callers.
                return GetDataRowForType<int>(row, columnName);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public int ToInt(DataRowView row, string columnName)
        {
            try
            {
                return GetDataRowViewForType<int>(row, columnName);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Returns a valid type if it exists in the DataTable regular types returned by default otherwise.
        /// </summary>
        public T GetDataRowViewForType<T>(DataRowView row, string columnName)
        {
            try
            {
                T value = default(T);

                // Columns are looked up on the view's underlying table, while the value is read
                // through the view indexer.
                if (row.Row.Table.Columns.Contains(columnName))
                {
                    object obj = row[columnName];

                    if (obj != DBNull.Value)
                    {
                        Type t = System.Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);

                        // Enums are built with Enum.ToObject from the stored number, so a stored
                        // int 2 becomes the member whose value is 2; the column must hold an
                        // integral value.
                        if (t.IsEnum)
                        {
                            value = (T)Enum.ToObject(t, obj);
                        }
                        else
                        {
                            // Convert.ChangeType applies Convert's rules, so a decimal 3.7 read as
                            // int becomes 4, and text that does not parse throws and is rewrapped.
                            value = (T)Convert.ChangeType(obj, t);
                        }
                    }
                }

                // When T is string, a null value becomes "". Other reference types stay null.
                if (value == null)
                {
                    if (typeof(T) == typeof(string)) value = (T)Convert.ChangeType(string.Empty, typeof(String));
                    if (typeof(T) == typeof(DateTime)) value = (T)Convert.ChangeType(new DateTime(1900, 1, 1), typeof(DateTime));
                }

                return value;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Returns a valid type if it exists in the DataTable regular types returned by default otherwise.
        /// </summary>
        public T GetDataRowForType<T>(DataRow row, string columnName)
        {
            try
            {
                T value = default(T);
                // A column missing from the table is not an error: the method falls through with
                // default(T), so callers can read optional columns.
                if (row.Table.Columns.Contains(columnName))
                {
                    object obj = row[columnName];

                    if (obj != DBNull.Value)
                    {
                        Type t = System.Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);

                        if (t.IsEnum)
                        {
                            // Same conversion rules as the DataRowView overload above; for
                            // nullable enums the underlying enum type is used, and the result is
                            // boxed back into T.
                            value = (T)Enum.ToObject(t, obj);
                        }
                        else
                        {
                            value = (T)Convert.ChangeType(obj, t);
                        }
                    }
                }

                // A missing column or DBNull with T = string returns "" instead of null, which
                // ToString relies on.
                if (value == null)
                {
                    if (typeof(T) == typeof(string)) value = (T)Convert.ChangeType(string.Empty, typeof(String));
                    if (typeof(T) == typeof(DateTime)) value = (T)Convert.ChangeType(new DateTime(1900, 1, 1), typeof(DateTime));
                }

                return value;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        #endregion
    }
}
