/*
 * Keeps a static, process-wide registry of channel objects keyed by name and drives their
 * lifecycle. AddChannelInstances fills the registry from ChannelInfo descriptions, creating one
 * instance per configured thread by reflection. StartChannels starts outbound channels before the
 * rest, and StopChannels stops them in the opposite order. Each start, stop, pause or resume that
 * fails is logged, and the loop moves on to the next channel.
 */
using eBuzz.BaseClassesNStructs;
using System.Collections.Concurrent;
using System.Collections.Generic;
using eBuzz.Interfaces;
using System;

namespace eBuzz.Common
{
    public class ChannelManager
    {
        static ConcurrentDictionary<string, IChannel> channelList = new ConcurrentDictionary<string, IChannel>();
        static Dictionary<string, ChannelInfo> channelInfoList = new Dictionary<string, ChannelInfo>();


        /// <summary>
        /// Public and mutable. This class only reads it, through GetDeliveryAddressIndexForChannel.
        /// </summary>
        public static Dictionary<int, int> ChannelAddressIndexMap = new Dictionary<int, int>();

        /// <summary>
        ///  List of all Channels with Info for getting channel properties.
        /// </summary>
        public static Dictionary<string, ChannelInfo> ChannelInfoList
        {
            // Returns the shared dictionary itself, so entries a caller adds or removes are seen
            // by every other user.
            get
            {
                return channelInfoList;
            }
        }

        /// <summary>
        /// Returns -1 when the id has no entry in ChannelAddressIndexMap; for example, an unmapped
        /// id 7 gives -1.
        /// </summary>
        public static int GetDeliveryAddressIndexForChannel(int channelId)
        {
            int index;
            if (!ChannelAddressIndexMap.TryGetValue(channelId, out index))
                index = -1;
            return index;
        }

        /// <summary>
        /// Add all channels for messages to be posted
        /// </summary>
        /// <param name="channelInfo"></param>
        public static void AddChannelInstances(ChannelInfo channelInfo)
        {

            // The type is built through its public parameterless constructor and cast to IChannel.
            // A type lacking either makes CreateInstance or the cast throw out of this method.
            Type t = channelInfo.ChannelType;

            IChannel channel;
            string strChannelName = channelInfo.ChannelName;
            // A NumberOfThreads of zero or less creates no instances.
            for (int i = 0; i < channelInfo.NumberOfThreads; i++)
            {
                channel = (IChannel)Activator.CreateInstance(t);
                // The same ChannelInfo is reused for every instance with only its name changed.
                // For example, "SMS" with three threads is initialised as SMS_Thread_0,
                // SMS_Thread_1 and SMS_Thread_2.
                channelInfo.ChannelName = strChannelName + "_Thread_" + i;

                channel.Initialize(channelInfo);
                if (channel is IOutboundChannel)
                {
                    (channel as IOutboundChannel).LoadChannelFormatter();
                }

                // The key is the name the channel reports after Initialize. If that name is
                // already registered, the new instance is dropped and the existing one is kept.
                if (null != channelList && !channelList.ContainsKey(channel.ChannelName))
                {
                    channelList.TryAdd(channel.ChannelName, channel);
                }

            }
            // Restores the caller's name after the loop. If Initialize or the formatter load
            // throws, this line is skipped and the suffixed name remains.
            channelInfo.ChannelName = strChannelName;

        }

        public static void StartChannels()
        {
            // The first pass starts only outbound channels and the second pass starts all the
            // others, so every outbound channel has StartChannel called before any other channel
            // does.
            foreach (IChannel channel in channelList.Values)
            {
                try
                {
                    if (channel is IOutboundChannel)
                    {
                        channel.StartChannel();
                    }
                }
                catch (Exception oError)
                {
                    LogWriter.WriteErrorLog("ChannelManager.cs", "ChannelManager", "StartChannels", oError.ToString());
                }
            }
            foreach (IChannel channel in channelList.Values)
            {
                try
                {
                    if (!(channel is IOutboundChannel))
                    {
                        channel.StartChannel();
                    }
                }
                catch (Exception oError)
                {
                    LogWriter.WriteErrorLog("ChannelManager.cs", "ChannelManager", "StartChannels", oError.ToString());
                }
            }
        }

        public static void StopChannels()
        {
            // Non-outbound channels are stopped first, then the outbound ones in the second loop.
            foreach (IChannel channel in channelList.Values)
            {
                try
                {
                    if (!(channel is IOutboundChannel))
                    {
                        channel.StopChannel();
                    }
                }
                catch (Exception oError)
                {
                    LogWriter.WriteErrorLog("ChannelManager.cs", "ChannelManager", "StopChannels", oError.ToString());
                }
            }
            foreach (IChannel channel in channelList.Values)
            {
                try
                {
                    if (channel is IOutboundChannel)
                    {
                        channel.StopChannel();
                    }
                }
                catch (Exception oError)
                {
                    LogWriter.WriteErrorLog("ChannelManager.cs", "ChannelManager", "StopChannels", oError.ToString());
                }
            }
        }
        /// <summary>
        /// Pauses all the channels
        /// </summary>
        public static void PauseChannels()
        {
            // Only channels that are not outbound are paused, so outbound channels keep running.
            foreach (IChannel channel in channelList.Values)
            {
                try
                {
                    if (!(channel is IOutboundChannel))
                    {
                        channel.PauseChannel();
                    }

                }
                catch (Exception oError)
                {
                    LogWriter.WriteErrorLog("ChannelManager.cs", "ChannelManager", "PauseChannels", oError.ToString());
                }
            }
        }

        /// <summary>
        /// Resumes all the channels
        /// </summary>
        public static void ResumeChannels()
        {
            // Mirrors PauseChannels: only non-outbound channels are resumed.
            foreach (IChannel channel in channelList.Values)
            {
                try
                {
                    if (!(channel is IOutboundChannel))
                    {
                        channel.ResumeChannel();
                    }

                }
                catch (Exception oError)
                {
                    LogWriter.WriteErrorLog("ChannelManager.cs", "ChannelManager", "ResumeChannels", oError.ToString());
                }
            }
        }


    }
}
