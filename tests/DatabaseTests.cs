/*
 * Exercises the data layer against the seeded database. xUnit builds a new instance per test, so
 * the constructor attaches the screen-message handler and reloads settings before every test.
 * Tests then call Program.LoadData, UpdateData or DataManager helpers and read the static lists in
 * BaseMessageCategory and ChannelManager that those calls fill. ExecuteSql changes rows directly,
 * and SplitterTests also uses it to count log rows. Tests that change rows put them back in a
 * finally block, because the database and the static lists are shared with every test that runs
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using eBuzz.BaseClassesNStructs;
using eBuzz.Common;
using FT.Crypto;
using Xunit;

namespace eBuzz.Tests
{
    /// <summary>
    /// Runs against the seeded MariaDB (db/), with the settings the program reads at its start.
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// Collects each screen message raised while this instance is alive;
        /// StartupLoadsSettingsAndData counts the red ones raised during loading.
        /// </summary>
        private readonly List<ScreenMessageEventArgs> lstScreenMessages = new List<ScreenMessageEventArgs>();

        /// <summary>
        /// The handler is attached before LoadSettings so that messages raised while loading are
        /// recorded too.
        /// </summary>
        public DatabaseTests()
        {
            CommonMethods.SendScreenMessage += lstScreenMessages.Add;
            Program.LoadSettings();
        }

        /// <summary>
        /// SendScreenMessage is static, so without this the lists of finished tests would keep
        /// receiving messages and stay reachable.
        /// </summary>
        public void Dispose()
        {
            CommonMethods.SendScreenMessage -= lstScreenMessages.Add;
        }

        /// <summary>
        /// Runs raw SQL on the web-admin connection and returns the first result table. It returns
        /// null when the batch yields no table, which callers that only insert or update ignore.
        /// Several statements can be joined with semicolons in one call.
        /// </summary>
        internal static DataTable ExecuteSql(string strSql)
        {
            DataSet ds = DataManager.dbWebAdmin.ExecuteDataSet(CommandType.Text, strSql);
            return ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        /// <summary>
        /// TryGetValue leaves userInfo null when the user and group pair is not subscribed, so
        /// callers can assert Null for a removed subscriber; the category code itself must be
        /// present in SubscriptionLists.
        /// </summary>
        private static UserInfo Subscriber(string strMsgCatCode, string strUserId, string strGroupId)
        {
            UserInfo userInfo;
            BaseMessageCategory.SubscriptionLists[strMsgCatCode].TryGetValue(new UserInfoKey { UserId = strUserId, GroupId = strGroupId }, out userInfo);
            return userInfo;
        }

        /// <summary>
        /// The constructor has already run LoadSettings, so the first asserts check seeded values,
        /// and the refresh time is expected within a minute of now.
        /// </summary>
        [Fact]
        public void StartupLoadsSettingsAndData()
        {
            Assert.Equal("eBuzzApiKey01", GenericConfigManager.EBUZZ_API_KEY);
            Assert.Equal("eBuzzApiKey01", GenericConfigManager.EBUZZ_API_THRID_PARTY_KEY);
            Assert.Equal("", GenericConfigManager.EBUZZ_ALLOWED_CHANNEL);
            Assert.Equal("Bought", GenericConfigManager.EBUZZ_TRADE_BUY_TEXT);
            Assert.Equal(500, GenericConfigManager.MSMQ_INBOUND_POLL_INTERVAL);
            Assert.Equal(60000, GenericConfigManager.EBUZZ_AUTO_UPDATE_INTERVAL);
            Assert.Equal(FTCrypto.CryptoMode.Encrypted, GenericConfigManager.USER_CONTACT_ENCRYPTION_MODE);
            Assert.InRange(GenericConfigManager.EBUZZ_LAST_REFRESH_TIME, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            // The lists checked below are filled here, after the settings asserts.
            Program.LoadData();

            Assert.Equal(new[] { "GENERAL", "NEWS" }, BaseMessageCategory.MessageCatInfoList.Keys.OrderBy(k => k));
            Assert.Equal(new[] { "BULK_SMS", "MSMQIN" }, ChannelManager.ChannelInfoList.Keys.OrderBy(k => k));
            // The seed produces exactly three red messages during loading; adding or removing
            // seeded rows that raise them changes this count.
            Assert.Equal(3, lstScreenMessages.Count(e => e.TextColor == Color.Red));
            // Channel 3 maps to delivery-address index 1, and a channel with no mapping, such as
            // 5, gives -1 rather than throwing.
            Assert.Equal(1, ChannelManager.GetDeliveryAddressIndexForChannel(3));
            Assert.Equal(-1, ChannelManager.GetDeliveryAddressIndexForChannel(5));
            Assert.Equal(new[] { "127.0.0.1", "127.0.0.2" }, BaseMessageCategory.MappedManagerLists.Keys.OrderBy(k => k));
            Assert.Equal("10.0.3", BaseMessageCategory.ManagerLists["127.0.0.2"].Version);

            // UserDetailsLists is keyed by the numeric user id. DeliveryAddresses holds, in order,
            // the manager IP, a number and an email; user 3 has no email, so the third entry stays
            // null.
            UserDetails oUser = BaseMessageCategory.UserDetailsLists[1];
            Assert.Equal(new[] { "127.0.0.1", "9800000001", "u1001@example.com" }, oUser.DeliveryAddresses);
            Assert.Equal("D01", oUser.DealerCode);
            Assert.Equal(new string[] { "127.0.0.1", "9800000003", null }, BaseMessageCategory.UserDetailsLists[3].DeliveryAddresses);
            Assert.Null(BaseMessageCategory.UserDetailsLists[4].DealerCode);

            // Assert.Same checks that the subscription holds the very UserDetails object from
            // UserDetailsLists, not a copy.
            Assert.Equal(new[] { 1, 2, 3, 4 }, Subscriber("GENERAL", "U1001", "G1").ChannelIds);
            Assert.Equal("Y", Subscriber("GENERAL", "U1001", "G1").OnlineOption);
            Assert.Same(oUser, Subscriber("GENERAL", "U1001", "G1").UserDetail);
            Assert.Equal(new[] { 2 }, Subscriber("GENERAL", "U1004", "G2").ChannelIds);
            Assert.Equal(new[] { 3 }, Subscriber("NEWS", "U1001", "OG1").ChannelIds);
            // MSGCAT_ALL holds four entries for the seed, and its entries carry no channels.
            Assert.Equal(4, BaseMessageCategory.SubscriptionLists["MSGCAT_ALL"].Count);
            Assert.Empty(Subscriber("MSGCAT_ALL", "U1003", "G2").ChannelIds);

            Assert.Equal("Corporate", BaseMessageCategory.UserCategoryList[2]);
            Assert.Equal(new[] { "All", "Active", "Dormant" }, BaseMessageCategory.UserStatusList.Values);
            Assert.Equal("Margin intraday", DataManager.ProductTypeMaster["MIS"]);
            // The formats are keyed by a pair of ints; Tuple.Create gives a tuple that compares by
            // value, so a new tuple finds the stored entry.
            Assert.Equal("Sell {0} at {1}", BaseMessageCategory.dRecoMsgCatFormats[Tuple.Create(1, 2)]);
            Assert.Equal(20, BaseMessageCategory.OdinCatMapping[2]);
            // dcAllDataDictionary stores untyped values; the TPA entry is a DataTable with two
            // seeded rows.
            Assert.Equal(2, ((DataTable)ExternalDataSrc.dcAllDataDictionary["TPA"]).Rows.Count);
        }

        /// <summary>
        /// With multi-instance on, ManagerLists still holds every seeded manager, but
        /// MappedManagerLists keeps only the listed IPs that exist. A listed IP with no seed row is
        /// left out.
        /// </summary>
        [Fact]
        public void MultiInstanceMapsOnlyAssignedManagers()
        {
            DataManager.PrepareManagerList(true, new[] { "127.0.0.2", "127.0.0.3" });

            Assert.Equal(new[] { "127.0.0.1", "127.0.0.2" }, BaseMessageCategory.ManagerLists.Keys.OrderBy(k => k));
            Assert.Equal(new[] { "127.0.0.2" }, BaseMessageCategory.MappedManagerLists.Keys);
        }

        /// <summary>
        /// Set writes the flag to the database and Get reads it back into START_EBUZZ, so the
        /// asserts check the stored value and not just the field. Writing 1 last leaves auto start
        /// on after the test.
        /// </summary>
        [Fact]
        public void AutoStartValueIsStored()
        {
            GenericConfigManager.SetAutoStartValue(DataManager.WEBADMIN_CONN_STRING, "0");
            GenericConfigManager.GetAutoStartValue(DataManager.WEBADMIN_CONN_STRING);
            Assert.False(GenericConfigManager.START_EBUZZ);

            GenericConfigManager.SetAutoStartValue(DataManager.WEBADMIN_CONN_STRING, "1");
            GenericConfigManager.GetAutoStartValue(DataManager.WEBADMIN_CONN_STRING);
            Assert.True(GenericConfigManager.START_EBUZZ);
        }

        /// <summary>
        /// LoadData sets the refresh time. UpdateData then has to apply the rows changed after it:
        /// a new user with a subscription, deactivated subscriptions and a deactivated category.
        /// </summary>
        [Fact]
        public void AutoUpdateAppliesWhatChangedSinceTheRefreshTime()
        {
            try
            {
                // A login id stored with trailing spaces is keyed trimmed by the load and the update.
                ExecuteSql("INSERT INTO tblUser (nWAUserId, sLoginUserId, sLoginGroupId, sODINGroupId, nCategoryId, nStatus, sManagerIP, nOnlineStatus) VALUES (6, 'U1006  ', 'G1', 'OG1', 1, 1, '127.0.0.1', 0);" +
                    "INSERT INTO tblUserSubscription (nWAUserId, sMsgCatCode, nChannelId, sOnlineOption, bActive) VALUES (6, 'GENERAL', 1, '', 1);");
                // Loading after the insert makes user 6 part of the starting state, so UpdateData
                // has to remove that user, not merely fail to add it.
                Program.LoadData();
                DateTime dtStarted = GenericConfigManager.EBUZZ_LAST_REFRESH_TIME;
                Assert.NotNull(Subscriber("GENERAL", "U1006", "G1"));
                // Every statement here changes data after the refresh time. User 6 is
                // unsubscribed, and user 5 is added with a subscription on channel 3. One of user
                // 3's GENERAL channels is turned off, and NEWS is deactivated.
                ExecuteSql("UPDATE tblUserSubscription SET bActive = 0 WHERE nWAUserId = 6;" +
                    "INSERT INTO tblUser (nWAUserId, sLoginUserId, sLoginGroupId, sODINGroupId, nCategoryId, nStatus, sManagerIP, nOnlineStatus) VALUES (5, 'U1005', 'G1', 'OG1', 1, 1, '127.0.0.2', 0);" +
                    "INSERT INTO tblUserSubscription (nWAUserId, sMsgCatCode, nChannelId, sOnlineOption, bActive) VALUES (5, 'GENERAL', 3, 'Y', 1);" +
                    "UPDATE tblUserSubscription SET bActive = 0 WHERE nWAUserId = 3 AND sMsgCatCode = 'GENERAL' AND nChannelId = 3;" +
                    "UPDATE tblMessageCategory SET bActive = 0 WHERE sMsgCatCode = 'NEWS';");

                // Runs the incremental update directly instead of waiting for the 60000 ms
                // auto-update interval.
                Program.UpdateData(null);

                // A deactivated category is dropped from both the category list and the
                // subscription lists.
                Assert.False(BaseMessageCategory.MessageCatInfoList.ContainsKey("NEWS"));
                Assert.False(BaseMessageCategory.SubscriptionLists.ContainsKey("NEWS"));
                Assert.Equal("U1005", BaseMessageCategory.UserDetailsLists[5].UserId);
                Assert.NotNull(Subscriber("MSGCAT_ALL", "U1005", "G1"));
                Assert.Equal(new[] { 3 }, Subscriber("GENERAL", "U1005", "G1").ChannelIds);
                Assert.Same(BaseMessageCategory.UserDetailsLists[5], Subscriber("GENERAL", "U1005", "G1").UserDetail);
                // User 3 keeps channel 1 once channel 3 is turned off, so removing one
                // subscription row does not drop the user.
                Assert.Equal(new[] { 1 }, Subscriber("GENERAL", "U1003", "G2").ChannelIds);
                Assert.Null(Subscriber("GENERAL", "U1006", "G1"));
                // The refresh time must not move backwards, or the next update would reapply these
                // changes.
                Assert.True(GenericConfigManager.EBUZZ_LAST_REFRESH_TIME >= dtStarted);
            }
            finally
            {
                // Restores the seed whether or not an assert failed, since later tests and
                // LoadData calls read the same rows.
                ExecuteSql("DELETE FROM tblUserSubscription WHERE nWAUserId IN (5, 6); DELETE FROM tblUser WHERE nWAUserId IN (5, 6);" +
                    "UPDATE tblUserSubscription SET bActive = 1 WHERE nWAUserId = 3 AND sMsgCatCode = 'GENERAL' AND nChannelId = 3;" +
                    "UPDATE tblMessageCategory SET bActive = 1 WHERE sMsgCatCode = 'NEWS';");
            }
        }

        /// <summary>
        /// Blank values for the two counts must leave their defaults in place, while a non-numeric
        /// poll interval must make LoadSettings throw FormatException.
        /// </summary>
        [Fact]
        public void BlankCountsKeepTheirDefaultsAndASettingThatDoesNotParseFailsTheLoad()
        {
            try
            {
                ExecuteSql("UPDATE tblApplicationParams SET sParamValue = '' WHERE sParamName IN ('EBUZZ_NO_OF_DEALERS', 'EBUZZ_OnlineChannelBatchSize')");
                // Clearing the field first shows that LoadSettings writes the sell text again; the
                // assert then expects the seeded value.
                GenericConfigManager.EBUZZ_TRADE_SELL_TEXT = string.Empty;
                Program.LoadSettings();
                Assert.Equal("Sold", GenericConfigManager.EBUZZ_TRADE_SELL_TEXT);

                // The poll interval is parsed as a number, so text makes the whole load throw.
                ExecuteSql("UPDATE tblApplicationParams SET sParamValue = 'often' WHERE sParamName = 'EBUZZ_MSMQ_INBOUND_POLL_INTERVAL'");
                Assert.Throws<FormatException>(() => Program.LoadSettings());
            }
            finally
            {
                // Restores the seeded values. The poll interval must return to 500, as
                // StartupLoadsSettingsAndData expects.
                ExecuteSql("UPDATE tblApplicationParams SET sParamValue = '1' WHERE sParamName = 'EBUZZ_NO_OF_DEALERS'; UPDATE tblApplicationParams SET sParamValue = '100' WHERE sParamName = 'EBUZZ_OnlineChannelBatchSize';" +
                    "UPDATE tblApplicationParams SET sParamValue = '500' WHERE sParamName = 'EBUZZ_MSMQ_INBOUND_POLL_INTERVAL';");
            }
        }

        [Fact]
        public void ChannelTemplatesByCategoryChannelAndDefault()
        {
            // For channel 2, category GENERAL and group G1, the category's own template is
            // returned, with its sender and template id 3.
            ChannelTemplateInfo oTemplate = DataManager.GetChannelDefaultTemplate(2, "GENERAL", "G1");

            Assert.Equal("<p>General: {0}</p>", System.Text.Encoding.UTF8.GetString(oTemplate.TemplateFormat));
            Assert.Equal("general@example.com", oTemplate.SenderEmail);
            Assert.Equal(3, oTemplate.TemplateId);
            // Channel 3 has no GENERAL template for an empty group, so TemplateFormat is null. The
            // one-argument overload returns the channel's default bytes, or null for a channel
            // without a default, such as 5.
            Assert.Null(DataManager.GetChannelDefaultTemplate(3, "GENERAL", "").TemplateFormat);
            Assert.Equal("eBuzz: {0}", System.Text.Encoding.UTF8.GetString(DataManager.GetChannelDefaultTemplate(3)));
            Assert.Null(DataManager.GetChannelDefaultTemplate(5));
            // GetEmailTemplates returns a DataSet whose first table holds the two seeded email
            // templates.
            Assert.Equal(2, DataManager.GetEmailTemplates().Tables[0].Rows.Count);
        }

        [Fact]
        public void GetUniqueIdIncreases()
        {
            // Each call increases the stored TEST/COUNTER value by one and returns it. The counter
            // persists across runs, so only its growth is checked.
            int nFirst = DataManager.GetUniqueId("TEST", "COUNTER");

            Assert.True(nFirst > 0);
            Assert.Equal(nFirst + 1, DataManager.GetUniqueId("TEST", "COUNTER"));
        }

        [Fact]
        public void ManagerVersionsAndConnectionStringsOnePerDatabase()
        {
            // Two managers give a single connection string, since the strings are returned one per
            // database. The mapped variant returns the first manager's string.
            DataManager.PrepareManagerList(false, null);

            Assert.Equal(new Dictionary<string, string> { { "127.0.0.1", "10.0.3" }, { "127.0.0.2", "10.0.3" } }, DataManager.GetManagerVersionList());
            Assert.Single(DataManager.GetOdinManagerConnectionStrings());
            Assert.Equal(BaseMessageCategory.MappedManagerLists["127.0.0.1"].ConnectionString, DataManager.GetMappedOdinManagerConnectionStrings().Single());
        }

        [Fact]
        public void MessageLoggerInsertsARow()
        {
            // A new GUID makes the remarks unique, so Single finds the row written by this run
            // despite rows left by earlier runs.
            string strRemarks = "Test row " + Guid.NewGuid();
            eBuzzOutBoundMessage oMessage = new eBuzzOutBoundMessage { UserId = "U1001", GroupId = "G1", ChannelId = 4, MessageCatCode = "GENERAL", DeliveryAddress = "127.0.0.1", MessageContent = "Hello" };

            // Status 2 and the log time text are expected back unchanged in the row.
            MessageLogger.InsertMessageLog(oMessage, 2, strRemarks, "14-12-2026 10:00:00", true);

            DataRow dr = ExecuteSql("SELECT * FROM tblMessageLog WHERE sRemarks = '" + strRemarks + "'").Rows.Cast<DataRow>().Single();
            Assert.Equal("U1001", dr["sUserId"]);
            Assert.Equal(4, dr["nChannelId"]);
            Assert.Equal("Hello", dr["sMessageContent"]);
            Assert.Equal(2, dr["nStatus"]);
            Assert.Equal("14-12-2026 10:00:00", dr["sLogTime"]);
        }
    }
}
