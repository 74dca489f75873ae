/*
 * Lists the channels that an Ls372 option provides and formats data channel names. Without a
 * scanner only channel _1 exists; the scanner options extend the list to _8 or _16, optionally
 * preceded by None as the all-channels entry and followed by control channel A.
 */
using System;
using System.Collections.Generic;

namespace PrisaDex
{
    public static class Ls372OptionsHelper
    {
        /// <summary>
        /// The loop steps the enum from _1 up to lastChannel, so it relies on those members having
        /// consecutive values; an unknown option throws. Example: Scanner3708 with default
        /// arguments gives _1 to _8, then A.
        /// </summary>
        public static List<Ls372Channel> GetChannelsList(Ls372Option option, bool includeAllChannel = false, bool includeAChannel = true)
        {
            var channels = new List<Ls372Channel>();
            Ls372Channel lastChannel;
            switch (option)
            {
                case Ls372Option.None:
                    lastChannel = Ls372Channel._1;
                    break;
                case Ls372Option.Scanner3708:
                    lastChannel = Ls372Channel._8;
                    break;
                case Ls372Option.Scanner3726:
                    lastChannel = Ls372Channel._16;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // For Ls372Option.None the None entry is skipped even when includeAllChannel is true.
            if (includeAllChannel & option != Ls372Option.None)
                channels.Add(Ls372Channel.None);
            for (var channel = Ls372Channel._1; channel <= lastChannel; channel++) 
                channels.Add(channel);

            if (includeAChannel)
                channels.Add(Ls372Channel.A);

            return channels;
        }

        /// <summary>
        /// Example: input "3" with channel name "Probe" gives "Channel 3 Probe".
        /// </summary>
        public static string GetDataChannelName(string input, string channelName)
        {
            return $"Channel {input} {channelName}";
        }
    }
}
