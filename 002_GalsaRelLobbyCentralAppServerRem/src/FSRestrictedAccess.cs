/*
 * Keeps a restricted-access list of people as lookup-table rows under the RestrictedAccess table
 * ID. Each row holds a RestrictedAccessRecord as JSON in extDesc, and its data column holds the
 * image file name as ASCII bytes. RestrictedAccessDS is the shape handed to callers, with the row
 * ID exposed as UID. Reads decode both columns into that shape, and writes rebuild them from it.
 * SearchForName filters a list the caller already loaded, rather than querying the table.
 */
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;


namespace GalsaRel.LobbyCentral.AppServer.Remoting {
    /// <summary>
    /// Caller-facing record for one restricted person. None of this file's methods set or read
    /// ImageData; only ImageFilename is stored.
    /// </summary>
    [Serializable]
    public class RestrictedAccessDS {
        public int UID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime DateCreated { get; set;  }
        public string Comments { get; set; }
        public string Instructions { get; set; }
        public byte[] ImageData { get; set; }
        public string ImageFilename { get; set; }
        /// <summary>
        /// Defaults keep the string properties non-null and stamp DateCreated with the local time
        /// of construction. Deserialized values can still replace them with null.
        /// </summary>
        public RestrictedAccessDS() {
            FirstName = "";
            LastName = "";
            DateCreated = DateTime.Now;
            Comments = "";
            Instructions = "";
            ImageData = null;
            ImageFilename = "";
        }
    }

    /// <summary>
    /// The part of a person that is serialized into extDesc. UID and the image name are left out
    /// because they live in the lutID and data columns.
    /// </summary>
    internal class RestrictedAccessRecord {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime DateCreated { get; set; }
        public string Comments { get; set; }
        public string Instructions { get; set; }
    }

    public class FSRestrictedAccess : RBase {

