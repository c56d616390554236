/*
 * Delivers outbound messages: Initialize creates this channel's queue and links its enqueue event
 * to an AutoResetEvent, LoadChannelFormatter may replace the plain "{0}" template, and a
 * background thread started by StartChannel dequeues and posts each message as a form. Initialize
 * must come first, because LoadChannelFormatter reads oChannelInfo and the thread uses the queue
 * and URL that Initialize sets.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Threading;
using eBuzz.BaseClassesNStructs;
using eBuzz.Common;
using eBuzz.Interfaces;

namespace eBuzz.Channels
{
    /// <summary>
    /// Outbound channel: takes the messages of its queue OutBoundChannelMsgQ_&lt;ChannelId&gt; and
    /// posts each, put in the channel's default template, over HTTP to the URL in its gateway
    /// parameters.
    /// </summary>
    public class OutBoundChannel : IOutboundChannel
    {
        private ChannelInfo oChannelInfo;
        private eBuzzOutBoundMessageQueue oOutBoundQueue;
        /// <summary>
        /// Set on each enqueue, on stop and on resume, so the sending thread wakes at once instead
        /// of waiting out its one-second timeout.
        /// </summary>
        private readonly AutoResetEvent oMessageArrived = new AutoResetEvent(false);
        private string strURL;
        /// <summary>
        /// With the default, the content is sent unchanged.
        /// </summary>
        private string strFormatter = "{0}";
        private Thread oSendThread;
        private volatile bool bStopped;
        private volatile bool bPaused;

        public string ChannelName { get; private set; }

        public void Initialize(ChannelInfo channelInfo)
        {
            oChannelInfo = channelInfo;
            ChannelName = channelInfo.ChannelName;
            strURL = CommonMethods.GetGatewayParamValue(channelInfo.MappedGateways.Find(gateway => gateway.IsActive).GatewayParameters, "URL");
            // The name carries the channel id, so ChannelId 3 gives "OutBoundChannelMsgQ_3".
            oOutBoundQueue = (eBuzzOutBoundMessageQueue)eBuzzQueueManager.CreateQueue("OutBoundChannelMsgQ_" + channelInfo.ChannelId, eBuzzQueueManager.QueueTypes.eBuzzOutBoundMessageQueue);
            oOutBoundQueue.enqueueEvent += e => oMessageArrived.Set();
        }

        /// <summary>
        /// Reads the channel's default template; {0} in it stands for the message content.
        /// </summary>
        public void LoadChannelFormatter()
        {
            byte[] bFormat = DataManager.GetChannelDefaultTemplate(oChannelInfo.ChannelId);
            // A null template keeps the current formatter, which is "{0}" if none was loaded
            // before.
            if (bFormat != null)
            {
                strFormatter = Encoding.UTF8.GetString(bFormat);
            }
        }

        public void StartChannel()
        {
            bStopped = false;
            oSendThread = new Thread(SendMessages);
            oSendThread.IsBackground = true;
            oSendThread.Start();
        }

        public void StopChannel()
        {
            bStopped = true;
            // Wakes the thread from WaitOne so that Join does not wait out the full second.
            oMessageArrived.Set();
            if (oSendThread != null)
            {
                oSendThread.Join();
            }
        }

        public void PauseChannel()
        {
            bPaused = true;
        }

        public void ResumeChannel()
        {
            bPaused = false;
            oMessageArrived.Set();
        }

        private void SendMessages()
        {
            while (!bStopped)
            {
                eBuzzOutBoundMessage oMessage;
                // While paused nothing is dequeued, so messages stay in the queue until
                // ResumeChannel.
                if (bPaused || !oOutBoundQueue.TryDequeue(out oMessage))
                {
                    oMessageArrived.WaitOne(1000);
                    continue;
                }
                try
                {
                    NameValueCollection nvcValues = new NameValueCollection();
                    nvcValues.Add("ChannelId", oMessage.ChannelId.ToString());
                    nvcValues.Add("MessageCatCode", oMessage.MessageCatCode);
                    nvcValues.Add("UserId", oMessage.UserId);
                    nvcValues.Add("To", oMessage.DeliveryAddress);
                    nvcValues.Add("Subject", oMessage.Subject);
                    // Replace is used instead of string.Format, so other braces in the template
                    // stay literal and every "{0}" gets the content; "<b>{0}</b>" with "Hi" gives
                    // "<b>Hi</b>", and a null content removes the "{0}" marks.
                    nvcValues.Add("Message", strFormatter.Replace("{0}", oMessage.MessageContent));
                    using (WebClient oClient = new WebClient())
                    {
                        // UploadValues sends a form-encoded POST; a response with an error status
                        // throws WebException and ends up in the catch below.
                        oClient.UploadValues(strURL, nvcValues);
                    }
                }
                catch (Exception ex)
                {
                    // The message has already left the queue, so a failed post is only logged and
                    // not tried again.
                    LogWriter.WriteErrorLog("OutBoundChannel.cs", "OutBoundChannel", "SendMessages", ex.ToString());
                }
            }
        }
    }
}
