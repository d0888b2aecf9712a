/*
 * Manages ad images grouped into ad sets, with both kinds kept in the lookup table. Sets are rows
 * under AdSets. Ads are rows under AdMetaData, where extDesc holds the image file path, itemValue
 * the description and itemTypeID the owning set's row ID. Image bytes are read from and written to
 * the file system by path. Deleting a set first rewrites each of its ads with set 0 and then
 * deletes the set row. Deleting an ad removes its file before its row.
 */
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System;
using System.Data;
using System.IO;
using System.Reflection;


namespace GalsaRel.LobbyCentral.AppServer.Remoting {
    public class FSQMonitorDSAd : RBase {

        /// <summary>
        /// The AdMetaData table ID is formatted into the SQL once, at type initialization. The LEFT
        /// JOIN looks up the set's name in the same table, and ISNULL gives 'Unassigned' when
        /// itemTypeID matches no row, such as 0. Passing -1 turns the set filter off: GetAds(-1)
        /// returns every ad, while GetAds(5) returns only ads whose itemTypeID is 5.
        /// </summary>
        private static readonly string GET_ADS = String.Format("SELECT A.lutID, A.extDesc, A.itemValue, A.itemTypeID, ISNULL(ASET.itemName, 'Unassigned') as adSetName " +
            "FROM tblLUT AS A LEFT JOIN tblLut AS ASET " +
            "ON ASET.lutID=A.itemTypeID WHERE A.tableID={0} AND (A.itemTypeID=@itemTypeID OR @itemTypeID=-1)", (int)LUTTableID.AdMetaData);
        /// <summary>
        /// Returns every AdSets row as a view, with no sorting or filtering.
        /// </summary>
        public DataView GetAdSets() {
            try {
                DataView theSet = null;
                LookupTable lookup = new LookupTable();
                lookup.PrimaryConnect = PrimaryConnect;
                theSet = lookup.GetItems(LUTTableID.AdSets).Tables[0].DefaultView;
                return theSet;
            }
            catch (Exception e) {
                throw new Exception(String.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }

        /*******************************************************
         * 
         *  Ad Sets
         * 
         * ********************************************************/
        public int WriteAdSet(int setID, string name) {
            // Writes a set row with the given name and empty extDesc and itemValue, using setID as
            // LutItemID. It returns the ID that WriteLUTItem reports through its out parameter.
            try {
                int outID = 0;
                LookupTable lookup = new LookupTable();
                lookup.PrimaryConnect = PrimaryConnect;

                LookupTableModel theSet = new LookupTableModel();
                theSet.LutItemID = setID;
                theSet.ItemName = name;
                theSet.ItemStatus = 1;
                theSet.ExtDesc = "";
                theSet.ItemValue = "";
                theSet.LutTableID = (int)LUTTableID.AdSets;

                bool result = lookup.WriteLUTItem(theSet, out outID);

                return outID;
            }
            catch (Exception e) {
                throw new Exception(String.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }

        public bool DeleteAdSet(int setID) {
            try {
                // Order matters: the ads are moved out before the set row is deleted. If a WriteAd
                // call throws partway through, the set row is left in place and the ads already
                // moved stay unassigned.
                bool isDeleted = false;

                //remove all images from this set first
                DataView theAds = GetAds(setID);
                foreach(DataRowView drv in theAds) {
                    int adID = Convert.ToInt32(drv["lutID"]);
                    int adSetID = Convert.ToInt32(drv["itemTypeID"]);
                    string filename = drv["extDesc"].ToString();
                    string desc = drv["itemValue"].ToString();
                    // Rewrites the ad with its existing path and description but set 0, so GetAds
                    // reports it as 'Unassigned'. WriteAd also resets its ItemName to "" and its
                    // status to 1.
                    WriteAd(adID, 0, filename, desc);   //assign back to unassigned
                }

                //dete from the lookup table
                LookupTable lookup = new LookupTable();
                lookup.PrimaryConnect = PrimaryConnect;
                isDeleted = lookup.DeleteLUTItem(setID);

                return isDeleted;
            }
            catch (Exception e) {
                throw new Exception(String.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }

        /*******************************************************
         * 
         *  Ads
         * 
         * ********************************************************/
        public DataView GetAds() {
            // -1 is the value GET_ADS treats as "no set filter".
            try {
                return GetAds(-1);
            }
            catch (Exception e) {
                throw new Exception(String.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }

        /// <summary>
        /// Only the set ID is passed as a parameter, because the table ID is already part of
        /// GET_ADS.
        /// </summary>
        public DataView GetAds(int setID) {
            try {
                DataView ads = null;
                ParamHash phash = new ParamHash();
                string query = GET_ADS;
                phash.Add("@itemTypeID", setID, DbType.Int32);
                ads = GetRows(phash, query).Tables[0].DefaultView;
                return ads;
            }
            catch (Exception e) {
                throw new Exception(String.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }

        /// <summary>
        /// Writes an ad row whose ExtDesc is the image path that DownloadAdImage and DeleteAd later
        /// use as a file path. ItemTypeID links the ad to its set.
        /// </summary>
        public int WriteAd(int adID, int setID, string filename, string desc) {
            try {
                int outID = 0;
                LookupTable lookup = new LookupTable();
                lookup.PrimaryConnect = PrimaryConnect;

                LookupTableModel theSet = new LookupTableModel();
                theSet.LutItemID = adID;
                theSet.ItemName = "";
                theSet.ItemStatus = 1;
                theSet.ExtDesc = filename;
                theSet.ItemValue = desc;
                theSet.ItemTypeID = setID;
                theSet.LutTableID = (int)LUTTableID.AdMetaData;

                bool result = lookup.WriteLUTItem(theSet, out outID);

                return outID;
            }
            catch (Exception e) {
                throw new Exception(String.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }

        /// <summary>
        /// Reads the whole file into memory. A missing file raises "File does not exist", which the
        /// catch below wraps like any other error.
        /// </summary>
        public byte[] DownloadAdImage(string filenameAndPath) {
            try {
                if(File.Exists(filenameAndPath)) {
                    byte[] image = File.ReadAllBytes(filenameAndPath);
                    return image;
                }
                else {
                    throw new Exception("File does not exist");
                }
            }
            catch (Exception e) {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }

        /// <summary>
        /// Returns the path actually written, which differs from the requested one when a file of
        /// that name already exists. Callers should store the returned path.
        /// </summary>
        public string UploadAdImage(byte [] imageData, string filePathAndName) {
            try {
                if(imageData != null) {
                    FileInfo fi = new FileInfo(filePathAndName);
                    string directory = fi.DirectoryName;
                    //if the file exists..auto generate a filename
                    if(File.Exists(filePathAndName) == true) {
                        string fileNoExt = Path.GetFileNameWithoutExtension(filePathAndName);
                        string ext = Path.GetExtension(filePathAndName);
                        int counter = 0;
                        bool keepTrying = true;
                        // Counts up from 1 until a free name is found. For example, with photo.jpg
                        // and photo_1.jpg present, counter 1 exists and counter 2 does not, so the
                        // file is saved as photo_2.jpg. The new name is joined with a backslash.
                        while(keepTrying == true) {
                            counter ++;
                            keepTrying = File.Exists(String.Format("{0}\\{1}_{2}{3}", directory, fileNoExt, counter, ext));
                        }
                        filePathAndName = String.Format("{0}\\{1}_{2}{3}", directory, fileNoExt, counter, ext);
                    }
                    //see if we need to create teh directory or not
                    if(!Directory.Exists(fi.DirectoryName)) {
                        Directory.CreateDirectory(fi.DirectoryName);
                    }
                    File.WriteAllBytes(filePathAndName, imageData);
                    return filePathAndName;
                }
                else {
                    throw new Exception("No image data received");                
                }
            }
            catch (Exception e) {
                throw new Exception(String.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }

        /// <summary>
        /// Looks the ad up to find its image path, deletes that file if it is still there, then
        /// deletes the row. If GetItem returns null, reading ExtDesc throws, and that is wrapped
        /// like any other error.
        /// </summary>
        public bool DeleteAd(int adID) {
            try {
                bool isDeleted = false;
                string filename = "";
                LookupTable lookup = new LookupTable();
                lookup.PrimaryConnect = PrimaryConnect;
                LookupTableModel theAd = lookup.GetItem(adID);
                filename = theAd.ExtDesc;
                if(File.Exists(filename)) {
                    File.Delete(filename);
                }
                isDeleted = lookup.DeleteLUTItem(adID);
                return isDeleted;
            }
            catch (Exception e) {
                throw new Exception(String.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }
    }


}
