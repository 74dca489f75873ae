/*
 * Extension methods that format an output channel for display, either as a fixed "Output N" label
 * or as a short name.
 */
using PrisaDex.MLInfrastructure;
using PrisaDex.Zenneria;

namespace PrisaDex
{
    public static class Ls346OutputChannelExtensions
    {
        public static string OutputName(this Ls346OutputChannel channel)
        {
            return $"Output {(int)channel}";
        }

        public static string OutputChannelName(this Ls346OutputChannel channel)
        {
            var channelNumber = (int)channel;
            // Channel value zero shows its enum description instead of "0".
            if (channelNumber == 0)
            {
                return channel.GetDescription();
            }

            return $"{channelNumber}";
        }
    }
}
