/*
 * Round-trips the database-wide settings model through RSystemData and calls its maintenance and
 * server-info members. The settings are shared by everything using the database, so both settings
 * tests snapshot them first and write the snapshot back in finally. The second test pins down that
 * writing a null section title or a null alert-colour list keeps the stored values instead of
 * clearing them. The last test runs a reindex, expects backup to throw, and checks that server
 * info reports the configured data source with a non-trusted login.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using Xunit;

namespace LobbyCentral.Tests
{
    public class SystemDataTests : DbTest
    {
        [Fact]
        public void SettingsWrittenAreReadBack()
        {
            var sd = new RSystemData();
            SystemDataModel before = sd.GetSystemData();
            try
            {
                SystemDataModel m = sd.GetSystemData();
                m.CompanyName = Unique("Co");
                m.AllowIM = true;
                // The reservation start time sits on a fixed base day and is compared whole after
                // reading back.
                m.ResvStartTime = new DateTime(1900, 1, 1, 8, 30, 0);
                m.SlotDuration = 20;
                m.HideOtherService = true;
                m.SMTPPort = 2525;
                m.EnableTLS = true;
                m.QueueRefreshInterval = 15000;
                m.OLSToken = Unique("tok");
                m.TwilioPhoneNumber = "+15550100";
                m.CardReaderOption = CardreaderType.Magtek;
                m.OperationMode = OperationMode.Visitor;
                // One alert colour with Id 1, whose colour code is checked at index 0 of the
                // read-back list.
                m.ListAlertColors = new List<ListAlertColorModel> { new ListAlertColorModel { Id = 1, Minutes = 10, ColorCode = "#ff0000" } };
                Assert.True(sd.WriteSystemData(m));

                SystemDataModel back = sd.GetSystemData();
                // Thirteen values are compared in a single array assertion, with expected literals
                // on the left and read-back fields on the right.
                Assert.Equal(new object[] { m.CompanyName, true, m.ResvStartTime, 20, true, 2525, true, 15000, m.OLSToken, "+15550100",
                    CardreaderType.Magtek, OperationMode.Visitor, "#ff0000" },
                    new object[] { back.CompanyName, back.AllowIM, back.ResvStartTime, back.SlotDuration, back.HideOtherService, back.SMTPPort,
                    back.EnableTLS, back.QueueRefreshInterval, back.OLSToken, back.TwilioPhoneNumber, back.CardReaderOption, back.OperationMode,
                    back.ListAlertColors[0].ColorCode });
                // The token must also be readable as the olsToken item of the SystemOptions lookup
                // table, so it is stored there.
                Assert.Equal(m.OLSToken, new LookupTable().GetItem(LUTTableID.SystemOptions, "olsToken").ItemValue);
            }
            finally
            {
                sd.WriteSystemData(before);
            }
        }

        [Fact]
        public void NullTitleAndColoursKeepStoredValues()
        {
            var sd = new RSystemData();
            SystemDataModel before = sd.GetSystemData();
            try
            {
                SystemDataModel m = sd.GetSystemData();
                m.InterestSectionTitle = Unique("Title");
                // Two empty colour entries are written first, so a stored count of 2 is known
                // before the null write.
                m.ListAlertColors = new List<ListAlertColorModel> { new ListAlertColorModel(), new ListAlertColorModel() };
                sd.WriteSystemData(m);
                // The title is kept in a local because the model field is nulled before the second
                // write.
                string title = m.InterestSectionTitle;
                m.InterestSectionTitle = null;
                m.ListAlertColors = null;
                sd.WriteSystemData(m);
                SystemDataModel back = sd.GetSystemData();
                Assert.Equal(title, back.InterestSectionTitle);
                // The count is still 2 because writing a null list left the stored colours in
                // place.
                Assert.Equal(2, back.ListAlertColors.Count);
            }
            finally
            {
                sd.WriteSystemData(before);
            }
        }

        [Fact]
        public void MaintenanceAndServerInfo()
        {
            var sd = new RSystemData();
            // Reindexing only has to complete without throwing.
            sd.ReindexDatabase();
            // The statement backs up inside the client's transaction and uses TRUNCATE_ONLY: SQL Server refuses it too.
            Assert.ThrowsAny<Exception>(() => sd.BackupDatabase("/tmp/lobbycentral.bak"));
#pragma warning disable 612
            Assert.NotEqual("", sd.GetDBServername());
            // The host is compared to this machine's name ignoring case, so the test expects the
            // database to run locally.
            Assert.Equal(Environment.MachineName, sd.GetDBHost(), StringComparer.OrdinalIgnoreCase);
            sd.GetDBServerInfo(out string server, out string name, out string user, out string password, out bool trusted);
#pragma warning restore 612
            // The server reported must equal the dataSource app setting, and trusted false means
            // the connection uses a SQL login.
            Assert.Equal(ConfigurationManager.AppSettings["dataSource"], server);
            Assert.False(trusted);
        }
    }
}
