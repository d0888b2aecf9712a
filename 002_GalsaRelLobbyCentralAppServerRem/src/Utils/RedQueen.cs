/*
 * Wraps a QlmLicense object for one product, using the product name and id held in its fields
 * unless a constructor supplies others. It validates license keys and copies the resulting days,
 * expiry, seats and features into its own properties. It also activates keys against a license
 * server. Each constructor defines the product on lic first. Validation and activation act on the
 * same lic instance, so its state reflects the last call made.
 */
using System;
using QlmLicenseLib;
using System.Xml;
using System.Reflection;
namespace Utils
{
    public class RedQueen
    {
        /// <summary>
        /// Shared by ValidateLicense and ActivateLicense and exposed through Lic, so state set by
        /// one call is visible to the next.
        /// </summary>
        private QlmLicense lic;
        private string valMsg = "";
        private string key = "";
        private string url;
        private string encComm;
        private string encKey;
        private string persistKey;
        /// <summary>
        /// Defaults used by the first two constructors; the seven-argument constructor overwrites
        /// them.
        /// </summary>
        private String productName = "LobbyCentral";
        private int productID = 3;
        private string qlmVer = "3.0.0";
        /// <summary>
        /// ValidateLicense produces Invalid, Expired, Demo, Activate, Valid and NoKey; DuplicateKey
        /// is not produced by the code here.
        /// </summary>
        public enum LicenseStatus
        {
            Invalid = 0,
            Expired = 1,
            Demo = 2,
            Activate = 3,
            Valid = 4,
            NoKey = 5,
            DuplicateKey = 6
        }

        /// <summary>
        /// ValidateLicense fills these from lic after each non-empty key; they keep earlier values
        /// when the key is empty.
        /// </summary>
        public int DaysRemaining { get; set; }
        public DateTime ExpireDate { get; set; }
        public int Seats { get; set; }
        public int Features { get; set; }

        /// <summary>
        /// Chains to the six-argument constructor with version 3.0.
        /// </summary>
        public RedQueen(string url, string encComm, string persistKey,string encKey) : this(url,encComm,persistKey,encKey,3,0)
        {
        }

        /// <summary>
        /// Keeps url and encComm for ActivateLicense and defines the product with the default name
        /// and id, using encKey and persistKey.
        /// </summary>
        public RedQueen(string url, string encComm, string persistKey, string encKey, int major, int minor)
        {
            try
            {
                this.url = url;
                this.encComm = encComm;
                this.persistKey = persistKey;
                this.encKey = encKey;
                lic = new QlmLicense();
                lic.DefineProduct(productID, productName, major, minor, encKey, persistKey);
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Sets PublicKey and Version before DefineProduct. url and encComm stay null here, and
        /// ActivateLicense passes them to QLM as they are.
        /// </summary>
        public RedQueen(int productID, string productName, int major, int minor, string publicKey, string guid, string qlmVersion)
        {
            lic = new QlmLicense();
            this.productName = productName;
            this.productID = productID;
            this.qlmVer = qlmVersion;
            lic.PublicKey = publicKey;
            lic.Version = qlmVersion;
            lic.DefineProduct(productID, productName, major, minor, publicKey, guid);
        }
        /// <summary>
        /// This method is no longer functional and should not be considered
        /// a valid method of ensuring a license is valid.
        /// </summary>
        [Obsolete("This method is no longer valid and will return invalid license type.")]
        public LicenseStatus ValidateESellLicense(string regName, string serialNumber, string extraData, string publisherKey, string productID, string addonID)
        {
            return LicenseStatus.Invalid;
        }

        /// <summary>
        /// An empty or null key returns NoKey without calling QLM. Otherwise the status from
        /// GetStatus must match a case exactly: lsExpired alone or combined with lsDemo gives
        /// Expired, while any other flag mix falls to Invalid.
        /// </summary>
        public LicenseStatus ValidateLicense(string keyToCheck)
        {
            try
            {
                LicenseStatus retVal = LicenseStatus.Invalid;
                if (!string.IsNullOrEmpty(keyToCheck))
                {
                    // The message returned here is kept for ValMsg.
                    valMsg = lic.ValidateLicense(keyToCheck);
                    this.DaysRemaining = lic.DaysLeft;
                    this.ExpireDate = lic.ExpiryDate;
                    this.Seats = lic.NumberOfLicenses;
                    this.Features = lic.Features;
                    ELicenseStatus status = lic.GetStatus();
                    switch (status)
                    {
                        case ELicenseStatus.lsLicensedOK:
                            retVal = LicenseStatus.Valid;
                            break;
                        case ELicenseStatus.lsDemo:
                            retVal = LicenseStatus.Demo;
                            break;
                        case ELicenseStatus.lsExpired:
                        case ELicenseStatus.lsExpired | ELicenseStatus.lsDemo:
                            retVal = LicenseStatus.Expired;
                            break;
                        case ELicenseStatus.lsActivateKey:
                            retVal = LicenseStatus.Activate;
                            break;
                        default:
                            retVal = LicenseStatus.Invalid;
                            break;
                    }
                }
                else
                {
                    retVal = LicenseStatus.NoKey;
                }
                return retVal;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }

        }

        /// <summary>
        /// Activates with the machine name as both computer identifiers and returns the pckey value
        /// from the XML response, or an empty string when none is present; username gets
        /// userFullName. If either element occurs more than once, the last one wins.
        /// </summary>
        public string ActivateLicense(string activationKey, out string response, out string username)
        {
            try
            {
                string retVal = "";
                username = "";
                // The communication key is set on lic right before activation, so the server
                // exchange uses the key given at construction.
                lic.CommunicationEncryptionKey = encComm;
                response = string.Empty;
                lic.ActivateLicense(url, activationKey, Environment.MachineName, Environment.MachineName, qlmVer, "", out response);
                XmlDocument xDoc = new XmlDocument();
                // With no resolver, loading the response fetches no external DTD or entity.
                xDoc.XmlResolver = null;
                xDoc.LoadXml(response);
                XmlNode root = xDoc.DocumentElement;
                string key = "";
                foreach (XmlNode node in root.ChildNodes)
                {
                    if (node.Name.Equals("userFullName"))
                    {
                        username = node.InnerText;
                    }
                    if (node.Name.Equals("pckey"))
                    {
                        key = node.InnerText;
                    }
                }
                if (!key.Equals(""))
                {
                    retVal = key;
                }
                return retVal;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        public QlmLicense Lic
        {
            get
            {
                return lic;
            }
        }

        /// <summary>
        /// Holds the message from the most recent non-empty ValidateLicense call, and is empty
        /// before one.
        /// </summary>
        public string ValMsg
        {
            get
            {
                return valMsg;
            }
        }

        public string Key
        {
            get
            {
                return key;
            }
        }
    }
}
