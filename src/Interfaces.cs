using eBuzz.BaseClassesNStructs;

namespace eBuzz.Interfaces
{
    /// <summary>
    /// A channel plug-in created by ChannelManager for each loaded channel.
    /// </summary>
    public interface IChannel
    {
        string ChannelName { get; }

        void Initialize(ChannelInfo channelInfo);

        void StartChannel();

        void StopChannel();

        void PauseChannel();

        void ResumeChannel();
    }

    /// <summary>
    /// A channel that delivers outbound messages with the channel's formatter.
    /// </summary>
    public interface IOutboundChannel : IChannel
    {
        void LoadChannelFormatter();
    }
}
