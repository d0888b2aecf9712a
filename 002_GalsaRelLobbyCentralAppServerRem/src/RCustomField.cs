/*
 * Reads and writes custom field definitions in tblCustomField and the per-record values in
 * tblCustomField_Value, using parameterised SQL run through the RBase row helpers. A field's
 * definition carries its screen, flags, type and a fieldValues column that WriteCustomField always
 * stores as JSON and GetField reads back either as JSON or as plain text. Values are keyed by the
 * pair of fieldID and relationID, and a write inserts or updates that single pair.
 * DeleteCustomFieldValues builds on GetFields and DeleteCustomFieldValue, clearing one record's
 * values screen by screen. Every method turns any failure into a new Exception whose message names
 * the class and method.
 */
using System;
using System.Data;
using System.Web.Script.Serialization;

using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Data access for custom fields and their values.
    /// </summary>
    public class RCustomField : RBase
    {
        /// <summary>
        /// Compared against the screenID column in DeleteCustomFieldValues to split the fields into
        /// those on this screen and those on every other screen.
        /// </summary>
        private const int CUSTOMER_SCREEN_ID = 5;

        private static readonly string GET_FIELD = "SELECT * FROM tblCustomField WHERE fieldID=@fieldID";
        /// <summary>
        /// The sentinel -1 makes the OR true for every row, so the query returns all fields; any
        /// other number returns only the fields of that screen.
        /// </summary>
        private static readonly string GET_FIELDS = "SELECT * FROM tblCustomField WHERE (screenID=@screenID OR @screenID= -1)";
        private static readonly string INSERT_FIELD = "INSERT INTO tblCustomField (fieldName,screenID,enabled,isRequired,fieldType,fieldValues) VALUES(@fieldName,@screenID,@enabled,@isRequired,@fieldType,@fieldValues)";
        private static readonly string UPDATE_FIELD = "UPDATE tblCustomField SET fieldName=@fieldName, screenID=@screenID, enabled=@enabled, isRequired=@isRequired, fieldType=@fieldType, fieldValues=@fieldValues WHERE fieldID=@fieldID";
        private static readonly string DELETE_FIELD = "DELETE FROM tblCustomField WHERE fieldID=@fieldID";
        /// <summary>
        /// The LEFT JOIN still returns the stored value when its field definition row is gone, with
        /// fieldName then coming back null.
        /// </summary>
        private static readonly string GET_FIELD_VALUE = "SELECT CFV.fieldValue, CF.fieldName FROM tblCustomField_Value AS CFV LEFT JOIN tblCustomField AS CF ON CF.fieldID=CFV.fieldID WHERE CFV.fieldID=@fieldID AND CFV.relationID=@relationID";
        /// <summary>
        /// Starts from the value table, so only fields that have a stored value for the relation
        /// appear, each row holding the whole definition plus its value.
        /// </summary>
        private static readonly string GET_FIELD_VALUES = "SELECT CF.*, CFV.fieldValue FROM tblCustomField_Value AS CFV LEFT JOIN tblCustomField AS CF ON CF.fieldID = CFV.fieldID WHERE CFV.relationID=@relationID";
        /// <summary>
        /// Upsert keyed by fieldID and relationID: the first write for a pair inserts a row, and
        /// later writes overwrite its fieldValue, so this path keeps at most one value per pair.
        /// </summary>
        private static readonly string INSERT_UPDATE_FIELD_VALUE = "IF NOT EXISTS(SELECT * FROM tblCustomField_Value WHERE fieldID=@fieldID AND relationID=@relationID)BEGIN INSERT INTO tblCustomField_Value (fieldID,relationID,fieldValue) VALUES(@fieldID,@relationID,@fieldValue)END ELSE BEGIN UPDATE tblCustomField_Value SET fieldValue=@fieldValue WHERE fieldID=@fieldID AND relationID=@relationID END";
        private static readonly string DELETE_FIELD_VALUE = "DELETE FROM tblCustomField_Value WHERE fieldID=@fieldID AND relationID=@relationID";

        /// <summary>constructor</summary>
        public RCustomField()
        {
        }

        /// <summary>Get a custom field</summary>
        /// <param name="fieldID">The ID of the field</param>
        /// <returns>The field definition</returns>
        public CustomFieldDS GetField(int fieldID)
        {
            try
            {
                CustomFieldDS field = new CustomFieldDS();

                ParamHash todParams = new ParamHash();
                todParams.Add("@fieldID", fieldID, DbType.Int32);
                // GetSingleRow yields null when no row matches, and the method then returns the
                // new CustomFieldDS with none of its properties set from the database.
                DataRow dr = GetSingleRow(todParams, GET_FIELD);

                if (dr != null)
                {
                    field.FieldID = Convert.ToInt32(dr["fieldID"]);
                    field.FieldName = dr["fieldName"].ToString();
                    // Enum.Parse accepts the numeric text of the column, so "3" becomes the enum
                    // value 3 even if no member is named for it; text that is neither a number nor
                    // a member name throws and is wrapped below.
                    field.ScreenID = (ScreenTypeID)Enum.Parse(typeof(ScreenTypeID), dr["screenID"].ToString());
                    field.Enabled = Convert.ToBoolean(dr["enabled"]);
                    field.IsRequired = Convert.ToBoolean(dr["isRequired"]);
                    field.FieldType = (CustomFieldType)Enum.Parse(typeof(CustomFieldType), dr["fieldType"].ToString());

                    string fieldValues = dr["fieldValues"].ToString();
                    // WriteCustomField stores a serialized CustomFieldValue here; a row holding
                    // text that is not JSON is kept as-is in FieldValues of a new
                    // CustomFieldValue.
                    if (RBase.IsJSON(fieldValues))
                    {
                        JavaScriptSerializer serializer = new JavaScriptSerializer();
                        field.FieldValue = serializer.Deserialize<CustomFieldValue>(fieldValues);
                    }
                    else
                    {
                        field.FieldValue = new CustomFieldValue();
                        field.FieldValue.FieldValues = fieldValues;
                    }
                }

                return field;
            }
            catch (Exception ex)
            {
                // Only the original message is carried into the new exception, prefixed with the
                // full class name and the method name.
                throw new Exception(String.Format("{0}.{1}: {2}",
                    System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>Get all custom fields</summary>
        /// <returns>A <see cref="DataSet">DataSet</see> containing the fields</returns>
        public DataSet GetFields()
        {
            // Passing null reaches the -1 branch of the overload, so every screen's fields are
            // returned.
            return GetFields(null);
        }

        /// <summary>Get the custom fields of a screen</summary>
        /// <param name="screenID">The screen, or null for all screens</param>
        /// <returns>A <see cref="DataSet">DataSet</see> containing the fields</returns>
        public DataSet GetFields(ScreenTypeID? screenID)
        {
            try
            {
                DataSet fields = new DataSet();

                DBFactory factory = new DBFactory();
                ParamHash todParams = new ParamHash();

                if (screenID.HasValue)
                {
                    todParams.Add("@screenID", (int)screenID.Value, DbType.Int32);
                }
                else
                {
                    // -1 matches the OR in GET_FIELDS, returning the fields of all screens.
                    todParams.Add("@screenID", -1, DbType.Int32);
                }

                fields = GetRows(todParams, GET_FIELDS);

                return fields;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}",
                    System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>Insert or update a custom field</summary>
        /// <param name="fieldDS">The field definition</param>
        /// <returns>true if successful</returns>
        public bool WriteCustomField(CustomFieldDS fieldDS)
        {
            try
            {
                bool blnRet = false;

                DBFactory factory = new DBFactory();
                ParamHash todParams = new ParamHash();
                string strSQL = "";

                // A FieldID of 0 means a new field and selects the INSERT; any other ID updates
                // that row, and only the UPDATE text needs @fieldID.
                if (fieldDS.FieldID == 0)
                {
                    strSQL = INSERT_FIELD;
                }
                else
                {
                    strSQL = UPDATE_FIELD;
                    todParams.Add("@fieldID", fieldDS.FieldID, DbType.Int32);
                }

                todParams.Add("@fieldName", fieldDS.FieldName, DbType.String);
                todParams.Add("@screenID", (int)fieldDS.ScreenID, DbType.Int32);
                todParams.Add("@enabled", fieldDS.Enabled, DbType.Boolean);
                todParams.Add("@isRequired", fieldDS.IsRequired, DbType.Boolean);
                todParams.Add("@fieldType", (int)fieldDS.FieldType, DbType.Int32);

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // FieldValue is always written as JSON, which is the form GetField's IsJSON branch
                // turns back into a CustomFieldValue.
                todParams.Add("@fieldValues", serializer.Serialize(fieldDS.FieldValue), DbType.String);

                int ret = 0;
                WriteSingleRow(todParams, strSQL, out ret);

                // The result is true only when WriteSingleRow reports a count above zero.
                if (ret > 0)
                {
                    blnRet = true;
                }

                return blnRet;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}",
                    System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>Delete a custom field</summary>
        /// <param name="fieldID">The ID of the field</param>
        /// <returns>true if successful</returns>
        public bool DeleteCustomField(int fieldID)
        {
            try
            {
                bool blnRet = false;

                DBFactory factory = new DBFactory();
                ParamHash todParams = new ParamHash();
                string strSQL = DELETE_FIELD;

                todParams.Add("@fieldID", fieldID, DbType.Int32);

                // The returned count from DeleteSingleRow decides the result; a count of 0 gives
                // false.
                int ret = DeleteSingleRow(todParams, strSQL);

                if (ret > 0)
                {
                    blnRet = true;
                }

                return blnRet;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}",
                    System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>Get the custom field values of a record</summary>
        /// <param name="relationID">The ID of the related record</param>
        /// <returns>A <see cref="DataSet">DataSet</see> containing the fields and their values</returns>
        public DataSet GetFieldValues(int relationID)
        {
            try
            {
                DataSet values = new DataSet();

                DBFactory factory = new DBFactory();
                ParamHash todParams = new ParamHash();

                todParams.Add("@relationID", relationID, DbType.Int32);

                // One DataSet holds every field definition that has a value for this relation,
                // with the value in the fieldValue column.
                values = GetRows(todParams, GET_FIELD_VALUES);

                return values;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}",
                    System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>Insert or update a custom field value</summary>
        /// <param name="fieldID">The ID of the field</param>
        /// <param name="relationID">The ID of the related record</param>
        /// <param name="fieldValue">The value</param>
        /// <returns>true if successful</returns>
        public bool WriteCustomFieldValue(int fieldID, int relationID, string fieldValue)
        {
            try
            {
                bool blnRet = false;

                DBFactory factory = new DBFactory();
                ParamHash todParams = new ParamHash();
                string strSQL = INSERT_UPDATE_FIELD_VALUE;

                todParams.Add("@fieldID", fieldID, DbType.Int32);
                todParams.Add("@relationID", relationID, DbType.Int32);
                todParams.Add("@fieldValue", fieldValue, DbType.String);

                int ret = 0;
                // The same statement inserts or updates, so callers need not check whether a value
                // exists first.
                WriteSingleRow(todParams, strSQL, out ret);

                if (ret > 0)
                {
                    blnRet = true;
                }

                return blnRet;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}",
                    System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>Delete a custom field value</summary>
        /// <param name="fieldID">The ID of the field</param>
        /// <param name="relationID">The ID of the related record</param>
        /// <returns>true if successful</returns>
        public bool DeleteCustomFieldValue(int fieldID, int relationID)
        {
            try
            {
                bool blnRet = false;

                DBFactory factory = new DBFactory();
                ParamHash todParams = new ParamHash();
                string strSQL = DELETE_FIELD_VALUE;

                todParams.Add("@fieldID", fieldID, DbType.Int32);
                todParams.Add("@relationID", relationID, DbType.Int32);

                int ret = DeleteSingleRow(todParams, strSQL);

                if (ret > 0)
                {
                    blnRet = true;
                }

                return blnRet;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}",
                    System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>Delete the custom field values of a record</summary>
        /// <param name="isCustomer">true to delete the customer screen values, false for all other screens</param>
        /// <param name="relationID">The ID of the related record</param>
        /// <returns>true</returns>
        public bool DeleteCustomFieldValues(bool isCustomer, int relationID)
        {
            try
            {
                bool blnRet = true;

                // All fields of every screen are loaded and the screen split is done in memory
                // through the view's RowFilter.
                DataView fields = GetFields().Tables[0].DefaultView;

                if (isCustomer)
                {
                    // With fields 1 on screen 5 and 2 on screen 3, true keeps field 1 only and
                    // false keeps field 2 only.
                    fields.RowFilter = String.Format("screenID = {0}", CUSTOMER_SCREEN_ID);
                }
                else
                {
                    fields.RowFilter = String.Format("screenID <> {0}", CUSTOMER_SCREEN_ID);
                }

                foreach (DataRowView drv in fields)
                {
                    // Each delete's result is ignored, so the method returns true even when no
                    // value existed for a field.
                    DeleteCustomFieldValue(Convert.ToInt32(drv["fieldID"]), relationID);
                }

                return blnRet;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}",
                    System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>Get a custom field value</summary>
        /// <param name="relationID">The ID of the related record</param>
        /// <param name="fieldID">The ID of the field</param>
        /// <param name="fieldName">Receives the name of the field</param>
        /// <returns>The value, or an empty string if none</returns>
        public string GetFieldValue(int relationID, int fieldID, out string fieldName)
        {
            try
            {
                string value = "";
                fieldName = "";

                ParamHash todParams = new ParamHash();
                todParams.Add("@relationID", relationID, DbType.Int32);
                todParams.Add("@fieldID", fieldID, DbType.Int32);

                // No matching value row leaves both the returned value and fieldName as empty
                // strings.
                DataRow dr = GetSingleRow(todParams, GET_FIELD_VALUE);

                if (dr != null)
                {
                    // A null fieldName from the LEFT JOIN is DBNull, whose ToString gives an empty
                    // string.
                    value = dr["fieldValue"].ToString();
                    fieldName = dr["fieldName"].ToString();
                }

                return value;
            }
            catch (Exception ex)
            {
                // This wrapper also appends the original stack trace text to the message.
                throw new Exception(String.Format("{0}.{1}:{2} {3}",
                    System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
    }
}
