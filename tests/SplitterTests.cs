/*
 * Checks MessageSplitter, which turns one category message and its subscribers into outbound
 * messages per user and channel, and MessageDispatcher, which puts them on channel queues. The
 * constructor replaces the static channel-address map and manager list with small fixtures and
 * registers the OutBoundChannelMsgQ_91 queue. Dispose copies the saved contents back, because
 * these statics are shared with other test classes. SlicingCategory returns a fixed message with a
 * child and two slices, all for channel 91, so the dispatch order can be read from that queue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Messaging;
using eBuzz.BaseClassesNStructs;
using eBuzz.Common;
using Xunit;

namespace eBuzz.Tests
{
    /// <summary>
    /// A category that returns a child message and two slices, each for channel 91.
    /// </summary>
    public class SlicingCategory : BaseMessageCategory
    {
        /// <summary>
        /// Ignores the incoming message, sets isValidMessage and returns a main message that
        /// carries a child and two slices.
        /// </summary>
        public override eBuzzMessage ProcessMessage(Message oMessage)
        {
            isValidMessage = true;
            eBuzzMessage oMain = SplitterTests.ForChannel91("main");
            oMain.ChildMessage = SplitterTests.ForChannel91("child");
            oMain.SlicedMessages = new List<eBuzzMessage> { SplitterTests.ForChannel91("slice 1"), SplitterTests.ForChannel91("slice 2") };
            return oMain;
        }
    }

    public class SplitterTests : IDisposable
    {
        /// <summary>
        /// The copies are made as field initialisers, which run before the constructor clears the
        /// maps, so Dispose can restore them.
        /// </summary>
        private readonly Dictionary<int, int> dSavedAddressIndexes = new Dictionary<int, int>(ChannelManager.ChannelAddressIndexMap);
        private readonly Dictionary<string, Manager> dSavedManagers = new Dictionary<string, Manager>(BaseMessageCategory.ManagerLists);

        public SplitterTests()
        {
            Program.LoadSettings();
            ChannelManager.ChannelAddressIndexMap.Clear();
            // Channel 1 uses address index 1 (the number), channel 2 index 2 (the email) and
            // channel 4 index 0 (the manager IP); channel 17 has no entry.
            ChannelManager.ChannelAddressIndexMap.Add(1, 1);
            ChannelManager.ChannelAddressIndexMap.Add(2, 2);
            ChannelManager.ChannelAddressIndexMap.Add(4, 0);
            BaseMessageCategory.ManagerLists.Clear();
            BaseMessageCategory.ManagerLists.Add("127.0.0.1", new Manager { ManagerIP = "127.0.0.1" });
            BaseMessageCategory.ManagerLists.Add("127.0.0.2", new Manager { ManagerIP = "127.0.0.2" });
            // The channel 91 queue must exist before ProcessMessages or Dispatch; a dispatch to an
            // unregistered channel is only logged, as the last test shows.
            eBuzzQueueManager.CreateQueue("OutBoundChannelMsgQ_91", eBuzzQueueManager.QueueTypes.eBuzzOutBoundMessageQueue);
        }

        public void Dispose()
        {
            ChannelManager.ChannelAddressIndexMap.Clear();
            foreach (KeyValuePair<int, int> item in dSavedAddressIndexes)
            {
                ChannelManager.ChannelAddressIndexMap.Add(item.Key, item.Value);
            }
            BaseMessageCategory.ManagerLists.Clear();
            foreach (KeyValuePair<string, Manager> item in dSavedManagers)
            {
                BaseMessageCategory.ManagerLists.Add(item.Key, item.Value);
            }
            eBuzzQueueManager.RemoveQueue("OutBoundChannelMsgQ_91");
        }

        internal static eBuzzMessage ForChannel91(string strContent)
        {
            return new eBuzzMessage { MessageCatCode = "TESTSLICE", MessageContent = strContent, PreferredChannelIds = new[] { 91 } };
        }

        /// <summary>
        /// Builds a subscriber in group G1 whose addresses are the manager IP, 98 followed by the
        /// user id, and an email, in the order the address indexes select.
        /// </summary>
        private static UserInfo User(string strUserId, int nOnlineStatus, string strManagerIP, string strDealerCode, params int[] arrChannelIds)
        {
            UserDetails userDetails = new UserDetails { UserId = strUserId, OnlineStatus = nOnlineStatus, DealerCode = strDealerCode, DeliveryAddresses = new List<string> { strManagerIP, "98" + strUserId, strUserId + "@example.com" } };
            return new UserInfo { UserId = strUserId, GroupId = "G1", ChannelIds = arrChannelIds.ToList(), UserDetail = userDetails };
        }

        private static List<string> Split(eBuzzMessage oMessage)
        {
            return MessageSplitter.Split(oMessage).Select(m => m.UserId + ":" + m.ChannelId + ":" + m.DeliveryAddress).ToList();
        }

        [Fact]
        public void PreferredChannelsOverrideEachUsersAndChannel17GoesToTheTopic()
        {
            // Preferred channels replace each user's own: U2 is subscribed only to channel 2 yet
            // receives channel 1. Channel 17 yields one message addressed to the topic, with no
            // user.
            eBuzzMessage oMessage = new eBuzzMessage { MessageCatCode = "GENERAL", SubscribedUsers = new List<UserInfo> { User("U1", 0, "127.0.0.1", "D1", 1, 2), User("U2", 0, "127.0.0.1", "D2", 2) } };
            oMessage.PreferredChannelIds = new[] { 1, 17 };
            oMessage.Topic = "NIFTY";
            oMessage.PreferredSMSVendor = "VENDOR1";

            List<eBuzzOutBoundMessage> lstMessages = MessageSplitter.Split(oMessage);

            Assert.Equal(new[] { "U1:1:98U1", "U2:1:98U2", ":17:NIFTY" }, lstMessages.Select(m => m.UserId + ":" + m.ChannelId + ":" + m.DeliveryAddress));
            // The preferred vendor is copied onto the per-user messages, but the topic message
            // gets an empty vendor.
            Assert.Equal(new[] { "VENDOR1", "VENDOR1", "" }, lstMessages.Select(m => m.PreferredSMSVendor));
        }

        [Fact]
        public void TradeEodGoesOnlyOnItsApplicableChannels()
        {
            eBuzzMessage oMessage = new eBuzzMessage { MessageCatCode = "TRADEEOD", SubscribedUsers = new List<UserInfo> { User("U1", 0, "127.0.0.1", "D1", 1, 2) } };

            // Applicable channels limit TRADEEOD to the subscribed channels listed; an empty array
            // falls back to all of them.
            oMessage.ApplicableChannelIds = new[] { 2 };
            Assert.Equal(new[] { "U1:2:U1@example.com" }, Split(oMessage));

            oMessage.ApplicableChannelIds = new int[0];
            Assert.Equal(new[] { "U1:1:98U1", "U1:2:U1@example.com" }, Split(oMessage));
        }

        [Fact]
        public void AUserWhoseMessageCannotBeBuiltGetsNothingOnThatChannel()
        {
            UserInfo oNoEmail = User("U2", 0, "127.0.0.1", "D2", 1, 2);
            // Removing index 2 leaves U2 without an email, so U2 gets channel 1 but nothing on
            // channel 2, and the split still goes on to U1.
            oNoEmail.UserDetail.DeliveryAddresses.RemoveAt(2);
            eBuzzMessage oMessage = new eBuzzMessage { MessageCatCode = "GENERAL", SubscribedUsers = new List<UserInfo> { oNoEmail, User("U1", 0, "127.0.0.1", "D1", 2) } };

            Assert.Equal(new[] { "U2:1:98U2", "U1:2:U1@example.com" }, Split(oMessage));
        }

        [Fact]
        public void OnlineChannelRejectsUsersItCannotReachAndLogsEach()
        {
            // Logging is switched on so that rejections write status 2 rows; the GUID in the
            // content ties those rows to this run.
            GenericConfigManager.DB_MESSAGE_LOGGING_ENABLED = true;
            string strContent = "Online " + Guid.NewGuid();
            eBuzzMessage oMessage = new eBuzzMessage { MessageCatCode = "GENERAL", MessageContent = strContent };
            // Only REACHABLE has online status 0, a manager IP present in ManagerLists and a
            // dealer code. The test expects six log rows for the seven users who are rejected.
            oMessage.SubscribedUsers = new List<UserInfo>
            {
                User("NOTODIN", 1, "127.0.0.1", "D1", 4), User("NOTAPPLICABLE2", 2, "127.0.0.1", "D1", 4), User("NOTAPPLICABLE3", 3, "127.0.0.1", "D1", 4),
                User("OTHERSTATUS", 5, "127.0.0.1", "D1", 4), User("BLANKIP", 0, "", "D1", 4), User("UNKNOWNIP", 0, "127.0.0.9", "D1", 4),
                User("NODEALER", 0, "127.0.0.1", null, 4), User("REACHABLE", 0, "127.0.0.2", "D2", 4)
            };

            Assert.Equal(new[] { "REACHABLE:4:127.0.0.2" }, Split(oMessage));
            Assert.Equal(6, DatabaseTests.ExecuteSql("SELECT nLogId FROM tblMessageLog WHERE nStatus = 2 AND sMessageContent = '" + strContent + "'").Rows.Count);
        }

        [Fact]
        public void GeneralOnlineMessagesAreBatchedPerManager()
        {
            // Batching groups online users per manager in chunks of two: three users on the first
            // manager give batches of two and one, and the second manager gets one.
            GenericConfigManager.ONLINE_CHANNEL_BATCH = true;
            GenericConfigManager.ONLINE_CHANNEL_BATCH_SIZE = 2;
            List<UserInfo> lstUsers = new List<UserInfo> { User("A1", 0, "127.0.0.1", "D1", 4), User("A2", 0, "127.0.0.1", "D2", 4), User("A3", 0, "127.0.0.1", "D3", 4), User("B1", 0, "127.0.0.2", "D4", 4) };

            List<eBuzzOutBoundMessage> lstMessages = MessageSplitter.Split(new eBuzzMessage { MessageCatCode = "GENERAL", SubscribedUsers = lstUsers });

            Assert.Equal(new[] { "127.0.0.1:A1,A2", "127.0.0.1:A3", "127.0.0.2:B1" }, lstMessages.Select(m => m.DeliveryAddress + ":" + string.Join(",", m.UserList.Select(u => u.UserId))).OrderBy(s => s));
            // Batched messages carry their users in UserList and leave UserId null.
            Assert.All(lstMessages, m => Assert.Null(m.UserId));
            // NEWS is not batched, so it yields one message per user.
            Assert.Equal(4, Split(new eBuzzMessage { MessageCatCode = "NEWS", SubscribedUsers = lstUsers }).Count);
        }

        [Fact]
        public void OdinCategoryWiseSendsOneOnlineMessagePerManager()
        {
            // In category-wise mode, online channel 4 sends one message to each manager in
            // ManagerLists instead of one per user, while channel 1 stays per user.
            GenericConfigManager.EBUZZ_ONLINE_ODINCATWISE = "ON";
            eBuzzMessage oMessage = new eBuzzMessage { MessageCatCode = "GENERAL", SubscribedUsers = new List<UserInfo> { User("U1", 0, "127.0.0.1", "D1", 1, 4) } };
            oMessage.ODINCatList = "1,2";
            oMessage.ODINHeaderIndicator = 'C';

            List<eBuzzOutBoundMessage> lstMessages = MessageSplitter.Split(oMessage);

            Assert.Equal(new[] { "U1:1:98U1", ":4:127.0.0.1", ":4:127.0.0.2" }, lstMessages.Select(m => m.UserId + ":" + m.ChannelId + ":" + m.DeliveryAddress));
            // The category list is carried in DealerCode, and the header indicator is copied.
            Assert.All(lstMessages.Skip(1), m => Assert.Equal("1,2:C", m.DealerCode + ":" + m.ODINHeaderIndicator));

            oMessage.ODINCatList = null;
            // Without a category list, the indicator becomes U.
            Assert.Equal('U', MessageSplitter.Split(oMessage).Single(m => m.ChannelId == 4).ODINHeaderIndicator);
        }

        [Fact]
        public void ChildMainAndSlicedMessagesAreDispatchedInOrder()
        {
            // The test category is registered only for this call, and the finally block removes it
            // even if processing throws.
            BaseMessageCategory.MessageCatInfoList.TryAdd("TESTSLICE", new MessageCategoryInfo { MessageCategoryCode = "TESTSLICE", MessageCategoryType = typeof(SlicingCategory) });
            try
            {
                MessageEventProcessor.ProcessMessages(new Message("body") { Label = "TESTSLICE" });
            }
            finally
            {
                MessageCategoryInfo msgCatInfo;
                BaseMessageCategory.MessageCatInfoList.TryRemove("TESTSLICE", out msgCatInfo);
            }

            // The queue is enumerated in insertion order, so the child is expected before the main
            // message, followed by the slices.
            Assert.Equal(new[] { "child", "main", "slice 1", "slice 2" }, ((eBuzzOutBoundMessageQueue)eBuzzQueueManager.GetQueue("OutBoundChannelMsgQ_91")).Select(m => m.MessageContent));
        }

        [Fact]
        public void DispatchLogsAChannelWithoutQueueAndGoesOn()
        {
            // Channel 99 has no queue; the test expects dispatch to log it and still queue the
            // channel 91 message.
            MessageDispatcher.Dispatch(new List<eBuzzOutBoundMessage> { new eBuzzOutBoundMessage { ChannelId = 99 }, new eBuzzOutBoundMessage { ChannelId = 91 } });

            Assert.Single((eBuzzOutBoundMessageQueue)eBuzzQueueManager.GetQueue("OutBoundChannelMsgQ_91"));
            // The error log is a daily file under Logs in the base directory, named by the current
            // date.
            string strLog = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", "Error_" + DateTime.Now.ToString("yyyyMMdd") + ".log"));
            Assert.Contains("Channel not loaded or found99", strLog);
        }
    }
}
