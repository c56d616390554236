/*
 * Checks how GetFilteredChannelMaster drops the channel rows that the licence settings do not
 * allow and reports each dropped row as a red screen message. Filter builds a one-column table of
 * channel names and returns the names that remain, in their order. Tests set the static licence
 * fields directly. Dispose clears those fields and the push-notification flag, so the next test
 * starts with nothing licensed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using eBuzz.Common;
using FT.NetNetLicenseBL;
using Xunit;

namespace eBuzz.Tests
{
    public class LicenceFilterTests : IDisposable
    {
        private readonly List<ScreenMessageEventArgs> lstScreenMessages = new List<ScreenMessageEventArgs>();

        public LicenceFilterTests()
        {
            CommonMethods.SendScreenMessage += lstScreenMessages.Add;
        }

        public void Dispose()
        {
            CommonMethods.SendScreenMessage -= lstScreenMessages.Add;
            GenericConfigManager.EBUZZ_ALLOWED_CHANNEL = string.Empty;
            GenericConfigManager.EBUZZ_ORDERTRADE_REALTIME_STATUS = string.Empty;
            CommonMethods.bisPushNotificationLicenseOn = false;
        }

        private static List<string> Filter(params string[] arrChannelNames)
        {
            DataTable dtChannels = new DataTable();
            dtChannels.Columns.Add("sChannelName", typeof(string));
            foreach (string strName in arrChannelNames)
            {
                dtChannels.Rows.Add(strName);
            }
            return CommonMethods.GetFilteredChannelMaster(dtChannels).Rows.Cast<DataRow>().Select(dr => (string)dr["sChannelName"]).ToList();
        }

        [Fact]
        public void RefusedLicenceDropsLicensedChannelsWithARedMessageEach()
        {
            string strStatus;
            // Reads the licence installed on the machine. Without a valid one, the status is not
            // ON and the allowed list taken from it admits none of the licensed channels.
            GenericConfigManager.EBUZZ_ALLOWED_CHANNEL = GenericConfigManager.GetConfigParamValueFromLicense("EBUZZ_ALLOWED_CHANNEL", NetNetLicense.ReadLicense(out strStatus));

            List<string> lstLoaded = Filter("SMS", "EMAIL", "ONLINE", "BROADCAST", "NOTIFICATION", "BULK_SMS", "MSMQIN", "BULK_SMS");

            Assert.NotEqual("ON", strStatus);
            // Channels outside licence control, such as BULK_SMS and MSMQIN, pass through,
            // duplicates included, while each of the five licensed names raises one message.
            Assert.Equal(new[] { "BULK_SMS", "MSMQIN", "BULK_SMS" }, lstLoaded);
            Assert.Equal(5, lstScreenMessages.Count(e => e.TextColor == Color.Red && e.Message.Contains("License does not exists")));
            Assert.False(CommonMethods.bisPushNotificationLicenseOn);
        }

        [Fact]
        public void LicensedChannelsStay()
        {
            GenericConfigManager.EBUZZ_ALLOWED_CHANNEL = "SMS,EMAIL,ONLINE,BROADCAST,NOTIFICATION";

            Assert.Equal(new[] { "SMS", "EMAIL", "ONLINE", "BROADCAST", "NOTIFICATION", "BULK_SMS" }, Filter("SMS", "EMAIL", "ONLINE", "BROADCAST", "NOTIFICATION", "BULK_SMS"));
            Assert.Empty(lstScreenMessages);
            // Allowing NOTIFICATION also sets the push-notification flag while filtering.
            Assert.True(CommonMethods.bisPushNotificationLicenseOn);
        }

        [Fact]
        public void OffFeatureStatusDropsItsDBChannels()
        {
            GenericConfigManager.EBUZZ_ALLOWED_CHANNEL = "SMS";
            GenericConfigManager.EBUZZ_ORDERTRADE_REALTIME_STATUS = "OFF";

            // With the order-trade status OFF, the three real-time DB channels are dropped with
            // one feature message each, while DBTRAEOD stays.
            Assert.Equal(new[] { "SMS", "DBTRAEOD" }, Filter("SMS", "DBORDREAL", "DBTRAREAL", "DBSQOFFTRAREAL", "DBTRAEOD"));
            Assert.Equal(3, lstScreenMessages.Count(e => e.Message.Contains("License does not exists for this feature")));
        }
    }
}
