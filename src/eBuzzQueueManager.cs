/*
 * Provides named in-memory queues of three item types, each a ConcurrentQueue that raises an event
 * after an enqueue and after a successful dequeue. A static registry creates, finds and removes
 * these queues by name. The registry is a ConcurrentDictionary that already holds
 * InBoundChannelMsgQ when eBuzzQueueManager is first used. Callers get an IeBuzzQueue back and
 * cast it to the queue type they asked for.
 */
using System;
using System.Messaging;

using eBuzz.BaseClassesNStructs;
using System.Collections.Concurrent;
namespace eBuzz.Common
{

	#region [ Event Types and Delegates ]
	public delegate void eBuzzQEnqueueEventHandler (MessageEventArgs e);
	public delegate void eBuzzMessageQEnqueueEventHandler (eBuzzMessageEventArgs e);
	public delegate void eBuzzOutBoundMessageQEnqueueEventHandler (eBuzzOutBoundMessageEventArgs e);
	public delegate void eBuzzQDequeueEventHandler (MessageEventArgs e);
	public delegate void eBuzzMessageQDequeueEventHandler (eBuzzMessageEventArgs e);
	public delegate void eBuzzOutBoundMessageQDequeueEventHandler(eBuzzOutBoundMessageEventArgs e);

	#endregion


	#region [ Event Args for Events ]
	public class MessageEventArgs: EventArgs
	{
		public string	Label;
		public string	Id;

		public MessageEventArgs(string label, string id)
		{
			this.Label = label;
			this.Id = id;
		}
	}

	public class eBuzzMessageEventArgs : EventArgs
	{
		public eBuzzMessage Message;

		public eBuzzMessageEventArgs(eBuzzMessage message)
		{
			this.Message = message;
		}
	}

	public class eBuzzOutBoundMessageEventArgs : EventArgs
	{
		public eBuzzOutBoundMessage Message;

		public eBuzzOutBoundMessageEventArgs(eBuzzOutBoundMessage message)
		{
			this.Message = message;
		}
	}

	#endregion


	#region [ Queues ]

	public class eBuzzQueue : ConcurrentQueue<Message>, IeBuzzQueue
	{
		public string eBuzzQueueName = string.Empty;

		public event eBuzzQEnqueueEventHandler enqueueEvent;

         public event eBuzzQDequeueEventHandler dequeueEvent;

        public eBuzzQueue()
        {

        }

	    /// <summary>
	    /// Hides rather than overrides the base method, so the event fires only when called through
	    /// an eBuzzQueue reference. A call through a ConcurrentQueue&lt;Message&gt; reference
	    /// enqueues silently. Handlers run on the calling thread, after the item is already queued.
	    /// </summary>
	    public virtual new void Enqueue(Message oMessage)
		{
			base.Enqueue(oMessage);

			if (enqueueEvent != null)
			{
				enqueueEvent(new MessageEventArgs(oMessage.Label, oMessage.Id));
			}
		}

        /// <summary>
        /// The event carries only the label and id of the removed message.
        /// </summary>
        public virtual new bool TryDequeue(out Message oMessage)
		{ 
			bool result = base.TryDequeue(out oMessage);
			

			if (result && dequeueEvent != null)
			{
				dequeueEvent(new MessageEventArgs(oMessage.Label, oMessage.Id));
			}

			return result;
		}


	}
	
	/// <summary>
	/// Same pattern as eBuzzQueue for eBuzzMessage items, except that the events hand over the
	/// message itself.
	/// </summary>
	public class eBuzzMessageQueue : ConcurrentQueue<eBuzzMessage>, IeBuzzQueue
	{
		public string eBuzzQueueName = string.Empty;

		public event eBuzzMessageQEnqueueEventHandler enqueueEvent;
        public event eBuzzMessageQDequeueEventHandler dequeueEvent;
		
		public eBuzzMessageQueue()
		{
			
		}

		public new virtual void Enqueue(eBuzzMessage oMessage)
		{
			base.Enqueue(oMessage);
			
			if (enqueueEvent != null)
			{
				enqueueEvent(new eBuzzMessageEventArgs(oMessage));
			}
		}

		public new virtual bool TryDequeue(out eBuzzMessage oMessage)
		{
			bool result = base.TryDequeue(out oMessage);
			
			// As in eBuzzQueue, the event fires only after a successful dequeue.
			if (result && dequeueEvent != null)
			{
				dequeueEvent(new eBuzzMessageEventArgs(oMessage));
			}

            return result;
		}
	}

	/// <summary>
	/// Same pattern again for eBuzzOutBoundMessage items; the method hiding means base-typed calls
	/// raise no events.
	/// </summary>
	public class eBuzzOutBoundMessageQueue : ConcurrentQueue<eBuzzOutBoundMessage>, IeBuzzQueue
	{
		public string eBuzzQueueName = string.Empty;
		
