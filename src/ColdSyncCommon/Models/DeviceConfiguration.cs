/*
 * Holds one device's saved setup: the device info, the chart recorder settings, a collection of
 * curves, free-text notes and the creation version and time, all serialized through data
 * contracts. The constructor fills defaults, Copy builds a deep copy, and Equals with GetHashCode
 * compare notes, chart recorder settings, curves and device but ignore creation metadata. Because
 * data contract deserialization skips constructors, OnDeserialized restores an empty curve
 * collection when none was read.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using FluentValidation;
using FluentValidation.Results;
using PrisaDex.MCSPlatform.ChartRecorder.Models;
using PrisaDex.MCSPlatform.SensorCurves;
using PrisaDex.MLInfrastructure.Interfaces;
using PrisaDex.MLInfrastructure.Models;
using MCSPlatformCommon.Models;

namespace ColdSyncCommon.Models
{
    [DataContract(Namespace = "")]
    public class DeviceConfiguration : ModelBase, ISavableModel<DeviceConfiguration>, IEquatable<DeviceConfiguration>
    {
        private string notes;
        private DeviceInfo device;

        public DeviceConfiguration()
        {
            CreatedVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            ChartRecorderConfiguration = new ChartRecorderConfiguration();
            CreatedDate = DateTime.Now;
            Notes = string.Empty;
            Curves = new ObservableCollection<Curve>();
        }

        public bool CurveOnly { get; private set; }

        /// <summary>
        /// Reading gives the first curve or null; writing replaces every curve with the one value
        /// and sets CurveOnly, which is not serialized and not carried by Copy.
        /// </summary>
        public Curve Curve
        {
            get
            { return Curves.FirstOrDefault(); }
            set
            {
                Curves.Clear();
                Curves.Add(value);
                CurveOnly = true;
            }
        }

        [DataMember]
        public ObservableCollection<Curve> Curves { get; private set; }

        [DataMember]
        public ChartRecorderConfiguration ChartRecorderConfiguration { get; private set; }

        [DataMember]
        public string CreatedVersion { get; private set; }

        [DataMember]
        public DateTime CreatedDate { get; private set; }

        [DataMember]
        public string Notes
        {
            get { return notes; }
            set
            {
                // Null becomes empty, so Equals and GetHashCode can use Notes without a null
                // check.
                if (value == null)
                    value = string.Empty;

                notes = value;
            }
        }

        [DataMember]
        public DeviceInfo Device
        {
            get => device;
            set => SetProperty(ref device, value);
        }

        public string CachedDeviceSettingsFilename
        {
            // A missing Device or DriverInfo leaves the name empty, giving "_settings.json".
            get => $"{Device?.DriverInfo?.DriverName}_settings.json";
        }

        public bool IsDefault { get => false; }

        public override int GetHashCode()
        {
            // Only the curve count enters the hash, which still agrees with Equals because equal
            // configurations must have equal counts.
            return (Device?.GetHashCode() ?? -1) ^
                Notes.GetHashCode() ^
                ChartRecorderConfiguration.GetHashCode() ^
                Curves.Count;
        }

        public bool Equals(DeviceConfiguration other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (Notes != other.Notes)
                return false;

            if (!ChartRecorderConfiguration.Equals(other.ChartRecorderConfiguration))
                return false;

            // Order is ignored: counts must match and each curve here needs an equal curve
            // somewhere in the other list.
            if (Curves.Count != other.Curves.Count || Curves.Any(curve => !other.Curves.Any(c => c.Equals(curve))))
                return false;

            if (Device == null)
                return other.Device == null;

            return Device.Equals(other.Device);
        }

        public DeviceConfiguration Copy()
        {
            // The initializer runs after the constructor, so the copied version, date and parts
            // replace the fresh defaults.
            return new DeviceConfiguration()
            {
                CreatedVersion = CreatedVersion,
                CreatedDate = CreatedDate,
                Notes = Notes,
                Device = Device?.Copy(),
                ChartRecorderConfiguration = ChartRecorderConfiguration.Copy(),
                Curves = new ObservableCollection<Curve>(Curves.Select(c => c.Copy())),
            };
        }

        protected override ValidationResult Validate()
        {
            // An empty result has no errors, so every configuration counts as valid.
            return new ValidationResult();
        }

        [OnDeserialized]
        protected void OnDeserialized(StreamingContext context)
        {
            if (Curves == null)
                Curves = new ObservableCollection<Curve>();
        }
    }
}
