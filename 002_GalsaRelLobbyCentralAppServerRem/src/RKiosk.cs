/*
 * Reads, lists, writes and deletes kiosk rows in tblKiosk through the RBase row helpers, mapping
 * the welcome and thank-you texts, location and lobby-stats flag to and from KioskDS. The class is
 * marked Obsolete and every data method is private, so only its constructor can be called from
 * outside the class. Each method wraps any failure in a new Exception whose message holds the
 * class name, method name, original message and stack trace.
 */
using System;
using System.Data.SqlClient;
using System.Data;

using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
	/// <summary>
	/// Data access for kiosk settings.
	/// </summary>
    [Obsolete("Class is no longer valid.  Use FSKioskProfile instead")]
	public class RKiosk : RBase
	{
		/// <summary>constructor</summary>
		public RKiosk()
		{
		}

        /// <summary>Get a kiosk</summary>
        /// <param name="kioskID">The ID of the kiosk</param>
        /// <returns>A <see cref="GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct.KioskDS">DataSet</see> containing kiosk info</returns>
        private KioskDS GetKiosk(int kioskID)
        {
            try
            {
                GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct.KioskDS kiosk = new GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct.KioskDS();

                DBFactory factory = new DBFactory();
                ParamHash todParams = new ParamHash();
                string strSQL = "SELECT * " +
                                "FROM tblKiosk " +
                                "WHERE kioskID=@kioskID";

                todParams.Add("@kioskID", kioskID, DbType.Int32);
                // When no row matches, the KioskDS comes back with none of its properties filled
                // in.
                DataRow dr = GetSingleRow(todParams, strSQL);

                if (dr != null)
                {
                    // KioskID is taken from the argument rather than from the row; both are equal
                    // whenever a row was found.
                    kiosk.KioskID = kioskID;
                    // The unboxing cast needs the column to hold an int; a null locationID arrives
                    // as DBNull, throws an InvalidCastException and is wrapped below.
                    kiosk.LocationID = (int)dr["locationID"];
                    kiosk.Title = dr["welcomeTitle"].ToString();
                    kiosk.Subtitle = dr["welcomeMsg"].ToString();
                    kiosk.ThankYouTitle = dr["thankYouTitle"].ToString();
                    kiosk.ThankYouMessage = dr["thankYouMsg"].ToString();
                    // Convert.ToBoolean accepts a bit column or the 0/1 integer that WriteKiosk
                    // stores.
                    kiosk.ShowLobbyStats = Convert.ToBoolean(dr["showLobbyStats"]);
                }

                return kiosk;
            }
            catch(Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", 
                    System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>Get kiosks</summary>
        /// <returns>A <see cref="DataSet">DataSet</see> contains kiosk info</returns>
        private DataSet GetKiosks()
        {
            try
            {
                DataSet kiosks = new DataSet();

                DBFactory factory = new DBFactory();
                ParamHash todParams = new ParamHash();
                // The LEFT JOIN keeps kiosks whose location row is missing, with locationName
                // null; rows are ordered by location name, then by kioskID within a location.
                string strSQL = "SELECT K.*, L.locationName " +
                                "FROM tblKiosk AS K " +
                                "LEFT JOIN tblLocation AS L " +
                                "ON K.locationID=L.locationID " +
                                "ORDER BY L.locationName, K.kioskID";

                kiosks = GetRows(todParams, strSQL);

                return kiosks;
            }
            catch(Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}",
                    System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>Update the kiosk details</summary>
        /// <param name="kioskDS">The <see cref="GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct.KioskDS">KioskDS</see> containing the kiosk details</param>
        /// <returns>true if successful</returns>
        private bool WriteKiosk(GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct.KioskDS kioskDS)
        {
            try
            {
                bool blnRet = false;

                DBFactory factory = new DBFactory();
                ParamHash todParams = new ParamHash();
                string strSQL = "";

                // A KioskID of 0 means a new kiosk and selects the INSERT; any other ID updates
                // that row.
                if(kioskDS.KioskID == 0)
                {
                    // With no column list, the six values must match the order of tblKiosk's
                    // insertable columns: location, welcome title, welcome message, thank-you
                    // title, thank-you message, lobby-stats flag.
                    strSQL = "INSERT INTO tblKiosk VALUES(@locationID, @welcomeTitle, @welcomeMsg, @thankYouTitle, @thankYouMsg, @showLobbyStats)";
                }
                else
                {
                    strSQL = "UPDATE tblKiosk " +
                                "SET locationID=@locationID, welcomeTitle=@welcomeTitle, welcomeMsg=@welcomeMsg, " +
                                "thankYouTitle=@thankYouTitle, thankYouMsg=@thankYouMsg, showLobbyStats=@showLobbyStats " +
                                "WHERE kioskID=@kioskID";
                }

                // Added in both branches; only the UPDATE text refers to @kioskID.
                todParams.Add("@kioskID", kioskDS.KioskID, DbType.Int32);
                todParams.Add("@locationID", kioskDS.LocationID, DbType.Int32);
                todParams.Add("@welcomeTitle", kioskDS.Title, DbType.String);
                todParams.Add("@welcomeMsg", kioskDS.Subtitle, DbType.String);
                todParams.Add("@thankYouTitle", kioskDS.ThankYouTitle, DbType.String);
                todParams.Add("@thankYouMsg", kioskDS.ThankYouMessage, DbType.String);
                // The flag is sent as the integer 1 for true and 0 for false.
                todParams.Add("@showLobbyStats", Convert.ToInt32(kioskDS.ShowLobbyStats), DbType.Int32);

                int ret = 0;
                WriteSingleRow(todParams, strSQL, out ret);

                if(ret > 0)
                {
                    blnRet = true;
                }

                return blnRet;
            }
            catch(Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", 
                    System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>Delete a kiosk</summary>
        /// <param name="kioskID">The ID of the kiosk</param>
        /// <returns>true if successful</returns>
        private bool DeleteKioskProfile(int kioskID)
        {
            try
            {
                bool blnRet = false;

                DBFactory factory = new DBFactory();
                ParamHash todParams = new ParamHash();
                string strSQL = "DELETE FROM tblKiosk " +
                                "WHERE kioskID=@kioskID";

                todParams.Add("@kioskID", kioskID, DbType.Int32);

                int ret = 0;
                // The delete runs through WriteSingleRow, and the method returns true when the
                // reported count is above zero.
                WriteSingleRow(todParams, strSQL, out ret);

                if (ret > 0)
                {
                    blnRet = true;
                }

                return blnRet;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}",
                    System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

    }
}