		public event eBuzzOutBoundMessageQEnqueueEventHandler enqueueEvent;
		public event eBuzzOutBoundMessageQDequeueEventHandler dequeueEvent;
		
		public eBuzzOutBoundMessageQueue()
		{
			
		}

        public new virtual void Enqueue(eBuzzOutBoundMessage oMessage)
		{
			base.Enqueue(oMessage);
			
			if (enqueueEvent != null)
			{
				enqueueEvent(new eBuzzOutBoundMessageEventArgs(oMessage));
			}
		}

		public new virtual bool TryDequeue(out eBuzzOutBoundMessage oMessage)
		{
			bool result = base.TryDequeue(out oMessage);
			
			// Fires only after a successful dequeue, so Message is never null.
			if (result && dequeueEvent != null)
			{
				dequeueEvent(new eBuzzOutBoundMessageEventArgs(oMessage));
			}

            return result;
		}
	}

	#endregion

	public class eBuzzQueueManager
	{
		#region [ Enums ]
		public enum QueueTypes
		{
			/// <summary>
			/// Values are 0, 1 and 2. CreateQueue treats eBuzzQueue and any unlisted value alike,
			/// building a plain eBuzzQueue.
			/// </summary>
			eBuzzQueue = 000,
			eBuzzMessageQueue,
			eBuzzOutBoundMessageQueue
		};
		#endregion

		#region [ Public Variables ]
		public static ConcurrentDictionary<string, IeBuzzQueue> queueList = null;

		#endregion


		#region [ Constructors ]
		/// <summary>
		/// Runs before the first use of any static member, so the registry always exists and holds
		/// InBoundChannelMsgQ as an eBuzzQueue.
		/// </summary>
		static eBuzzQueueManager()
		{
			queueList = new ConcurrentDictionary<string, IeBuzzQueue>();
			CreateQueue("InBoundChannelMsgQ", QueueTypes.eBuzzQueue);
		}
		#endregion
		
		#region [ Methods ]
		/// <summary>
		/// Returns the queue registered under the trimmed name, creating one of the requested type
		/// if none exists. An existing queue is returned whatever type was asked for, so a cast to
		/// a different type fails. Example: " Alerts " and "Alerts" both map to the key Alerts.
		/// </summary>
		public static IeBuzzQueue CreateQueue(string QueueName, QueueTypes queueType)
		{
			string	queueName = QueueName.Trim();
			IeBuzzQueue retval = null;
			
			// An empty name registers no queue and gives null.
			if (queueName.Equals(string.Empty))
			{
				return null;
			}
			
			// Two threads can each build a queue; GetOrAdd gives both the one registered first.
			if (queueList.ContainsKey(queueName))
			{
				retval = queueList[queueName];
			}
			else
			{
				switch (queueType)
				{
					case QueueTypes.eBuzzMessageQueue:
						var obzMessageQueue = new eBuzzMessageQueue();
						obzMessageQueue.eBuzzQueueName = queueName;

						retval = queueList.GetOrAdd(queueName, obzMessageQueue);
						break;

				case QueueTypes.eBuzzOutBoundMessageQueue:
					var oeBuzzOutBoundMessageQueue = new eBuzzOutBoundMessageQueue();
                    oeBuzzOutBoundMessageQueue.eBuzzQueueName = queueName;

					retval = queueList.GetOrAdd(queueName, oeBuzzOutBoundMessageQueue);
					break;

				default:
						var oDefMessageQueue = new eBuzzQueue();
						oDefMessageQueue.eBuzzQueueName = queueName;
						retval = queueList.GetOrAdd(queueName, oDefMessageQueue);
					
					break;
				}

			}
			
			return retval;
		}
		
		/// <summary>
		/// Uses the name as given, without trimming, so it must match the stored trimmed key.
		/// Returns false when no such queue exists.
		/// </summary>
		public static bool RemoveQueue(string QueueName)
		{
			IeBuzzQueue oeBuzzQueue;
			bool retVal = false;
			if (queueList.ContainsKey(QueueName))
			{
				retVal = queueList.TryRemove(QueueName, out oeBuzzQueue);
			}
			
			oeBuzzQueue = null;
			return retVal;
		}

		/// <summary>
		/// Returns null for an unknown name. As in CreateQueue, the name is trimmed before the
		/// lookup.
		/// </summary>
		public static IeBuzzQueue GetQueue(string QueueName)
		{
			
			string	queueName = QueueName.Trim();
			IeBuzzQueue retval = null;
			if (queueList.ContainsKey(queueName))
			{
				retval = queueList[queueName];
			}
			
			return retval;
			
		}
		#endregion

	}
}
