/*
 * Starts the whole program once for all RoutingTests through an xUnit class fixture. Messages sent
 * to the inbound MSMQ queue are routed by category and channel, and an HTTP listener records the
 * values of each post the gateway makes. StartedProgram owns the listener, the inbound queue and
 * the screen-message log. RoutingTests clears the posted list before each test, since the fixture
 * outlives single tests. Tests poll with sleeps, so their timing depends on the poll interval and
 * the 10 s wait.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Messaging;
using System.Net;
using System.Threading;
using eBuzz.BaseClassesNStructs;
using eBuzz.Common;
using Xunit;

namespace eBuzz.Tests
{
    /// <summary>
    /// Starts the program as Main does, with the provider stand-in listening at the seeded
    /// gateway URL, and stops it after the tests.
    /// </summary>
    public class StartedProgram : IDisposable
    {
        /// <summary>
        /// Filled by listener callbacks on other threads, so reads and clears take a lock on it.
        /// </summary>
        public readonly List<NameValueCollection> lstPosted = new List<NameValueCollection>();
        public readonly List<ScreenMessageEventArgs> lstScreenMessages = new List<ScreenMessageEventArgs>();
        public readonly MessageQueue oInboundMSMQ;
        private readonly HttpListener oProvider;

        public StartedProgram()
        {
            // The request path is ignored; only the posted values are kept.
            oProvider = ProviderStandIn.Program.Listen("http://127.0.0.1:18085/", (strPath, nvcValues) => { lock (lstPosted) lstPosted.Add(nvcValues); });
            CommonMethods.SendScreenMessage += lstScreenMessages.Add;
            MessageEventProcessor.SendScreenMessage += lstScreenMessages.Add;
            oInboundMSMQ = new MessageQueue(@".\private$\ebuzzinbound");
            // The formatter reads and writes string bodies, matching the messages that Send
            // builds.
            oInboundMSMQ.Formatter = new XmlMessageFormatter(new Type[] { typeof(string) });
            // Messages left by an earlier run are taken off before the program starts; Receive
            // throws once none comes within its timeout.
            try
            {
                while (true)
                {
                    oInboundMSMQ.Receive(TimeSpan.FromMilliseconds(500));
                }
            }
            catch (MessageQueueException)
            {
            }
            // If Start returns false, the fixture fails, and with it every test in the class.
            Assert.True(Program.Start());
        }

        public void Dispose()
        {
            Program.Stop();
            CommonMethods.SendScreenMessage -= lstScreenMessages.Add;
            MessageEventProcessor.SendScreenMessage -= lstScreenMessages.Add;
            oProvider.Stop();
        }

        public void Send(string strMsgCatCode, string strBody)
        {
            // The label carries the category code, which decides how the program routes the
            // message.
            oInboundMSMQ.Send(new Message(strBody, oInboundMSMQ.Formatter) { Label = strMsgCatCode });
        }

        /// <summary>
        /// Waits up to 10 s for the provider to have the given number of messages.
        /// </summary>
        public List<NameValueCollection> WaitForPosted(int nCount)
        {
            // 100 polls of 100 ms give the 10 s limit. Whatever has arrived by then is returned,
            // so callers assert the count themselves.
            for (int i = 0; i < 100 && lstPosted.Count < nCount; i++)
            {
                Thread.Sleep(100);
            }
            lock (lstPosted)
            {
                // Returns a copy, so later posts do not change the list the caller checks.
                return lstPosted.ToList();
            }
        }
    }

    public class RoutingTests : IClassFixture<StartedProgram>
    {
        private readonly StartedProgram oProgram;

        public RoutingTests(StartedProgram oStartedProgram)
        {
            oProgram = oStartedProgram;
            // The fixture is shared, so posts left by an earlier test are cleared under the same
            // lock the listener callback uses.
            lock (oProgram.lstPosted)
            {
                oProgram.lstPosted.Clear();
            }
        }

        [Fact]
        public void GeneralMessageReachesTheProviderOncePerSubscriberOnLoadedChannels()
        {
            oProgram.Send("GENERAL", "Market opens at 9");

            List<NameValueCollection> lstPosted = oProgram.WaitForPosted(3);
            // A further second lets any extra post arrive, so the count below would catch it.
            Thread.Sleep(1000);

            Assert.Equal(3, oProgram.lstPosted.Count);
            // U1004 is subscribed to GENERAL only on channel 2, so that user gets no post.
            Assert.Equal(new[] { "U1001:9800000001", "U1002:9800000002", "U1003:9800000003" }, lstPosted.Select(v => v["UserId"] + ":" + v["To"]).OrderBy(s => s));
            Assert.All(lstPosted, v => Assert.Equal("3", v["ChannelId"]));
            // Channel 3 wraps the text in its default template, the one DatabaseTests reads for
            // channel 3.
            Assert.All(lstPosted, v => Assert.Equal("eBuzz: Market opens at 9", v["Message"]));
        }

        [Fact]
        public void MessageOfACategoryNotLoadedRaisesARedScreenMessage()
        {
            oProgram.Send("TRADEEOD", "Trades of the day");

            // Polls up to 10 s for the message; Single then also checks that it was raised only
            // once.
            for (int i = 0; i < 100 && !oProgram.lstScreenMessages.Any(e => e.Message.Contains("TRADEEOD is invalid")); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(Color.Red, oProgram.lstScreenMessages.Single(e => e.Message.Contains("TRADEEOD is invalid")).TextColor);
        }

        [Fact]
        public void PausedOrStoppedChannelsTakeNothingUntilResumedOrStarted()
        {
            ChannelManager.PauseChannels();
            // A receive already waiting when the channel is paused may still take a message.
            Thread.Sleep(GenericConfigManager.MSMQ_INBOUND_POLL_INTERVAL);
            oProgram.Send("GENERAL", "While paused");
            Thread.Sleep(1500);
            Assert.Empty(oProgram.lstPosted);
            ChannelManager.ResumeChannels();
            // Resuming delivers the message held while paused to the three GENERAL subscribers.
            Assert.Equal(3, oProgram.WaitForPosted(3).Count);

            ChannelManager.StopChannels();
            oProgram.Send("GENERAL", "While stopped");
            MessageDispatcher.Dispatch(new List<eBuzzOutBoundMessage> { new eBuzzOutBoundMessage { ChannelId = 3, UserId = "U1004", MessageContent = "Queued while stopped" } });
            Thread.Sleep(1500);
            Assert.Equal(3, oProgram.lstPosted.Count);
            ChannelManager.StartChannels();
            // Three earlier posts, three for the GENERAL message sent while stopped and one for
            // the direct dispatch give the seven expected after starting.
            Assert.Equal(7, oProgram.WaitForPosted(7).Count);
        }
    }
}
