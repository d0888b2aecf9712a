/*
 * Checks licence key handling in RSystemData against the database: validating a key, storing,
 * listing and deleting keys, and reading the licence count and features from the stored keys. Keys
 * written here are deleted in finally blocks, so later runs start from the same rows.
 */
using System;
using System.Linq;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using Xunit;

namespace LobbyCentral.Tests
{
    public class LicenceTests : DbTest
    {
        [Fact]
        public void AnyKeyReportsNoValidLicence()
        {
            int evalDays, licenseCount;
            bool isEval;
            SysFeatureDS features;
            DateTime expires;
            var sd = new RSystemData();
            // The evaluation key, checked against the given server URL and settings, is reported
            // invalid, with a zero count and none of the main features set.
            bool valid = sd.ValidateLicense(sd.GetEvaluationKey(), "http://127.0.0.1/qlm", "comm", "enc", "persist",
                out evalDays, out isEval, out licenseCount, out features, out expires);
            Assert.False(valid);
            Assert.Equal(0, licenseCount);
            Assert.False(features.Core || features.Site || features.Enterprise);
        }

        [Fact]
        public void KeysAreStoredListedCountedAndDeleted()
        {
            var sd = new RSystemData();
            string serial = "ABCDE07-" + Unique("");
            Assert.True(sd.WriteKey(serial, "Acme", new DateTime(1901, 1, 1)));
            try
            {
                Assert.Contains(sd.GetKeys().Select(), r => r["serialNumber"].ToString() == serial && r["regName"].ToString() == "Acme");
                // The early date written above makes this key the oldest one stored, and the count
                // read for its serial, ABCDE07-..., is 7.
                Assert.Equal(7, sd.GetKeyCount());
                SysFeatureDS features = sd.GetLicFeatures(serial, "http://127.0.0.1/qlm", "comm", "enc", "persist");
                Assert.False(features.Core || features.Site || features.Kiosk || features.Subscription || features.Enterprise || features.VisitorKiosk);
                // With no features, the visitor kiosk trial expiry comes back as a fixed default
                // date.
                Assert.Equal(new DateTime(1900, 1, 1), features.VisitorKioskTrialExpire);
            }
            finally
            {
                Assert.True(sd.DeleteKey(serial));
            }
            Assert.DoesNotContain(sd.GetKeys().Select(), r => r["serialNumber"].ToString() == serial);
            Assert.False(sd.DeleteKey(serial));
        }

        [Fact]
        public void KeyCountReadsTheOldestKey()
        {
            var sd = new RSystemData();
            string trial = Unique("T"), shortSerial = Unique("S").Substring(0, 5);
            sd.WriteKey(trial, "Trial", new DateTime(1900, 6, 1));
            sd.WriteKey(shortSerial, "Acme", new DateTime(1900, 7, 1));
            try
            {
                // The trial key carries the earlier date, so the count comes from it and is 1.
                // Once it is deleted, the five-character serial is the oldest key, and reading a
                // count from it throws.
                Assert.Equal(1, sd.GetKeyCount());
                sd.DeleteKey(trial);
                Assert.ThrowsAny<Exception>(() => sd.GetKeyCount());
            }
            finally
            {
                // Deleting the trial key a second time does no harm here; as the previous test
                // shows, DeleteKey reports false for a missing serial.
                sd.DeleteKey(trial);
                sd.DeleteKey(shortSerial);
            }
        }
    }
}
