/*
 * Drains the inbound channel queue and turns each raw MSMQ message into outbound messages.
 * Initialize subscribes a handler to the queue's enqueue event, and that handler empties the
 * queue, starting one long-running task per message. ProcessMessages builds the category named by
 * the message label and lets it parse the message. The result, its child and its slices then go
 * through MessageSplitter to MessageDispatcher, while unknown categories are reported through
 * SendScreenMessage.
 */
using eBuzz.BaseClassesNStructs;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Messaging;
using System.Threading.Tasks;

namespace eBuzz.Common
{
    public class MessageEventProcessor
    {
        public delegate void ScreenMessageHandler(ScreenMessageEventArgs data);

        /// <summary>
        /// Raised with red text when a label names no loaded category; with no subscribers, nothing
        /// happens.
        /// </summary>
        public static event ScreenMessageHandler SendScreenMessage;

        /// <summary>
        /// Cached across Initialize calls; DeInitialize leaves it in place, so a later Initialize
        /// reuses the same queue.
        /// </summary>
        private static eBuzzQueue inboundChannelsMessageQ = null;

        private static eBuzzQEnqueueEventHandler InboundChannelsMsgQHandler = null;

        public static void Initialize()
        {
            if (InboundChannelsMsgQHandler == null)
            {
                InboundChannelsMsgQHandler = new eBuzzQEnqueueEventHandler(InboundChannelsMsgQ_enqueueEvent);
            }
            if (inboundChannelsMessageQ == null)
            {
                inboundChannelsMessageQ = (eBuzzQueue)eBuzzQueueManager.GetQueue("InBoundChannelMsgQ");
            }
            // This runs on every call, so each Initialize adds one more subscription; each should
            // be paired with one DeInitialize.
            inboundChannelsMessageQ.enqueueEvent += InboundChannelsMsgQHandler;
        }

        public static void DeInitialize()
        {

            if (InboundChannelsMsgQHandler != null)
            {

                inboundChannelsMessageQ.enqueueEvent -= InboundChannelsMsgQHandler;

            }
        }



        private static void InboundChannelsMsgQ_enqueueEvent(MessageEventArgs e)
        {
            // Detaching first means enqueues during this drain raise no nested call; the loop
            // below picks those messages up instead.
            inboundChannelsMessageQ.enqueueEvent -= InboundChannelsMsgQHandler;

            bool loopflag = true;
            while (loopflag)
            {
                // Declared inside the loop so each lambda captures its own message; a variable
                // shared across iterations could hand a task a later message.
                Message dequeuedMsg;
                loopflag = inboundChannelsMessageQ.TryDequeue(out dequeuedMsg);
                if (loopflag)
                {
                    // The tasks are not awaited; ProcessMessages logs its own errors and disposes
                    // the message when it ends.
                    System.Threading.Tasks.Task.Factory.StartNew(() => ProcessMessages(dequeuedMsg), System.Threading.Tasks.TaskCreationOptions.LongRunning);
                }
            }
            inboundChannelsMessageQ.enqueueEvent += InboundChannelsMsgQHandler;
            // A message that arrived after the last failed TryDequeue but before the handler was
            // reattached raised no event, so it is drained now.
            if (!inboundChannelsMessageQ.IsEmpty)
            {
                InboundChannelsMsgQ_enqueueEvent(e);
            }

        }

        /// <summary>
        /// Takes ownership of oMessage and disposes it on every path, so callers must not touch it
        /// afterwards.
        /// </summary>
        public static void ProcessMessages(Message oMessage)
        {
            try
            {
                //Extract the msg category 

                string strMsgCat = oMessage.Label.TrimEnd();
                /// Make sure that msg cat is valid and is currently loaded
                if (BaseMessageCategory.MessageCatInfoList.ContainsKey(strMsgCat))
                {
                    //Instantiate the object
                    Type type = BaseMessageCategory.GetMessageCategoryType(strMsgCat);

                    if (type != null)
                    {
                        // Activator needs a public parameterless constructor on the category type;
                        // if there is none, the exception is logged by the catch below.
                        BaseMessageCategory processedMessage = (BaseMessageCategory)Activator.CreateInstance(type);

                        // Set the Msg Category code
                        processedMessage.MessageCatCode = strMsgCat;
                        //set the formatter string
                        processedMessage.MessageFormatter = BaseMessageCategory.GetMessageCategoryFormatterText(strMsgCat);

                        //Process the message
                        eBuzzMessage processedEbuzzMessage = processedMessage.ProcessMessage(oMessage);
                        // A message the category rejects is dropped silently: nothing is
                        // dispatched and no screen message is raised.
                        if (processedMessage.isValidMessage)
                        {
                            //For each of the splitters call the respective split methods 
                            List<eBuzzMessage> messagesToProcess = new List<eBuzzMessage>();
                            //For handling concatination
                            if (processedEbuzzMessage.ChildMessage != null)
                            {
                                // Dispatch order is the child message first, then the main
                                // message, then each sliced message in list order.
                                messagesToProcess.Add(processedEbuzzMessage.ChildMessage);
                            }
                            messagesToProcess.Add(processedEbuzzMessage);
                            if (processedEbuzzMessage.SlicedMessages != null && processedEbuzzMessage.SlicedMessages.Count > 0)
                            {
                                for (int i = 0; i < processedEbuzzMessage.SlicedMessages.Count; i++)
                                {
                                    messagesToProcess.Add(processedEbuzzMessage.SlicedMessages[i]);
                                }
                            }
                            for (int i = 0; i < messagesToProcess.Count; i++)
                            {
                                // Each message is split into outbound messages, and those are
                                // routed to their channel queues.
                                MessageDispatcher.Dispatch(MessageSplitter.Split(messagesToProcess[i]));
                            }
                        }

                    }


                }
                else
                {
                    SendScreenMessage?.Invoke(new ScreenMessageEventArgs("Failed to process message. " + strMsgCat + " is invalid/ inactive message category.", Color.Red));
                }

            }
            catch (Exception ex)
            {
                // Logged and not rethrown, since this runs on a task no caller observes.
                LogWriter.WriteErrorLog("MessageEventProcessor.cs", "MessageEventProcessor", "ProcessMessages", ex.ToString());


            }
            finally
            {
                oMessage.Dispose();
            }



        }

    }
}
