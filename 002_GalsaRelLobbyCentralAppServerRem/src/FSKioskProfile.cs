/*
 * Stores kiosk profiles as rows of the lookup table under the KioskProfile table ID, with each
 * profile's fields kept as JSON in the row's extDesc column. Every method builds its own
 * LookupTable bound to the inherited PrimaryConnect, so no state is shared between calls. Reads
 * deserialize extDesc with JavaScriptSerializer and writes serialize into it. Any exception is
 * rethrown as a new Exception whose message holds the type name, method name, original message and
 * stack trace, and the original is not attached as an inner exception.
 */
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace GalsaRel.LobbyCentral.AppServer.Remoting {
    public class FSKioskProfile : RBase {

        /// <summary>
        /// Builds one KioskProfileItem per kiosk-profile row, sorted by the itemName column. Rows
        /// written by WriteProfile all share the itemName "Kiosk Profile", so this sort does not
        /// order them by profile name.
        /// </summary>
        public List<KioskProfileItem> GetProfiles() {
            try {
                LookupTable lookup = new LookupTable();
                lookup.PrimaryConnect = PrimaryConnect;
                DataView theView = lookup.GetItems(LUTTableID.KioskProfile).Tables[0].DefaultView;
                theView.Sort = "itemName";
                System.Web.Script.Serialization.JavaScriptSerializer jsonSeriailzer = new System.Web.Script.Serialization.JavaScriptSerializer();
                List<KioskProfileItem> returnProfiles = new List<KioskProfileItem> { };
                foreach(DataRowView theRow in theView) {
                    // A row whose extDesc is not valid JSON throws here and aborts the whole list
                    // rather than skipping that row.
                    KioskProfile jsonProfile = jsonSeriailzer.Deserialize<KioskProfile>(theRow["extDesc"].ToString());
                    KioskProfileItem theProfile = new KioskProfileItem();
                    // The ID comes from the row's lutID column, not from the JSON, so it always
                    // matches the row that GetProfile and DeleteProfile take.
                    theProfile.ProfileID = Convert.ToInt32(theRow["lutID"]);
                    theProfile.ProfileName = jsonProfile.ProfileName;
                    theProfile.Token = jsonProfile.Token;
                    returnProfiles.Add(theProfile);
                }
                return returnProfiles;
            }
            catch (Exception e) {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }

        /// <summary>
        /// GetItem is given only the row ID and no table ID, and the result is just the
        /// deserialized extDesc JSON. No row ID is added to the returned object.
        /// </summary>
        public KioskProfile GetProfile(int profileID) {
            try {
                LookupTable lookup = new LookupTable();
                lookup.PrimaryConnect = PrimaryConnect;
                System.Web.Script.Serialization.JavaScriptSerializer jsonSeriailzer = new System.Web.Script.Serialization.JavaScriptSerializer();
                LookupTableModel profile = lookup.GetItem(profileID);
                KioskProfile theProfile = jsonSeriailzer.Deserialize<KioskProfile>(profile.ExtDesc);
                return theProfile;
            }
            catch (Exception e) {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }

        /// <summary>
        /// Passes profileID on as the row's LutItemID and returns the ID that WriteLUTItem reports
        /// through its out parameter, not its bool result.
        /// </summary>
        public int WriteProfile(KioskProfile profile, int profileID) {
            try {
                int outUID = 0;
                LookupTable lookup = new LookupTable();
                lookup.PrimaryConnect = PrimaryConnect;
                System.Web.Script.Serialization.JavaScriptSerializer jsonDeseriailzer = new System.Web.Script.Serialization.JavaScriptSerializer();
                LookupTableModel profileModel = new LookupTableModel();
                profileModel.LutItemID = profileID;
                profileModel.ItemName = "Kiosk Profile";
                profileModel.ItemStatus = 1;
                // The whole profile goes into ExtDesc as JSON, the column that GetProfiles and
                // GetProfile read back.
                profileModel.ExtDesc = jsonDeseriailzer.Serialize(profile);
                profileModel.ItemValue = "";
                profileModel.LutTableID = (int)LUTTableID.KioskProfile;
                bool result = lookup.WriteLUTItem(profileModel, out outUID);
                return outUID;
            }
            catch (Exception e) {
                throw new Exception(String.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }

        /// <summary>
        /// Returns DeleteLUTItem's result unchanged; no check is made that the row belongs to the
        /// kiosk-profile table.
        /// </summary>
        public bool DeleteProfile(int profileID) {
            try {
                LookupTable lookup = new LookupTable();
                lookup.PrimaryConnect = PrimaryConnect;
                return (lookup.DeleteLUTItem(profileID));
            }
            catch (Exception e) {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }

    }
}
