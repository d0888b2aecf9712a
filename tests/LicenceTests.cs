using System;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using Xunit;

namespace LobbyCentral.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void AnyKeyReportsNoValidLicence()
        {
            int evalDays, licenseCount;
            bool isEval;
            SysFeatureDS features;
            DateTime expires;
            bool valid = new RSystemData().ValidateLicense("ABCDE-07-1234-5678", "http://127.0.0.1/qlm", "comm", "enc", "persist",
                out evalDays, out isEval, out licenseCount, out features, out expires);
            Assert.False(valid);
            Assert.Equal(0, licenseCount);
            Assert.False(features.Core || features.Site || features.Enterprise);
        }
    }
}
