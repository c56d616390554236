/*
 * Checks eBuzzQueueManager's registry of named queues and the enqueue and dequeue events of each
 * queue type. Names are trimmed on create and get, and creating a name that is already registered
 * returns the existing queue whatever type is asked for. The race part uses a Barrier so that two
 * threads create the same name at nearly the same moment, and every round checks that both got one
 * and the same queue.
 */
using System.Collections.Generic;
using System.Messaging;
using System.Threading;
using eBuzz.BaseClassesNStructs;
using eBuzz.Common;
using Xunit;

namespace eBuzz.Tests
{
    public class QueueManagerTests
    {
        [Fact]
        public void CreateGetAndRemoveFollowTheQueueNames()
        {
            // Surrounding spaces are trimmed, so lookups with other padding find the same queue.
            IeBuzzQueue oQueue = eBuzzQueueManager.CreateQueue(" TestQ_Create ", eBuzzQueueManager.QueueTypes.eBuzzMessageQueue);

            Assert.IsType<eBuzzMessageQueue>(oQueue);
            Assert.Same(oQueue, eBuzzQueueManager.GetQueue("TestQ_Create  "));
            // A name that is already registered returns that queue even though a different type is
            // requested.
            Assert.Same(oQueue, eBuzzQueueManager.CreateQueue("TestQ_Create", eBuzzQueueManager.QueueTypes.eBuzzOutBoundMessageQueue));
            // InBoundChannelMsgQ is expected to exist already, as a plain eBuzzQueue.
            Assert.IsType<eBuzzQueue>(eBuzzQueueManager.GetQueue("InBoundChannelMsgQ"));
            // A blank name gives null and registers nothing under the empty key.
            Assert.Null(eBuzzQueueManager.CreateQueue("  ", eBuzzQueueManager.QueueTypes.eBuzzQueue));
            Assert.False(eBuzzQueueManager.queueList.ContainsKey(""));

            // RemoveQueue does not trim the name, unlike create and get, so the padded name finds
            // nothing.
            Assert.False(eBuzzQueueManager.RemoveQueue(" TestQ_Create "));
            Assert.True(eBuzzQueueManager.RemoveQueue("TestQ_Create"));
            Assert.Null(eBuzzQueueManager.GetQueue("TestQ_Create"));

            // Two threads that create one new name at once both get the queue that is registered;
            // the second starts a little later each round.
            IeBuzzQueue oSecondQueue = null;
            int nMismatches = 0;
            // In each round, the first SignalAndWait releases both threads together. The second
            // makes the main thread read oSecondQueue only after the other thread has set it.
            Barrier oBarrier = new Barrier(2);
            Thread oSecond = new Thread(() =>
            {
                for (int i = 0; i < 2000; i++)
                {
                    oBarrier.SignalAndWait();
                    // The spin grows from 0 to 49 iterations, so the rounds cover both orders of
                    // arrival and nearly simultaneous calls.
                    Thread.SpinWait(i % 50);
                    oSecondQueue = eBuzzQueueManager.CreateQueue("TestQ_Race" + i, eBuzzQueueManager.QueueTypes.eBuzzQueue);
                    oBarrier.SignalAndWait();
                }
            });
            oSecond.Start();
            for (int i = 0; i < 2000; i++)
            {
                oBarrier.SignalAndWait();
                IeBuzzQueue oFirstQueue = eBuzzQueueManager.CreateQueue("TestQ_Race" + i, eBuzzQueueManager.QueueTypes.eBuzzQueue);
                oBarrier.SignalAndWait();
                nMismatches += oFirstQueue == oSecondQueue ? 0 : 1;
                // Removing each name keeps 2000 queues from staying in the registry.
                eBuzzQueueManager.RemoveQueue("TestQ_Race" + i);
            }
            oSecond.Join();
            Assert.Equal(0, nMismatches);
        }

        [Fact]
        public void MessageQueueRaisesDequeueEventOnlyForADequeuedMessage()
        {
            eBuzzQueue oQueue = (eBuzzQueue)eBuzzQueueManager.CreateQueue("TestQ_Msmq", eBuzzQueueManager.QueueTypes.eBuzzQueue);
            List<string> lstEvents = new List<string>();
            oQueue.enqueueEvent += e => lstEvents.Add("in:" + e.Label);
            oQueue.dequeueEvent += e => lstEvents.Add("out:" + e.Label);

            oQueue.Enqueue(new Message("body") { Label = "GENERAL" });
            Message oMessage;
            // The second TryDequeue finds the queue empty, returns false and must raise no event,
            // so only one out entry is recorded.
            Assert.True(oQueue.TryDequeue(out oMessage));
            Assert.False(oQueue.TryDequeue(out oMessage));

            Assert.Equal(new[] { "in:GENERAL", "out:GENERAL" }, lstEvents);
            eBuzzQueueManager.RemoveQueue("TestQ_Msmq");
        }

        [Fact]
        public void eBuzzMessageQueuesRaiseDequeueEventOnlyForADequeuedMessage()
        {
            eBuzzMessageQueue oQueue = new eBuzzMessageQueue();
            eBuzzOutBoundMessageQueue oOutQueue = new eBuzzOutBoundMessageQueue();
            List<object> lstEvents = new List<object>();
            oQueue.enqueueEvent += e => lstEvents.Add(e.Message);
            oQueue.dequeueEvent += e => lstEvents.Add(e.Message);
            oOutQueue.enqueueEvent += e => lstEvents.Add(e.Message);
            oOutQueue.dequeueEvent += e => lstEvents.Add(e.Message);
            eBuzzMessage oMessage = new eBuzzMessage();
            eBuzzOutBoundMessage oOutMessage = new eBuzzOutBoundMessage();

            oQueue.Enqueue(oMessage);
            Assert.True(oQueue.TryDequeue(out oMessage));
            Assert.False(oQueue.TryDequeue(out oMessage));
            oOutQueue.Enqueue(oOutMessage);
            Assert.True(oOutQueue.TryDequeue(out oOutMessage));
            Assert.False(oOutQueue.TryDequeue(out oOutMessage));

            // Each queue raises one enqueue and one dequeue event, and both carry the same message
            // object.
            Assert.Equal(4, lstEvents.Count);
            Assert.Same(lstEvents[0], lstEvents[1]);
            Assert.Same(lstEvents[2], lstEvents[3]);
        }
    }
}
