// Stand-in for the licence library, which can't be had here. It holds only the members
// RedQueen and RSystemData call, and it never grants a licence: every key validates as
// not licensed and every activation is refused. No key, setting or date changes that.
using System;
using System.Security;

namespace QlmLicenseLib
{
    [Flags]
    public enum ELicenseStatus
    {
        lsNotLicensed = 0,
        lsLicensedOK = 1,
        lsDemo = 2,
        lsExpired = 4,
        lsActivateKey = 8
    }

    public class QlmLicense
    {
        private ELicenseStatus status = ELicenseStatus.lsNotLicensed;
        private string product = "";

        public string PublicKey { get; set; }
        public string Version { get; set; }
        public string CommunicationEncryptionKey { get; set; }

        public int DaysLeft { get; private set; }
        public int NumberOfLicenses { get; private set; }
        public int Features { get; private set; }
        public int Duration { get; private set; }
        public DateTime ExpiryDate { get; private set; } = new DateTime(1900, 1, 1);

        public void DefineProduct(int productID, string productName, int major, int minor, string encryptionKey, string persistenceKey)
        {
            product = string.Format("{0} ({1}) {2}.{3}", productName, productID, major, minor);
        }

        public string ValidateLicense(string key)
        {
            status = ELicenseStatus.lsNotLicensed;
            DaysLeft = NumberOfLicenses = Features = Duration = 0;
            ExpiryDate = new DateTime(1900, 1, 1);
            return string.Format("No valid licence for {0}: the licence library is not available here.", product);
        }

        public ELicenseStatus GetStatus()
        {
            return status;
        }

        public bool IsEvaluation()
        {
            return (status & ELicenseStatus.lsDemo) != 0;
        }

        public void ActivateLicense(string url, string key, string computerID, string computerName, string version, string userData, out string response)
        {
            status = ELicenseStatus.lsNotLicensed;
            response = string.Format("<activation><error>Activation refused for {0} on {1}: the licence server is not available here.</error></activation>",
                SecurityElement.Escape(product), SecurityElement.Escape(computerName ?? ""));
        }
    }
}
