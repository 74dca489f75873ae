// Stand-in for the host SDK (MCSPlatformCommon.DataFeed): a driver's data channels and the data feed engine that collects them,
// written from this repo's callers. A channel really keeps its latest value, time stamp and active state and notifies changes.
using System.ComponentModel;
using PrisaDex.MLInfrastructure.Types;
using Prism.Mvvm;

namespace MCSPlatformCommon.DataFeed
{
    public interface IDataChannel : INotifyPropertyChanged
    {
        string InstrumentName { get; }

        string ChannelName { get; }

        object Value { get; }

        bool IsActive { get; }

        DateTime UpdateTimestamp { get; }
    }

    /// <summary>One value a driver publishes (a temperature, a heater output...), refreshed by the driver.</summary>
    public class DataChannel : BindableBase, IDataChannel
    {
        private object value;
        private bool isActive;
        private bool isDefault;
        private DateTime updateTimestamp;

        public DataChannel(string instrumentName, string channelName, string description, DataType dataType, double refreshFrequencyInMs)
        {
            InstrumentName = instrumentName;
            ChannelName = channelName;
        }

        public string InstrumentName { get; }

        public string ChannelName { get; }

        /// <summary>The instrument's default channel of this kind (the one a chart shows first).</summary>
        public bool IsDefault
        {
            get => isDefault;
            set => SetProperty(ref isDefault, value);
        }

        /// <summary>The latest value, null when cleared.</summary>
        public object Value
        {
            get => value;
            private set => SetProperty(ref this.value, value);
        }

        /// <summary>True from the first update until <see cref="SetInactiveAndClearValue"/>.</summary>
        public bool IsActive
        {
            get => isActive;
            private set => SetProperty(ref isActive, value);
        }

        public DateTime UpdateTimestamp
        {
            get => updateTimestamp;
            private set => SetProperty(ref updateTimestamp, value);
        }

        public void UpdateCurrentValue(object newValue)
        {
            UpdateTimestamp = DateTime.Now;
            IsActive = true;
            Value = newValue;
        }

        public void SetInactiveAndClearValue()
        {
            IsActive = false;
            Value = null;
        }

        public override string ToString()
        {
            return $"{ChannelName} = {(IsActive ? Value?.ToString() ?? "--" : "inactive")}";
        }
    }

    public interface IDataFeedEngine
    {
        void AddRange(IEnumerable<DataChannel> dataChannels);
    }

    /// <summary>Collects the channels the drivers publish.</summary>
    public class DataFeedEngine : IDataFeedEngine
    {
        private readonly List<DataChannel> channels = new List<DataChannel>();

        public IReadOnlyList<DataChannel> DataChannels
        {
            get
            {
                lock (channels)
                {
                    return channels.ToList();
                }
            }
        }

        public void AddRange(IEnumerable<DataChannel> dataChannels)
        {
            lock (channels)
            {
                channels.AddRange(dataChannels.Where(channel => !channels.Contains(channel)));
            }
        }
    }
}
