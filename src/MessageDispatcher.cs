/*
 * Hands each outbound message to the queue for its channel, looked up by name from the queue
 * manager. Failures stay per message: a missing queue or an exception is logged, and the loop
 * moves on to the next message.
 */
using eBuzz.BaseClassesNStructs;
using System;
using System.Collections.Generic;

namespace eBuzz.Common
{
    public class MessageDispatcher
    {
        public static void Dispatch(List<eBuzzOutBoundMessage> messagesToDispatch)
        {
            foreach (eBuzzOutBoundMessage message in messagesToDispatch)
            {
                try
                {
                    // The queue name is built from the channel id, e.g. channel 7 gives
                    // OutBoundChannelMsgQ_7; a queue of another type fails the cast and is caught
                    // below.
                    eBuzzOutBoundMessageQueue oBQueue = (eBuzzOutBoundMessageQueue)eBuzzQueueManager.GetQueue("OutBoundChannelMsgQ_" + message.ChannelId);
                    if (oBQueue != null)
                    {
                        oBQueue.Enqueue(message);
                    }
                    else
                    {
                        LogWriter.WriteErrorLog("MessageDispatcher.cs", "MessageDispatcher", "Dispatch", "Channel not loaded or found" + message.ChannelId);
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteErrorLog("MessageDispatcher.cs", "MessageDispatcher", "Dispatch", ex.ToString());
                }
            }
        }
    }
}
