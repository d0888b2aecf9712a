/*
 * Keeps guest badges as rows of the GuestBadge lookup table rather than a table of their own. Each
 * badge is serialized to JSON in the row's extDesc column, its Number becomes the row's itemName,
 * and the row's lutID serves as its BadgeID. Reads deserialize extDesc and then overwrite BadgeID
 * from the row id. Every method creates a LookupTable bound to this instance's PrimaryConnect
 * before use, and failures are rethrown as a new Exception with type, method, message and stack
 * trace.
 */
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Web.Script.Serialization;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Serialized whole into extDesc, so a property added here is stored and read back with no
    /// schema change, and rows written before it get the constructor default.
    /// </summary>
    [Serializable]
    public class GuestBadge
    {
        public int BadgeID { get; set; }
        public String Number { get; set; }
        public String AccessLevel { get; set; }
        public String AccessArea { get; set; }
        public String Comments { get; set; }
        public BadgeStatus Status { get; set; }

        /// <summary>
        /// Strings start empty and Status starts as BadgeStatus.Uninssued, so JSON lacking those
        /// members still yields non-null values.
        /// </summary>
        public GuestBadge()
        {
            Number = String.Empty;
            AccessLevel = String.Empty;
            AccessArea = String.Empty;
            Comments = String.Empty;
            Status = BadgeStatus.Uninssued;
        }
    }

    public class FSBadge : RBase
    {
        public List<GuestBadge> GetBadges()
        {
            try
            {
                LookupTable lut = new LookupTable();
                lut.PrimaryConnect = PrimaryConnect;
                DataView view = lut.GetItems(LUTTableID.GuestBadge).Tables[0].DefaultView;
                // Sorting on itemName, which holds the badge Number as text, orders numbers as
                // strings, e.g. 10 before 9.
                view.Sort = "itemName";
                JavaScriptSerializer ser = new JavaScriptSerializer();
                List<GuestBadge> names = new List<GuestBadge>();
                foreach (DataRowView row in view)
                {
                    // The BadgeID inside the JSON is whatever was serialized at write time, 0 for
                    // a new badge, so it is replaced with lutID.
                    GuestBadge badge = ser.Deserialize<GuestBadge>(row["extDesc"].ToString());
                    badge.BadgeID = Convert.ToInt32(row["lutID"]);
                    names.Add(badge);
                }
                return names;
            }
            catch (Exception ex)
            {

                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Returns null when the row's extDesc is null or empty, so a row without badge JSON reads
        /// as no badge.
        /// </summary>
        public GuestBadge GetBadge(int badgeID)
        {
            try
            {
                GuestBadge badge = null;
                LookupTable lut = new LookupTable();
                lut.PrimaryConnect = PrimaryConnect;
                LookupTableModel lutModel = lut.GetItem(badgeID);
                if (!String.IsNullOrEmpty(lutModel.ExtDesc))
                {
                    JavaScriptSerializer ser = new JavaScriptSerializer();
                    badge = ser.Deserialize<GuestBadge>(lutModel.ExtDesc);
                    badge.BadgeID = lutModel.LutItemID;
                }
                return badge;

            }
            catch (Exception ex)
            {

                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        
        /// <summary>
        /// Returns the result of deleting the lookup row; the badge JSON is removed with it.
        /// </summary>
        public bool DeleteBadge(int badgeID)
        {
            try
            {
                LookupTable lut = new LookupTable();
                lut.PrimaryConnect = PrimaryConnect;
                return lut.DeleteLUTItem(badgeID);

            }
            catch (Exception ex)
            {

                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Returns the id from WriteLUTToReturnID, with BadgeID passed as the row id. The stored
        /// JSON keeps the BadgeID value sent in, which readers replace with lutID.
        /// </summary>
        public int WriteBadge(GuestBadge badge)
        {
            try
            {
                LookupTable lut = new LookupTable();
                lut.PrimaryConnect = PrimaryConnect;
                JavaScriptSerializer ser = new JavaScriptSerializer();
                LookupTableModel lutModel = new LookupTableModel();
                lutModel.LutItemID = badge.BadgeID;
                lutModel.LutTableID = (int)LUTTableID.GuestBadge;
                lutModel.ItemName = badge.Number;
                // Status 1 and an empty ItemValue are written on every save, whatever the badge's
                // own Status.
                lutModel.ItemStatus = 1;
                lutModel.ItemValue = "";
                lutModel.ExtDesc = ser.Serialize(badge);
                return lut.WriteLUTToReturnID(lutModel);

            }
            catch (Exception ex)
            {

                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
    }
}
