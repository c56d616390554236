/*
 * Feeds the inbound side of eBuzz: a background thread receives messages from an MSMQ queue and
 * enqueues them into the shared InBoundChannelMsgQ, and the volatile flags bStopped and bPaused
 * steer its loop. Initialize must run before StartChannel, because the thread reads the queue that
 * Initialize opens.
 */
using System;
using System.Messaging;
using System.Threading;
using eBuzz.BaseClassesNStructs;
using eBuzz.Common;
using eBuzz.Interfaces;

namespace eBuzz.Channels
{
    /// <summary>
    /// Inbound channel: it takes the messages of the MSMQ queue named in its gateway parameters
    /// (QueuePath) into InBoundChannelMsgQ, whose enqueue event hands them to MessageEventProcessor,
    /// waiting up to MSMQ_INBOUND_POLL_INTERVAL ms for each, and polls again after an empty wait.
    /// </summary>
    public class MSMQInboundChannel : IChannel
    {
        private MessageQueue oMSMQueue;
        private Thread oPollThread;
        private volatile bool bStopped;
        private volatile bool bPaused;

        public string ChannelName { get; private set; }

        public void Initialize(ChannelInfo channelInfo)
        {
            ChannelName = channelInfo.ChannelName;
            // Needs at least one active mapped gateway; otherwise Find gives null and reading
            // GatewayParameters throws.
            string strQueuePath = CommonMethods.GetGatewayParamValue(channelInfo.MappedGateways.Find(gateway => gateway.IsActive).GatewayParameters, "QueuePath");
            if (!MessageQueue.Exists(strQueuePath))
            {
                // Creating a missing queue lets Receive start without a separate setup step.
                MessageQueue.Create(strQueuePath);
            }
            oMSMQueue = new MessageQueue(strQueuePath);
            // Bodies are read as strings, which GeneralMessageCategory then passes through
            // Convert.ToString.
            oMSMQueue.Formatter = new XmlMessageFormatter(new Type[] { typeof(string) });
        }

        public void StartChannel()
        {
            bStopped = false;
            oPollThread = new Thread(PollQueue);
            oPollThread.IsBackground = true;
            oPollThread.Start();
        }

        public void StopChannel()
        {
            bStopped = true;
            if (oPollThread != null)
            {
                // The loop sees bStopped only after a Receive wait or the sleep ends, so with an
                // interval of 500 ms, stopping can take about 1000 ms.
                oPollThread.Join();
            }
        }

        public void PauseChannel()
        {
            bPaused = true;
        }

        public void ResumeChannel()
        {
            bPaused = false;
        }

        private void PollQueue()
        {
            eBuzzQueue inboundChannelsMessageQ = (eBuzzQueue)eBuzzQueueManager.GetQueue("InBoundChannelMsgQ");
            while (!bStopped)
            {
                try
                {
                    // While messages keep arriving, this receives them back to back without
                    // sleeping; only a timeout, an error or a pause leads to the sleep below.
                    while (!bPaused && !bStopped)
                    {
                        inboundChannelsMessageQ.Enqueue(oMSMQueue.Receive(TimeSpan.FromMilliseconds(GenericConfigManager.MSMQ_INBOUND_POLL_INTERVAL)));
                    }
                }
                catch (MessageQueueException)
                {
                    // Receive throws when no message came within the interval.
                }
                catch (Exception ex)
                {
                    LogWriter.WriteErrorLog("MSMQInboundChannel.cs", "MSMQInboundChannel", "PollQueue", ex.ToString());
                }
                // Also runs while paused, so a paused channel rechecks its flags once per
                // interval.
                Thread.Sleep(GenericConfigManager.MSMQ_INBOUND_POLL_INTERVAL);
            }
        }
    }
}