        /// <summary>
        /// Matches first and last names exactly but case-insensitively by comparing upper-cased
        /// forms. For example, "ann" and "SMITH" match FirstName "Ann" and LastName "smith". A null
        /// list returns null, and a null search name throws, which the catch wraps.
        /// </summary>
        public List<RestrictedAccessDS> SearchForName(string firstName, string lastName, List<RestrictedAccessDS> data) {
            try {
                return data != null ? data.Where(o => o.FirstName.ToUpper() == firstName.ToUpper() && o.LastName.ToUpper() == lastName.ToUpper()).ToList() : null;
            }
            catch(Exception e) {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }
        /// <summary>
        /// Loads every RestrictedAccess row and hands the view to PopulateList for decoding.
        /// </summary>
        public List<RestrictedAccessDS> GetRestrictedList() {
            try {

                LookupTable lookup = new LookupTable();
                lookup.PrimaryConnect = PrimaryConnect;
                DataView theView = lookup.GetItems(LUTTableID.RestrictedAccess).Tables[0].DefaultView;

                return PopulateList(theView);
            }
            catch (Exception e) {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }

        /// <summary>
        /// Decodes rows into RestrictedAccessDS objects, keeping the view's order. Rows with an
        /// empty extDesc are skipped, and so is any row whose JSON or fields fail to convert. The
        /// result can therefore hold fewer items than the view, and never fails on one bad row.
        /// </summary>
        private List<RestrictedAccessDS> PopulateList(DataView items) {
            try {
                List<RestrictedAccessDS> returnData = new List<RestrictedAccessDS>();
                System.Web.Script.Serialization.JavaScriptSerializer jsonSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                foreach(DataRowView theRow in items) {
                    string extDesc = GetDataRowViewForType<string>(theRow, "extDesc");
                    int uid = GetDataRowViewForType<int>(theRow, "lutID");
                    if(!String.IsNullOrEmpty(extDesc)) {
                        try {
                            RestrictedAccessRecord rec = jsonSerializer.Deserialize<RestrictedAccessRecord>(extDesc);
                            RestrictedAccessDS theRestrict = new RestrictedAccessDS();
                            theRestrict.FirstName = rec.FirstName;
                            theRestrict.LastName = rec.LastName;
                            theRestrict.DateCreated = rec.DateCreated;
                            theRestrict.Comments = rec.Comments;
                            theRestrict.Instructions = rec.Instructions;
                            // The data column is read only when it is not DBNull, so a row without
                            // an image keeps the empty ImageFilename set by the constructor.
                            if(theRow["data"] != DBNull.Value) {
                                byte[] data = (byte[])theRow["data"];
                                try {
                                    theRestrict.ImageFilename = System.Text.Encoding.ASCII.GetString(data);
                                }
                                catch (Exception) { }//oh well. the file name is not there..just ignore
                            }
                            theRestrict.UID = uid;
                            returnData.Add(theRestrict);
                        }
                        catch (Exception) {

                        } //don't care..just ignore any that have bad data
                    }
                }
                return returnData;
            }
            catch (Exception e) {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }

        /// <summary>
        /// Returns null when GetItem finds no row. GetItem is given only the ID, so the row's table
        /// is not checked before its extDesc is parsed as a restricted-access record.
        /// </summary>
        public RestrictedAccessDS GetRestrictedIndividual(int UID) {
            try {
                RestrictedAccessDS theRestrict = null;
                LookupTable lookup = new LookupTable();
                lookup.PrimaryConnect = PrimaryConnect;
                LookupTableModel rec = lookup.GetItem(UID);

                if(rec != null) {
                    theRestrict = new RestrictedAccessDS();
                    System.Web.Script.Serialization.JavaScriptSerializer jsonSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                    RestrictedAccessRecord jsonRest = jsonSerializer.Deserialize<RestrictedAccessRecord>(rec.ExtDesc);
                    theRestrict.FirstName = jsonRest.FirstName;
                    theRestrict.LastName = jsonRest.LastName;
                    theRestrict.DateCreated = jsonRest.DateCreated;
                    theRestrict.Comments = jsonRest.Comments;
                    theRestrict.Instructions = jsonRest.Instructions;
                    theRestrict.UID = rec.LutItemID;
                    // Same decoding as PopulateList, except that here a JSON error is not
                    // swallowed and reaches the outer catch.
                    if(rec.Data != null) {
                        byte[] imageData = rec.Data;
                        try {
                            theRestrict.ImageFilename = System.Text.Encoding.ASCII.GetString(imageData);
                        }
                        catch (Exception) { }//oh well. the file name is not there..just ignore
                    }
                }
                return theRestrict;
            }
            catch (Exception e) {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }
        /// <summary>
        /// A UID above 0 reloads the existing row, so its table ID, name and status are kept. Any
        /// other UID builds a new row under RestrictedAccess. The return value is whatever
        /// WriteLUTToReturnID yields for the written row.
        /// </summary>
        public int WriteRestrictedAccess(RestrictedAccessDS restictDS) {
            try {
                LookupTable lookup = new LookupTable();
                lookup.PrimaryConnect = PrimaryConnect;
                LookupTableModel rec = null;
                if(restictDS.UID > 0) {
                    rec = lookup.GetItem(restictDS.UID);
                }
                else {
                    rec = new LookupTableModel();
                    rec.LutTableID = (int)LUTTableID.RestrictedAccess;
                    rec.ItemName = "restrictedAccessRec";
                    rec.ItemValue = "";
                    rec.ItemStatus = 1;
                }
                
                System.Web.Script.Serialization.JavaScriptSerializer jsonSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                // Every JSON field is replaced from the incoming object, including DateCreated. An
                // update therefore overwrites the creation date with whatever the caller sends.
                RestrictedAccessRecord theRest = new RestrictedAccessRecord();
                theRest.FirstName = restictDS.FirstName;
                theRest.LastName = restictDS.LastName;
                theRest.DateCreated = restictDS.DateCreated;
                theRest.Instructions = restictDS.Instructions;
                theRest.Comments = restictDS.Comments;
                // An empty or null ImageFilename clears the data column instead of keeping the
                // previous name.
                if(!String.IsNullOrEmpty(restictDS.ImageFilename)) {
                    rec.Data = System.Text.Encoding.ASCII.GetBytes(restictDS.ImageFilename);
                }
                else {
                    rec.Data = null;
                }
                rec.ExtDesc = jsonSerializer.Serialize(theRest);
                return lookup.WriteLUTToReturnID(rec);
            }
            catch (Exception e) {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }

        }
        /// <summary>
        /// Deletes by row ID alone and returns DeleteLUTItem's result.
        /// </summary>
        public bool DeleteRestrictedAccessRecord(int UID) {
            try {
                LookupTable lookup = new LookupTable();
                lookup.PrimaryConnect = PrimaryConnect;
                return lookup.DeleteLUTItem(UID);
            }
            catch (Exception e) {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }
    }
}
