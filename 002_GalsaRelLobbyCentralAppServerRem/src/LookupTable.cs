/*
 * Reads, counts, writes and deletes rows of the tblLUT lookup table through query helpers
 * inherited from RBase, each call building a ParamHash of typed parameters and a SQL string. The
 * shorter GetItem and GetItems overloads convert an enum table ID to int and pass -1 as the item
 * type, which the SQL treats as any type, so every read ends in the three-argument GetItem, the
 * ID-based GetItem or the two-argument GetItems. All WriteLUTItem overloads and WriteLUTToReturnID
 * end in the one taking userID and an out ID, which picks INSERT or UPDATE from LutItemID.
 * Failures are rethrown as a plain Exception carrying class name, method name, inner message and
 * stack trace, wrapped once per layer passed through.
 */
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using log4net;
using System;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Remoting;
using System.Security.Cryptography;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    public class LookupTable : RBase
    {
        /// <summary>
        /// Casts the enum to its int value and asks for an item of any type (-1); the result comes
        /// from the three-argument overload.
        /// </summary>
        public LookupTableModel GetItem(LUTTableID tableID, string itemName)
        {
            try
            {
                return GetItem((int)tableID, itemName, -1);
            }
            catch (Exception x)
            {
                // The message holds the declaring type, the method name, the inner message and its
                // stack trace; the inner exception object is not attached, so callers get only
                // this text. A failure in the three-argument overload arrives here already
                // formatted once and is formatted again around that text.
                throw new Exception(string.Format("{0}.{1}:{2} {3}", new object[] { MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                                                          MethodBase.GetCurrentMethod().Name,
                                                                                          x.Message,
                                                                                          x.StackTrace }));
            }
        }


        /// <summary>
        /// Same as the enum overload but takes the raw table ID; -1 lets any itemTypeID match.
        /// </summary>
        public LookupTableModel GetItem(int lutTableID, string itemName)
        {
            try
            {
                return GetItem(lutTableID, itemName, -1);
            }
            catch (Exception x)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", new object[] { MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                                                          MethodBase.GetCurrentMethod().Name,
                                                                                          x.Message,
                                                                                          x.StackTrace }));
            }
        }


        /// <summary>
        /// Looks up one item by table ID and name, optionally narrowed to one item type, and copies
        /// the row into a new LookupTableModel. When no row matches, the model comes back unfilled
        /// rather than null, so callers must test its fields to tell a miss from a hit.
        /// </summary>
        public LookupTableModel GetItem(int lutTableID, string itemName, int itemTypeID)
        {
            try
            {
                LookupTableModel lutDS = new LookupTableModel();
                ParamHash paramHash = new ParamHash();
                // Passing -1 makes the OR branch true for every row, so only tableID and itemName
                // filter; a value such as 3 keeps only rows whose itemTypeID is 3. With -1 a name
                // used under several types can match more than one row, and only the row
                // GetSingleRow returns is copied.
                string sql = "SELECT * FROM tblLUT WHERE tableID=@lutTableID AND itemName=@itemName AND (itemTypeID=@itemTypeID OR @itemTypeID= -1)";
                paramHash.Add("@lutTableID", lutTableID, DbType.Int32);
                paramHash.Add("@itemName", itemName, DbType.String);
                paramHash.Add("@itemTypeID", itemTypeID, DbType.Int32);
                DataRow dr = this.GetSingleRow(paramHash, sql);

                if (dr != null)
                {
                    // The (int) casts unbox the column value and need a boxed Int32; a DBNull or
                    // another numeric type in lutID, tableID or itemStatus throws and is wrapped
                    // by the catch below.
                    lutDS.LutItemID = (int)dr["lutID"];
                    lutDS.LutTableID = (int)dr["tableID"];
                    lutDS.ItemName = dr["itemName"].ToString();
                    lutDS.ItemStatus = (int)dr["itemStatus"];
                    lutDS.ItemValue = dr["itemValue"].ToString();
                    // Convert.ToInt32 accepts other convertible numeric column types for
                    // itemTypeID, unlike the direct casts.
                    lutDS.ItemTypeID = Convert.ToInt32(dr["itemTypeID"]);
                    lutDS.ExtDesc = dr["extDesc"].ToString();
                    // A NULL data column becomes a null byte array instead of failing the cast.
                    lutDS.Data = dr["data"] != System.DBNull.Value ?
                        (byte[])dr["data"] : null;
                }

                return lutDS;
            }
            catch (Exception x)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", new object[] { MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                                                          MethodBase.GetCurrentMethod().Name,
                                                                                          x.Message,
                                                                                          x.StackTrace }));
            }
        }


        /// <summary>
        /// Looks up one item by its lutID and fills the model the same way as the name lookup; a
        /// miss again returns an unfilled model.
        /// </summary>
        public LookupTableModel GetItem(int lutItemID)
        {
            try
            {
                LookupTableModel lutDS = new LookupTableModel();
                ParamHash paramHash = new ParamHash();
                string sql = "SELECT * FROM tblLUT where lutID=@lutItemID";
                paramHash.Add("@lutItemID", lutItemID, DbType.Int32);
                DataRow dr = this.GetSingleRow(paramHash, sql);

                if (dr != null)
                {
                    // Taken from the argument rather than the row; the WHERE clause makes the two
                    // equal whenever a row was found.
                    lutDS.LutItemID = lutItemID;
                    lutDS.LutTableID = (int)dr["tableID"];
                    lutDS.ItemName = dr["itemName"].ToString();
                    lutDS.ItemStatus = (int)dr["itemStatus"];
                    lutDS.ItemValue = dr["itemValue"].ToString();
                    lutDS.ItemTypeID = Convert.ToInt32(dr["itemTypeID"]);
                    lutDS.ExtDesc = dr["extDesc"].ToString();
                    lutDS.Data = dr["data"] != System.DBNull.Value ?
                        (byte[])dr["data"] : null;
                }

                return lutDS;
            }
            catch (Exception x)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", new object[] { MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                                                          MethodBase.GetCurrentMethod().Name,
                                                                                          x.Message,
                                                                                          x.StackTrace }));
            }
        }


        /// <summary>
        /// Returns only the itemName of the row with this lutID, or an empty string when no row
        /// matches.
        /// </summary>
        public string GetItemName(int lutItemID)
        {
            try
            {
                string itemName = "";
                DBFactory dbFactory = new DBFactory();

                ParamHash paramHash = new ParamHash();
                string sql = "SELECT * FROM tblLUT where lutID=@lutItemID";
                paramHash.Add("@lutItemID", lutItemID, DbType.Int32);
                DataRow dr = this.GetSingleRow(paramHash, sql);

                if (dr != null)
                {
                    itemName = dr["itemName"].ToString();
                }

                return itemName;
            }
            catch (Exception x)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", new object[] { MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                                                          MethodBase.GetCurrentMethod().Name,
                                                                                          x.Message,
                                                                                          x.StackTrace }));
            }
        }


        /// <summary>
        /// Counts rows in other tables that refer to a lookup item, the table to count in chosen by
        /// which lookup table the item belongs to, e.g. tblAccount for account types and
        /// tblCustomer for mobile providers.
        /// </summary>
        public int ItemUsageCount(int lutItemID, LUTTableID tableID)
        {
            try
            {
                int usageResult = 0;
                DBFactory dbFactory = new DBFactory();

                ParamHash paramHash = new ParamHash();
                string sql = "";
                switch (tableID)
                {
                    case LUTTableID.AccountTypeCode:
                        sql = "SELECT COUNT(accountID) as totalUse from tblAccount WHERE accountType=@itemID";
                        break;
                    // Adds two separate counts so use in either table counts; e.g. 2 cross-sell
                    // requests and 5 customer products give totalUse 7.
                    case LUTTableID.CrossSell:
                        sql = "SELECT ( (SELECT COUNT(sellID) from tblCrossSell_Request WHERE itemID=@itemID) + (SELECT COUNT(customerID) from tblCustomer_Product WHERE itemID=@itemID) ) AS totalUse";
                        break;
                    case LUTTableID.MobileProviders:
                        sql = "SELECT COUNT(customerID) as totalUse FROM tblCustomer WHERE mobileProviderID=@itemID";
                        break;
                    case LUTTableID.ServiceCategory:
                        sql = "SELECT COUNT(serviceID) as totalUse FROM tblService WHERE categoryID=@itemID";
                        break;
                    case LUTTableID.SpecialNeeds:
                        // specialReq holds comma-separated IDs, and the four tests cover the ID in
                        // the middle, at the start, at the end, or alone. With itemID 7: "3,7,9"
                        // matches the first pattern, "7,9" the second, "3,7" the third and "7" the
                        // equality; "3,17" matches none, since the commas keep 17 from counting as
                        // 7.
                        sql = "SELECT COUNT(*) as totalUse FROM tblRequest WHERE specialReq LIKE '%,' + @itemID + ',%' OR specialReq LIKE @itemID + ',%' OR specialReq LIKE '%,' + @itemID or specialReq = @itemID";
                        break;
                    // These two table kinds report 0 without running any query.
                    case LUTTableID.UnavailableReasonCodes:
                        return 0;
                    case LUTTableID.RequiredRequestFields:
                        return 0;
                }
                // The item ID is bound as a string; in the SpecialNeeds query it is joined with
                // the '%,' and ',%' text to form the LIKE patterns.
                paramHash.Add("@itemID", lutItemID, DbType.String);
                DataRow dr = this.GetSingleRow(paramHash, sql);

                if (dr != null)
                {
                    // COUNT yields an int column, so the direct cast applies; with no row returned
                    // the count stays 0.
                    usageResult = (int)dr["totalUse"];
                }

                return usageResult;
            }
            catch (Exception x)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", new object[] { MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                                                          MethodBase.GetCurrentMethod().Name,
                                                                                          x.Message,
                                                                                          x.StackTrace }));
            }
        }


        /// <summary>
        /// Casts the enum to int and returns every item of that table regardless of item type.
        /// </summary>
        public DataSet GetItems(LUTTableID tableID)
        {
            try
            {
                return GetItems((int)tableID);
            }
            catch (Exception x)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", new object[] { MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                                                          MethodBase.GetCurrentMethod().Name,
                                                                                          x.Message,
                                                                                          x.StackTrace }));
            }
        }


        /// <summary>
        /// Enum form of the filtered list; itemTypeID -1 still means all types.
        /// </summary>
        public DataSet GetItems(LUTTableID tableID, int itemTypeID)
        {
            try
            {
                return GetItems((int)tableID, itemTypeID);
            }
            catch (Exception x)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", new object[] { MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                                                          MethodBase.GetCurrentMethod().Name,
                                                                                          x.Message,
                                                                                          x.StackTrace }));
            }
        }


        /// <summary>
        /// Passes -1 so every item in the table is returned.
        /// </summary>
        public DataSet GetItems(int lutTableID)
        {
            try
            {
                return GetItems(lutTableID, -1);
            }
            catch (Exception x)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", new object[] { MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                                                          MethodBase.GetCurrentMethod().Name,
                                                                                          x.Message,
                                                                                          x.StackTrace }));
            }
        }


        /// <summary>
        /// Returns all tblLUT rows of one table, narrowed to one item type unless itemTypeID is -1,
        /// as the DataSet produced by GetRows; no ordering is applied.
        /// </summary>
        public DataSet GetItems(int lutTableID, int itemTypeID)
        {
            try
            {
                DataSet ds = new DataSet();
                DBFactory dbFactory = new DBFactory();

                ParamHash paramHash = new ParamHash();
                string sql = "SELECT * FROM tblLUT where tableID=@lutTableID AND (itemTypeID=@itemTypeID OR @itemTypeID=-1)";
                paramHash.Add("@lutTableID", lutTableID, DbType.Int32);
                paramHash.Add("@itemTypeID", itemTypeID, DbType.Int32);
                ds = this.GetRows(paramHash, sql);

                return ds;
            }
            catch (Exception x)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", new object[] { MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                                                          MethodBase.GetCurrentMethod().Name,
                                                                                          x.Message,
                                                                                          x.StackTrace }));
            }
        }


        /// <summary>
        /// Writes with userID 0 and returns the resulting lutID: the new row's ID after an insert,
        /// the existing ID after an update, or 0 when no row was affected.
        /// </summary>
        public int WriteLUTToReturnID(LookupTableModel ds)
        {
            try
            {
                int lutID = 0;
                this.WriteLUTItem(ds, 0, out lutID);
                return lutID;
            }
            catch (Exception x)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", new object[] { MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                                                          MethodBase.GetCurrentMethod().Name,
                                                                                          x.Message,
                                                                                          x.StackTrace }));
            }
        }


        /// <summary>
        /// Writes with userID 0 and drops the resulting ID.
        /// </summary>
        public bool WriteLUTItem(LookupTableModel lutDS)
        {
            return WriteLUTItem(lutDS, 0);
        }


        /// <summary>
        /// Writes with userID 0 and hands back the resulting lutID.
        /// </summary>
        public bool WriteLUTItem(LookupTableModel lutDS, out int lutID)
        {
            return WriteLUTItem(lutDS, 0, out lutID);
        }


        public bool WriteLUTItem(LookupTableModel lutDS, int userID)
        {
            int lutID = 0;
            return WriteLUTItem(lutDS, userID, out lutID);
        }


        /// <summary>
        /// Inserts the model when LutItemID is 0 and otherwise updates the row with that lutID,
        /// reporting success as at least one affected row. lutID is set to 0 first so it is defined
        /// on every normal return, including a write that affects no rows.
        /// </summary>
        public bool WriteLUTItem(LookupTableModel lutDS, int userID, out int lutID)
        {
            try
            {
                bool result = false;
                lutID = 0;

                DBFactory dbFactory = new DBFactory();

                ParamHash paramHash = new ParamHash();
                string sql = "";

                if (lutDS.LutItemID == 0)
                {
                    // The VALUES list names no columns, so it depends on tblLUT's column order
                    // being tableID, itemName, itemStatus, itemValue, itemTypeID, extDesc, data,
                    // with lutID not supplied.
                    sql = "INSERT INTO tblLUT VALUES(@lutTableID, @itemName, @itemStatus,@itemValue,@itemTypeID, @extDesc,@data)";
                }
                else
                {
                    sql = "UPDATE tblLUT SET tableID=@lutTableID, itemName=@itemName, itemStatus=@itemStatus, itemValue=@itemValue, itemTypeID=@itemTypeID, extDesc=@extDesc, data=@data WHERE lutID=@lutItemID";
                }

                // Added for both statements; only the UPDATE refers to it.
                paramHash.Add("@lutItemID", lutDS.LutItemID, DbType.Int32);
                paramHash.Add("@lutTableID", lutDS.LutTableID, DbType.Int32);
                paramHash.Add("@itemName", lutDS.ItemName, DbType.String);
                paramHash.Add("@itemStatus", lutDS.ItemStatus, DbType.Int32);
                paramHash.Add("@itemValue", lutDS.ItemValue, DbType.String);
                paramHash.Add("@itemTypeID", lutDS.ItemTypeID, DbType.Int32);
                paramHash.Add("@extDesc", lutDS.ExtDesc, DbType.String);
                // A null Data is sent as DBNull.Value so the data column is set to NULL; on update
                // this also clears any stored bytes.
                if (lutDS.Data != null)
                    paramHash.Add("@data", lutDS.Data, DbType.Binary);
                else
                    paramHash.Add("@data", System.DBNull.Value, DbType.Binary);
                int rowsAffected = 0;
                // For an insert, the object returned here is read below as the new row's ID.
                Object id = this.WriteSingleRow(paramHash, sql, out rowsAffected);

                // An update of a lutID that no longer exists affects 0 rows, so the method returns
                // false and lutID stays 0.
                if (rowsAffected > 0)
                {
                    if (lutDS.LutItemID == 0)
                    {
                        lutID = Convert.ToInt32(id);
                    }
                    else
                    {
                        // On update the ID is already known, so the input ID is echoed back.
                        lutID = lutDS.LutItemID;
                    }
                    result = true;
                }

                return result;
            }
            catch (Exception x)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", new object[] { MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                                                          MethodBase.GetCurrentMethod().Name,
                                                                                          x.Message,
                                                                                          x.StackTrace }));
            }
        }


        /// <summary>
        /// Deletes one item by lutID and returns true when a row was removed, false when no row had
        /// that ID.
        /// </summary>
        public bool DeleteLUTItem(int lutItemID)
        {
            try
            {
                bool result = false;

                DBFactory dbFactory = new DBFactory();

                ParamHash paramHash = new ParamHash();
                string sql = "DELETE FROM tblLUT where lutID=@lutItemID";
                paramHash.Add("@lutItemID", lutItemID, DbType.Int32);
                int rowsAffected = this.DeleteSingleRow(paramHash, sql);

                if (rowsAffected > 0)
                {
                    result = true;
                }

                return result;
            }
            catch (Exception x)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", new object[] { MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                                                          MethodBase.GetCurrentMethod().Name,
                                                                                          x.Message,
                                                                                          x.StackTrace }));
            }
        }

        /// <summary>
        /// Deletes every item of one item type within one lookup table and returns the count
        /// reported by DeleteSingleRow, so 0 means nothing matched.
        /// </summary>
        public int DeleteByItemTypeID(int itemTypeID, LUTTableID tableID)
        {
            try
            {
                ParamHash paramHash = new ParamHash();
                paramHash.Add("@itemTypeID", itemTypeID, DbType.Int32);
                paramHash.Add("@lutTableID", tableID, DbType.Int32);
                return this.DeleteSingleRow(paramHash, "DELETE FROM tblLUT where itemTypeID=@itemTypeID and tableID=@lutTableID");
            }
            catch (Exception x)
            {
                // Same message shape as the other catch blocks, built through the params overload
                // of String.Format.
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                                                                         MethodInfo.GetCurrentMethod().Name,
                                                                         x.Message, x.StackTrace));
            }
        }
    }
}
