/*
 * Runs SQL Server commands through SqlClient and opens a new connection for each call. Reads go
 * from ExecuteQueryForSingleColumn to ExecuteQuery to ExecuteQueryForDataset, which fills a
 * DataSet. Writes go through the ExecuteQueryForWrite overloads, which run ExecuteNonQuery inside
 * a transaction and commit it. The SQL text of every command is built as a prefix plus the command
 * plus PostProcessorCommand; GetPreprocessorCommand builds the prefix from TargetDatabase and
 * PreProcessorCommand. Parameters come from a ParamHash, the connection string is passed in with
 * each call, and the static properties are shared by all instances.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Text;

namespace GalsaRel.DatabaseManager
{
    public class DBFactory
    {

        /// <summary>
        /// Static, so one value is shared by every DBFactory instance; the execute methods shown
        /// here take their connection string as an argument instead of reading these.
        /// </summary>
        public static string ConnectionString { get; set; }
        public static string ConnectionString2 { get; set; }
        public static string ConnectionString3 { get; set; }
        public static string ConnectionString4 { get; set; }
        public static string ConnectionString5 { get; set; }

        /// <summary>
        /// Shared by all instances. A value of 0 or less leaves SqlCommand's default timeout in
        /// place, because of the CommandTimeout &gt; 0 checks below.
        /// </summary>
        public static int CommandTimeout { get; set; }
        public static int ConnectionTimeout { get; set; }
        /// <summary>
        /// Defaults to null.  If set this is the database to run the SQL in.
        /// </summary>
        public string TargetDatabase { get; set; }
        /// <summary>
        /// Default is empty.  If this is set then the command this class sent will be pre-pended with the text in PreProcessorCommand.
        /// </summary>
        public string PreProcessorCommand { get; set; }
        /// <summary>
        /// Default is empty.  If this is set then the command this class sent will be appened with the text in PostProcessorCommand.
        /// </summary>
        public string PostProcessorCommand { get; set; }

        public DBFactory()
        {
            // Empty means nothing is added before or after the command text.
            PreProcessorCommand = "";
            PostProcessorCommand = "";
        }

        /// <summary>
        /// Builds the prefix placed before every command. For example, TargetDatabase "Sales" with
        /// PreProcessorCommand "SET NOCOUNT ON" gives "USE [Sales]; SET NOCOUNT ON;".
        /// </summary>
        private string GetPreprocessorCommand()
		{
			try
			{
				StringBuilder sb = new StringBuilder();
				if (!string.IsNullOrEmpty(TargetDatabase))
				{
					sb.AppendFormat("USE {0}; ", QuoteDatabaseName(TargetDatabase));
				}
				if (!string.IsNullOrEmpty(PreProcessorCommand))
				{
                    sb.AppendFormat("{0};", PreProcessorCommand);
				}
				return sb.ToString();
			}
			catch (Exception ex)
			{

				throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}

		}

        /// <summary>
        /// Brackets a database name for the USE statement and doubles any ] inside it. For example,
        /// "My]Db" becomes "[My]]Db]". An already bracketed "[My]]Db]" is first unwrapped to
        /// "My]Db", so it gives the same result instead of being bracketed twice.
        /// </summary>
        private static string QuoteDatabaseName(string name)
        {
            if (name.Length > 1 && name.StartsWith("[") && name.EndsWith("]"))
            {
                name = name.Substring(1, name.Length - 2).Replace("]]", "]");
            }
            return "[" + name.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Used only for error text. Any password is replaced by asterisks, and a string the
        /// builder cannot parse is replaced by a fixed placeholder instead of being shown raw.
        /// </summary>
        private static string MaskConnectionString(string connString)
        {
            try
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connString);
                if (!string.IsNullOrEmpty(builder.Password))
                {
                    builder.Password = "*****";
                }
                return builder.ConnectionString;
            }
            catch (Exception)
            {
                return "(unreadable connection string)";
            }
        }
		#region Select Methods
		/// <summary>
		/// Returns the named field of the first row, or null when there are no rows. A DBNull cell
		/// comes back as DBNull.Value, not null, and a fieldName missing from the result throws and
		/// is rethrown wrapped.
		/// </summary>
		public object ExecuteQueryForSingleColumn(string commandText, CommandType cmdType, ParamHash param, string fieldName, string connString)
		{
			try
			{
				DataTable dt = ExecuteQuery(commandText, cmdType, param, connString);

				if (dt != null && dt.Rows.Count > 0)
				{
					return dt.Rows[0][fieldName];
				}
				else
				{
					return null;
				}
			}
			catch (Exception ex)
			{

				throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}

		/// <summary>
		/// Returns only the first table, so any extra result sets from a multi-statement batch are
		/// dropped. If the command yields no result set, Tables[0] throws, and that error is
		/// rethrown wrapped.
		/// </summary>
		public DataTable ExecuteQuery(string commandText, CommandType cmdType, ParamHash param, string connString)
		{
			try
			{
				DataSet data = ExecuteQueryForDataset(commandText, cmdType, param, connString);

				if (data != null)
				{
					return data.Tables[0];
				}
				else
				{
					return null;
				}
			}
			catch (Exception ex)
			{

				throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}

		public DataSet ExecuteQueryForDataset(string commandText, CommandType cmdType, ParamHash param, string connString)
		{
			try
			{
				DataSet data = new DataSet();

				// The connection is not opened here, because SqlDataAdapter.Fill opens a closed
				// connection itself and closes it again afterwards.
				using (SqlConnection conn = new SqlConnection(connString))
				{
					SqlCommand dbCommand = new SqlCommand();
					dbCommand.Connection = conn;
					// For example, TargetDatabase "Sales", commandText "SELECT * FROM T" and an
					// empty PostProcessorCommand give "USE [Sales];  SELECT * FROM T ". With
					// CommandType.StoredProcedure the whole string is taken as the procedure name,
					// so any prefix becomes part of that name.
					dbCommand.CommandText = string.Format("{0} {1} {2}", GetPreprocessorCommand(), commandText, PostProcessorCommand);
					dbCommand.CommandType = cmdType;
					if (CommandTimeout > 0)
					{

						dbCommand.CommandTimeout = CommandTimeout;
					}

					if (param != null)
					{
						foreach (var p in param.parameters)
						{
							SqlParameter pm = new SqlParameter();
							pm.ParameterName = p.Parameter;
							pm.Value = p.Value;
							// A null DBType lets SqlClient infer the type from Value. Otherwise
							// the stored type goes through its name, so DbType.Int32 becomes
							// "Int32" and then DbType.Int32 again.
							if (p.DBType != null)
							{
								pm.DbType = (DbType)Enum.Parse(typeof(DbType), p.DBType.ToString());
							}

							dbCommand.Parameters.Add(pm);
						}
					}
					using (SqlDataAdapter adapter = new SqlDataAdapter(dbCommand))
					{

						adapter.Fill(data);

					}
				}
				return data;
			}
			catch (Exception ex)
			{

				// Unlike the other wrappers, this message also includes the SQL text and the
				// connection string with its password masked.
				throw new Exception(string.Format("{0}.{1}:{2} {3} for SQL {4} using connection {5}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace, commandText, MaskConnectionString(connString)));
			}
		}
		#endregion
		#region Non-Select Methods
		public int ExecuteQueryForWrite(string commandText, CommandType cmdType, ParamHash param, string connString)
		{
			try
			{
				Hashtable parametersResult = new Hashtable();
				// Passing null for parametersOut adds no output parameters and sets
				// parametersResult to null. The Hashtable created above is replaced by that out
				// assignment.
				return ExecuteQueryForWrite(commandText, cmdType, param, connString, null, out parametersResult);
			}
			catch (Exception ex)
			{

				throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}


		/// <summary>
		/// parametersOut maps each output parameter name to a size. The method returns
		/// ExecuteNonQuery's row count and, after the commit, the output values as strings keyed by
		/// the same names.
		/// </summary>
		public int ExecuteQueryForWrite(string commandText, CommandType cmdType, ParamHash param, string connString, Hashtable parametersOut, out Hashtable parametersResult)
		{
			try
			{

				using (SqlConnection conn = new SqlConnection(connString))
				{
					conn.Open();

					// If anything throws before Commit, the transaction is never committed and is
					// rolled back when the connection is disposed at the end of the using block.
					SqlTransaction transaction = conn.BeginTransaction();


					using (SqlCommand dbCommand = new SqlCommand())
					{
						dbCommand.Connection = conn;
						dbCommand.CommandText = string.Format("{0} {1} {2}", GetPreprocessorCommand(), commandText, PostProcessorCommand);
						dbCommand.CommandType = cmdType;
						dbCommand.Transaction = transaction;
						if (CommandTimeout > 0)
						{

							dbCommand.CommandTimeout = CommandTimeout;
						}
						if (param != null)
						{

							foreach (var p in param.parameters)
							{
								SqlParameter pm = new SqlParameter();
								pm.ParameterName = p.Parameter;
								pm.Value = p.Value;
								if (p.DBType != null)
								{
									pm.DbType = (DbType)Enum.Parse(typeof(DbType), p.DBType.ToString());
								}
								dbCommand.Parameters.Add(pm);
							}
						}

						if (parametersOut != null)
						{

							foreach (string s in parametersOut.Keys)
							{
								SqlParameter pm = new SqlParameter();
								pm.ParameterName = s;
								pm.Direction = ParameterDirection.Output;
								// A size of 0 gives an Int32 output and any other size gives a
								// String of that length. For example, {"@newId": 0, "@msg": 200}
								// gives an Int32 @newId and a 200-character string @msg. A value
								// that is not numeric makes Convert.ToInt32 throw.
								int pmSize = Convert.ToInt32(parametersOut[s]);
								if (pmSize == 0)
								{
									pm.DbType = DbType.Int32;
								}
								else
								{
									pm.DbType = DbType.String;
								}
								pm.Size = pmSize;
								dbCommand.Parameters.Add(pm);
							}
						}

						// The count is -1 for statements that report no affected rows, for example
						// under SET NOCOUNT ON.
						int rowsAffected = dbCommand.ExecuteNonQuery();


						transaction.Commit();

						parametersResult = null;
						if (parametersOut != null)
						{

							parametersResult = new Hashtable();
							foreach (string s in parametersOut.Keys)
							{
								// Output values are read only after execution has finished, and
								// each is stored through ToString. An Int32 output of 42 comes
								// back as "42", and a DBNull output as "".
								SqlParameter pm = (SqlParameter)dbCommand.Parameters[s];

								parametersResult.Add(s, pm.Value.ToString());
							}
						}


						return rowsAffected;



					}
				}
			}
			catch (Exception ex)
			{

				throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
			}
		}



        public int ExecuteQueryForWrite(string commandText, CommandType cmdType, ParamHash param, string connString, out object identity)
        {
            try
            {
                identity = null;
                using (SqlConnection conn = new SqlConnection(connString))
                {
                    conn.Open();

                    SqlTransaction transaction = conn.BeginTransaction();


                    using (SqlCommand dbCommand = new SqlCommand())
                    {
                        dbCommand.Connection = conn;
                        dbCommand.CommandText = string.Format("{0} {1} {2}", GetPreprocessorCommand(), commandText, PostProcessorCommand);
                        dbCommand.CommandType = cmdType;
                        dbCommand.Transaction = transaction;
                        if (CommandTimeout > 0)
                        {

                            dbCommand.CommandTimeout = CommandTimeout;
                        }
                        if (param != null)
                        {

                            foreach (var p in param.parameters)
                            {
                                SqlParameter pm = new SqlParameter();
                                pm.ParameterName = p.Parameter;
                                pm.Value = p.Value;
                                if (p.DBType != null)
                                {
                                    pm.DbType = (DbType)Enum.Parse(typeof(DbType), p.DBType.ToString());
                                }
                                dbCommand.Parameters.Add(pm);
                            }
                        }


                        int rowsAffected = dbCommand.ExecuteNonQuery();


                        transaction.Commit();

                        // The command object is reused for the follow-up query. Switching to Text
                        // is needed because a stored-procedure command type would treat "SELECT
                        // @@IDENTITY" as a procedure name.
                        dbCommand.CommandType = CommandType.Text;
                        dbCommand.CommandText = "SELECT @@IDENTITY";
                        identity = dbCommand.ExecuteScalar();


                        return rowsAffected;



                    }
                }
            }
            catch (Exception ex)
            {

                throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        #endregion

    }
}
