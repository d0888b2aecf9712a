/*
 * Defines card-capture profiles and parses captured card text into numbered fields. Profiles are
 * stored as JSON in the extDesc column of the CardCaptureProfile lookup table, with itemName
 * holding the profile Name and lutID giving its ID. InitProfile works on the Profile property,
 * which the caller must set first: it reads Delimiter and FieldJoins from it and replaces its
 * CardFields. Failures in every method are rethrown as a new Exception with type, method, message
 * and stack trace.
 */
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web.Script.Serialization;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Serialized whole, including its CardFields list, into one extDesc value, so field
    /// definitions live inside the profile record.
    /// </summary>
    [Serializable]
    public class CardProfile
    {

        public int ID { get; set; }
        public String Name { get; set; }
        public List<CardField> CardFields { get; set; }
        /// <summary>
        /// InitProfile uses each character as a separate split character, not the whole string. An
        /// empty value makes String.Split break on whitespace instead.
        /// </summary>
        public String Delimiter { get; set; }
        /// <summary>
        /// Each non-empty entry marks a field boundary inside a delimited part; empty entries are
        /// skipped.
        /// </summary>
        public List<string> FieldJoins { get; set; }
        public String CardTemplate { get; set; }

        /// <summary>
        /// CardFields is left null here; InitProfile replaces it with a new list.
        /// </summary>
        public CardProfile()
        {
            Delimiter = "";
            FieldJoins = new List<string>();
        }
    }

    [Serializable]
    public class CardField
    {
        public FieldType Type { get; set; }
        public int Index { get; set; }
        public int Position { get; set; }
        public int Length { get; set; }
        public bool MatchOn { get; set; }
        public String Data { get; set; }
        public string IgnorePaddedChar { get; set; }

        /// <summary>
        /// New fields default to FieldType.Ignore with empty Data and IgnorePaddedChar.
        /// </summary>
        public CardField()
        {
            Type = FieldType.Ignore;
            Data = String.Empty;
            IgnorePaddedChar = String.Empty;
        }
    }
    public class FSCardCapture : RBase
    {
        public CardProfile Profile { get; set; }
        /// <summary>
        /// Rebuilds Profile.CardFields from raw card text and returns whether any text was given;
        /// null or empty data leaves an empty list and returns false. Example: Delimiter ^,
        /// FieldJoins [=] and data A^B=C give fields A, B and C at Index 0, 1 and 2.
        /// </summary>
        public bool InitProfile(String data)
        {
            try
            {
                bool retVal = false;
                int idx = 0;
                Profile.CardFields = new List<CardField>();
                if (!String.IsNullOrEmpty(data))
                {
                    retVal = true;
                    // Empty lines are skipped, but empty parts between two delimiters are kept, so
                    // A^^B yields three fields with an empty one at index 1.
                    string[] LINES = data.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                    foreach (string line in LINES)
                    {
                        if (!String.IsNullOrEmpty(line))
                        {
                            string tLine = line;

                            // A delimiter of ^| splits on either character, since Split(char[])
                            // uses each character on its own.
                            string[] parts = tLine.Split(Profile.Delimiter.ToArray());
                            foreach (string part in parts)
                            {
                                string parseData = part;
                                foreach (String fjoin in Profile.FieldJoins)
                                {
                                    if (!String.IsNullOrEmpty(fjoin))
                                    {
                                        // Joins are turned into line breaks so the split below
                                        // separates them like any other line ending.
                                        parseData = parseData.Replace(fjoin, Environment.NewLine);
                                    }
                                }

                                string[] subParts = parseData.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                                foreach (String subpart in subParts)
                                {
                                    CardField field = new CardField();
                                    // idx runs across all lines and parts, so Index is the field's
                                    // position in the whole capture, not within its line.
                                    field.Index = idx;
                                    field.Data = subpart;
                                    Profile.CardFields.Add(field);
                                    idx++;
                                }
                            }
                        }
                    }
                }
                return retVal;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public List<CardProfile> GetProfiles()
        {
            try
            {
                LookupTable lut = new LookupTable();
                lut.PrimaryConnect = PrimaryConnect;
                DataView view = lut.GetItems(LUTTableID.CardCaptureProfile).Tables[0].DefaultView;
                view.Sort = "itemName";
                JavaScriptSerializer ser = new JavaScriptSerializer();
                List<CardProfile> names = new List<CardProfile>();
                foreach (DataRowView row in view)
                {
                    // The serialized ID may be 0 or differ from the row, so the row's lutID
                    // replaces it.
                    CardProfile profile = ser.Deserialize<CardProfile>(row["extDesc"].ToString());
                    profile.ID = Convert.ToInt32(row["lutID"]);
                    names.Add(profile);
                }
                return names;
            }
            catch (Exception ex)
            {

                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Reads the row's ExtDesc as profile JSON, and the returned profile takes profileID as its
        /// ID.
        /// </summary>
        public CardProfile GetProfile(int profileID)
        {
            try
            {
                LookupTable lut = new LookupTable();
                lut.PrimaryConnect = PrimaryConnect;
                JavaScriptSerializer ser = new JavaScriptSerializer();
                LookupTableModel lutModel = lut.GetItem(profileID);
                CardProfile profile = ser.Deserialize<CardProfile>(lutModel.ExtDesc);
                profile.ID = profileID;
                return profile;

            }
            catch (Exception ex)
            {

                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Returns the row id WriteLUTItem reports through its out parameter. The stored JSON holds
        /// the ID sent in, which readers replace with lutID.
        /// </summary>
        public int WriteProfile(CardProfile profile)
        {
            try
            {
                int retVal = 0;
                LookupTable lut = new LookupTable();
                lut.PrimaryConnect = PrimaryConnect;
                JavaScriptSerializer ser = new JavaScriptSerializer();
                LookupTableModel lutModel = new LookupTableModel();
                lutModel.LutItemID = profile.ID;
                lutModel.ItemName = profile.Name;
                lutModel.ItemStatus = 1;
                lutModel.ExtDesc = ser.Serialize(profile);
                lutModel.ItemValue = "";
                lutModel.LutTableID = (int)LUTTableID.CardCaptureProfile;
                bool success = lut.WriteLUTItem(lutModel, out retVal);

                return retVal;
            }
            catch (Exception ex)
            {

                throw new Exception(String.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Deletes the lookup row, and with it the whole profile including its field list.
        /// </summary>
        public bool DeleteProfile(int profileID)
        {
            try
            {
                LookupTable lut = new LookupTable();
                lut.PrimaryConnect = PrimaryConnect;
                return lut.DeleteLUTItem(profileID);

            }
            catch (Exception ex)
            {

                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
    }
}
