/*
 * Holds three lookup tables of allowed combinations of voltage excitation, current excitation and
 * resistance measurement range indices, and answers queries over them. All three tables are built
 * once in the constructor. GetTable picks the control-channel table for channel A; for other
 * channels it picks the table for the selected scanner option, after checking that the channel
 * belongs to that option. Each query method filters or projects the chosen table. In every entry
 * of every table, the current index plus the resistance index equals the voltage index plus 19.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using JetBrains.Annotations;
using MCSPlatformCommon.Drivers;

namespace PrisaDex
{
    /// <summary>
    /// Class to provide ranges for all Ls372Driver Channels.
    /// </summary>
    public sealed class Ls372RangeTable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Ls372RangeTable"/> class.
        /// </summary>
        public Ls372RangeTable()
            : this(Ls372Option.Scanner3708)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Ls372RangeTable"/> class.
        /// </summary>
        /// <param name="option">Scanner channel card.</param>
        public Ls372RangeTable(Ls372Option option)
        {
            // Both scanner tables are built whatever the option, so changing Option later switches
            // tables without a rebuild.
            Option = option;
            Build3708Table();
            Build3726Table();
            BuildControlChannelTable();
        }

        /// <summary>
        /// Gets or sets Scanner Option
        /// </summary>
        public Ls372Option Option { get; set; }

        /// <summary>
        /// Check whether selected settings form a valid combination for given channel.
        /// </summary>
        /// <param name="channel">Channel whose settings to check.</param>
        /// <param name="voltageRange">Voltage excitation range.</param>
        /// <param name="measurementRange">Measurement range to check.</param>
        /// <returns>True if valid.</returns>
        public bool IsValidRangeSetting(Ls372Channel channel, Ls372VoltageExcitationRange voltageRange, Ls372ResistanceMeasurementRange measurementRange)
        {
            // Valid when the measurement range appears in an entry with this voltage excitation
            // range; an excitation range absent from the table gives an empty list and so false.
            return GetValidMeasurementRanges(channel, voltageRange).Contains(measurementRange);
        }

        /// <summary>
        /// Check whether selected settings form a valid combination for given channel.
        /// </summary>
        /// <param name="channel">Channel whose settings to check.</param>
        /// <param name="currentRange">Current excitation range.</param>
        /// <param name="measurementRange">Measurement range to check.</param>
        /// <returns>True if valid.</returns>
        public bool IsValidRangeSetting(Ls372Channel channel, Ls372CurrentExcitationRange currentRange, Ls372ResistanceMeasurementRange measurementRange)
        {
            return GetValidMeasurementRanges(channel, currentRange).Contains(measurementRange);
        }

        /// <summary>
        /// Check whether selected settings form a valid combination for given channel.
        /// </summary>
        /// <param name="channel">Channel whose settings to check.</param>
        /// <param name="excitationMode">Voltage or Current Excitation mode.</param>
        /// <param name="excitationRange">Excitation range index.</param>
        /// <param name="measurementRange">Measurement range to check.</param>
        /// <returns>True if valid.</returns>
        public bool IsValidRangeSetting(Ls372Channel channel, SourceMode excitationMode, int excitationRange, Ls372ResistanceMeasurementRange measurementRange)
        {
            // The integer is cast straight to the matching excitation enum without a range check,
            // so an index not in the table finds no entries and returns false. Any mode other than
            // voltage or current throws.
            switch (excitationMode)
            {
                case SourceMode.Voltage:
                    return IsValidRangeSetting(channel, (Ls372VoltageExcitationRange)excitationRange, measurementRange);
                case SourceMode.Current:
                    return IsValidRangeSetting(channel, (Ls372CurrentExcitationRange)excitationRange, measurementRange);
                default:
                    throw new ArgumentOutOfRangeException(nameof(excitationMode), excitationMode, null);
            }
        }

        /// <summary>
        /// Returns List of all valid Measurement Ranges for given Excitation Range.
        /// </summary>
        /// <param name="channel">Channel whose table to search.</param>
        /// <param name="voltageRange">Voltage excitation range to get measurement ranges for.</param>
        /// <returns>List of all valid Measurement Ranges.</returns>
        public List<Ls372ResistanceMeasurementRange> GetValidMeasurementRanges(Ls372Channel channel, Ls372VoltageExcitationRange voltageRange)
        {
            // Results keep table order and may be empty; ToList returns a new list, so callers may
            // change it freely.
            return GetTable(channel)
                .Where(e => e.VoltageRange == voltageRange)
                .Select(e => e.ResistanceRange)
                .ToList();
        }

        /// <summary>
        /// Returns List of all valid Measurement Ranges for given Excitation Range.
        /// </summary>
        /// <param name="channel">Channel whose table to search.</param>
        /// <param name="currentRange">Current excitation range to get measurement ranges for.</param>
        /// <returns>List of all valid Measurement Ranges.</returns>
        public List<Ls372ResistanceMeasurementRange> GetValidMeasurementRanges(Ls372Channel channel, Ls372CurrentExcitationRange currentRange)
        {
            return GetTable(channel)
                .Where(e => e.CurrentExcitation == currentRange)
                .Select(e => e.ResistanceRange)
                .ToList();
        }

        /// <summary>
        /// Within one table each pair of voltage and resistance ranges occurs at most once, so this
        /// list has zero or one element.
        /// </summary>
        public List<Ls372CurrentExcitationRange> GetValidCurrentExcitationRange(Ls372Channel channel, Ls372VoltageExcitationRange voltageRange, Ls372ResistanceMeasurementRange resistanceRange)
        {
            return GetTable(channel)
                .Where(e => e.VoltageRange == voltageRange && e.ResistanceRange == resistanceRange)
                .Select(e => e.CurrentExcitation)
                .ToList();
        }

        /// <summary>
        /// Each pair of current and resistance ranges also occurs at most once in a table, so at
        /// most one voltage range is returned.
        /// </summary>
        public List<Ls372VoltageExcitationRange> GetValidVoltageExcitationRange(Ls372Channel channel, Ls372CurrentExcitationRange currentRange, Ls372ResistanceMeasurementRange resistanceRange)
        {
            return GetTable(channel)
                .Where(e => e.CurrentExcitation == currentRange && e.ResistanceRange == resistanceRange)
                .Select(e => e.VoltageRange)
                .ToList();
        }

        /// <summary>
        /// Returns distinct values without sorting them, unlike GetAllMeasurementRanges.
        /// </summary>
        public List<Ls372VoltageExcitationRange> GetAllVoltageExcitationRanges(Ls372Channel channel)
        {
            return GetTable(channel)
                .Select(e => e.VoltageRange)
                .Distinct()
                .ToList();
        }

        public List<Ls372CurrentExcitationRange> GetAllCurrentExcitationRanges(Ls372Channel channel)
        {
            return GetTable(channel)
                .Select(e => e.CurrentExcitation)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Sorted by enum value, so the indices come out in ascending order; e.g. channels on the
        /// 3708 scanner give 1 through 20.
        /// </summary>
        public List<Ls372ResistanceMeasurementRange> GetAllMeasurementRanges(Ls372Channel channel)
        {
            var resistanceMeasurementRanges =  GetTable(channel)
                .Select(e => e.ResistanceRange)
                .Distinct()
                .ToList();

            resistanceMeasurementRanges.Sort();
            return resistanceMeasurementRanges;
        }

        /// <summary>
        /// Returns the stored list itself, so a caller that changes it changes every later answer.
        /// Channel A skips the option check and always gets the control table. Channel None passes
        /// the check and gets the option's table, while any other channel not listed for the option
        /// throws. Option None shares the 3726 table.
        /// </summary>
        public List<Ls372RangeTableEntry> GetTable(Ls372Channel channel)
        {
            if (channel == Ls372Channel.A)
            {
                return tableControlChannel;
            }

            if (!Ls372OptionsHelper.GetChannelsList(Option).Contains(channel) && channel != Ls372Channel.None)
            {
                throw new ArgumentOutOfRangeException(nameof(channel), $"{channel} is not valid.");
            }

            switch (Option)
            {
                case Ls372Option.None:
                case Ls372Option.Scanner3726:
                    return table3726;
                case Ls372Option.Scanner3708:
                    return table3708;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Casts raw indices to the three enums without checking that they are defined values.
        /// </summary>
        private static Ls372RangeTableEntry BuildTableEntry(int voltageRangeIndex, int currentRangeIndex, int resistanceRangeIndex)
        {
            return new Ls372RangeTableEntry((Ls372VoltageExcitationRange) voltageRangeIndex,(Ls372CurrentExcitationRange) currentRangeIndex, (Ls372ResistanceMeasurementRange) resistanceRangeIndex );
        }

        /// <summary>
        /// Each loop fixes one voltage index and pairs a descending current index with an ascending
        /// resistance index; e.g. voltage 8 runs from current 22 with resistance 5 to current 7
        /// with resistance 20. The eight loops add 16, 17, 18, 19, 20, 20, 19 and 18 entries, 147
        /// in all. Resistance indices span 1 to 20 and current indices 2 to 22.
        /// </summary>
        [SuppressMessage("Performance", "S1643", Justification = "Easier to copy/paste from specification.")]
        private void Build3708Table()
        {
            table3708 = new List<Ls372RangeTableEntry>();
            for (var measurementRange = 0; measurementRange <= 15; measurementRange++)
            {
                table3708.Add(BuildTableEntry(8, 22 - measurementRange, 5 + measurementRange));
            }
            for (var measurementRange = 0; measurementRange <= 16; measurementRange++)
            {
                table3708.Add(BuildTableEntry(7, 22 - measurementRange, 4 + measurementRange));
            }

            for (var measurementRange = 0; measurementRange <= 17; measurementRange++)
            {
                table3708.Add(BuildTableEntry(6, 22 - measurementRange, 3 + measurementRange));
            }

            for (var measurementRange = 0; measurementRange <= 18; measurementRange++)
            {
                table3708.Add(BuildTableEntry(5, 22 - measurementRange, 2 + measurementRange));
            }

            for (var measurementRange = 0; measurementRange <= 19; measurementRange++)
            {
                table3708.Add(BuildTableEntry(4, 22 - measurementRange, 1 + measurementRange));
            }

            for (var measurementRange = 0; measurementRange <= 19; measurementRange++)
            {
                table3708.Add(BuildTableEntry(3, 21 - measurementRange, 1 + measurementRange));
            }

            for (var measurementRange = 0; measurementRange <= 18; measurementRange++)
            {
                table3708.Add(BuildTableEntry(2, 20 - measurementRange, 1 + measurementRange));
            }

            for (var measurementRange = 0; measurementRange <= 17; measurementRange++)
            {
                table3708.Add(BuildTableEntry(1, 19 - measurementRange, 1 + measurementRange));
            }
        }

        /// <summary>
        /// Same pattern over voltage indices 12 down to 1: loop sizes rise from 14 to 22 entries
        /// and fall back to 19, 222 entries in all. Resistance indices reach 22 and current indices
        /// go down to 1.
        /// </summary>
        [SuppressMessage("Performance", "S1643", Justification = "Easier to copy/paste from specification.")]
        private void Build3726Table()
        {
            table3726 = new List<Ls372RangeTableEntry>();

            for (var measurementRange = 0; measurementRange <= 13; measurementRange++)
            {
                table3726.Add(BuildTableEntry(12, 22 - measurementRange, 9 + measurementRange));
            }

            for (var measurementRange = 0; measurementRange <= 14; measurementRange++)
            {
                table3726.Add(BuildTableEntry(11, 22 - measurementRange, 8 + measurementRange));
            }

            for (var measurementRange = 0; measurementRange <= 15; measurementRange++)
            {
                table3726.Add(BuildTableEntry(10, 22 - measurementRange, 7 + measurementRange));
            }

            for (var measurementRange = 0; measurementRange <= 16; measurementRange++)
            {
                table3726.Add(BuildTableEntry(9, 22 - measurementRange, 6 + measurementRange));
            }

            for (var measurementRange = 0; measurementRange <= 17; measurementRange++)
            {
                table3726.Add(BuildTableEntry(8, 22 - measurementRange, 5 + measurementRange));
            }

            for (var measurementRange = 0; measurementRange <= 18; measurementRange++)
            {
                table3726.Add(BuildTableEntry(7, 22 - measurementRange, 4 + measurementRange));
            }

            for (var measurementRange = 0; measurementRange <= 19; measurementRange++)
            {
                table3726.Add(BuildTableEntry(6, 22 - measurementRange, 3 + measurementRange));
            }

            for (var measurementRange = 0; measurementRange <= 20; measurementRange++)
            {
                table3726.Add(BuildTableEntry(5, 22 - measurementRange, 2 + measurementRange));
            }

            for (var measurementRange = 0; measurementRange <= 21; measurementRange++)
            {
                table3726.Add(BuildTableEntry(4, 22 - measurementRange, 1 + measurementRange));
            }

            for (var measurementRange = 0; measurementRange <= 20; measurementRange++)
            {
                table3726.Add(BuildTableEntry(3, 21 - measurementRange, 1 + measurementRange));
            }

            for (var measurementRange = 0; measurementRange <= 19; measurementRange++)
            {
                table3726.Add(BuildTableEntry(2, 20 - measurementRange, 1 + measurementRange));
            }

            for (var measurementRange = 0; measurementRange <= 18; measurementRange++)
            {
                table3726.Add(BuildTableEntry(1, 19 - measurementRange, 1 + measurementRange));
            }
        }


        /// <summary>
        /// Six entries, all at voltage index 5, with current 11 down to 6 and resistance 13 up to
        /// 18.
        /// </summary>
        [SuppressMessage("Performance", "S1643", Justification = "Easier to copy/paste from specification.")]
        private void BuildControlChannelTable()
        {
            tableControlChannel = new List<Ls372RangeTableEntry>();
            for (var measurementRange = 0; measurementRange <= 5; measurementRange++)
            {
                tableControlChannel.Add(BuildTableEntry(5, 11 - measurementRange, 13 + measurementRange));
            }
        }

        /// <summary>
        /// Marked nullable, but the constructor assigns all three tables before any query can run.
        /// </summary>
        [CanBeNull] private List<Ls372RangeTableEntry> table3708;

        [CanBeNull] private List<Ls372RangeTableEntry> table3726;

        [CanBeNull] private List<Ls372RangeTableEntry> tableControlChannel;
    }

    /// <summary>
    /// Immutable triple of range indices for one allowed combination; the table's query methods
    /// filter and project these entries.
    /// </summary>
    public sealed class Ls372RangeTableEntry
    {
        public Ls372RangeTableEntry(Ls372VoltageExcitationRange voltageRange, Ls372CurrentExcitationRange currentExcitation, Ls372ResistanceMeasurementRange resistanceRange)
        {
            VoltageRange = voltageRange;
            CurrentExcitation = currentExcitation;
            ResistanceRange = resistanceRange;
        }

        public Ls372VoltageExcitationRange VoltageRange { get; }

        public Ls372CurrentExcitationRange CurrentExcitation { get; }

        public Ls372ResistanceMeasurementRange ResistanceRange { get; }
    }
}
