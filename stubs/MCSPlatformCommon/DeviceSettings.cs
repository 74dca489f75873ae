// Stand-in for the host SDK (MCSPlatformCommon.Settings.DeviceSettings): the base of a driver's settings, written from this repo's callers.
// A device's settings list the communication interfaces it offers; the simulator interface is always there, first.
using System.Runtime.Serialization;
using FluentValidation;
using MCSPlatformCommon.Drivers;
using PrisaDex.MLInfrastructure.Models;
using Prism.Regions;

namespace MCSPlatformCommon.Settings
{
    [DataContract(Namespace = "")]
    public abstract class DeviceSettings : ModelBase
    {
        private string currentInterface;

        protected DeviceSettings()
        {
            SupportedInterfaces = new List<InterfaceSettings> { new SimulatorSettings() };
            currentInterface = SimulatorSettings.SimulatorName;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string CommunicationLoggerName { get; set; }

        /// <summary>The start of the instrument's *IDN? answer, checked on connecting.</summary>
        [DataMember]
        public string InstrumentSignature { get; set; }

        /// <summary>Read the settings from the instrument on connecting instead of applying these.</summary>
        [DataMember]
        public bool ImportSettingsOnConnect { get; set; }

        /// <summary>The interfaces the device can be reached through; the simulator comes first.</summary>
        [DataMember]
        public List<InterfaceSettings> SupportedInterfaces { get; private set; }

        public IReadOnlyList<InterfaceSettings> Interfaces => SupportedInterfaces;

        /// <summary>The name of the interface in use.</summary>
        [DataMember]
        public string CurrentInterface
        {
            get => currentInterface;
            set
            {
                if (SetProperty(ref currentInterface, value))
                {
                    RaisePropertyChanged(nameof(CurrentInterfaceSettings));
                }
            }
        }

        public InterfaceSettings CurrentInterfaceSettings => SupportedInterfaces?.FirstOrDefault(supported => supported.Name == CurrentInterface);

        public virtual DriverCategory DriverCategory => DriverCategory.None;

        public virtual string HelpTarget => null;

        public virtual string HelpContext => null;

        /// <summary>Shows these settings in the host's device settings tab (WPF in the host).</summary>
        public virtual void ShowProperties(IRegionManager regionManager, DeviceSettings deviceSettings)
        {
        }

        /// <summary>A copy: new settings from <see cref="CreateNewSettings"/> with this one's common members (the interfaces copied).</summary>
        public virtual DeviceSettings Copy()
        {
            var copy = CreateNewSettings();
            copy.Name = Name;
            copy.CommunicationLoggerName = CommunicationLoggerName;
            copy.InstrumentSignature = InstrumentSignature;
            copy.ImportSettingsOnConnect = ImportSettingsOnConnect;
            copy.SupportedInterfaces = SupportedInterfaces.Select(supported => supported.Copy()).ToList();
            copy.CurrentInterface = CurrentInterface;
            return copy;
        }

        public override bool Equals(object obj)
        {
            return obj is DeviceSettings other && other.GetType() == GetType()
                && Name == other.Name
                && CommunicationLoggerName == other.CommunicationLoggerName
                && InstrumentSignature == other.InstrumentSignature
                && ImportSettingsOnConnect == other.ImportSettingsOnConnect
                && CurrentInterface == other.CurrentInterface
                && SupportedInterfaces.SequenceEqual(other.SupportedInterfaces);
        }

        public override int GetHashCode()
        {
            return (Name ?? string.Empty).GetHashCode();
        }

        protected virtual DeviceSettings CreateNewSettings()
        {
            return (DeviceSettings)Activator.CreateInstance(GetType(), true);
        }
    }

    /// <summary>The rules every device's settings follow: a name, and a current interface that the device offers.</summary>
    public class DeviceSettingsValidator : AbstractValidator<DeviceSettings>
    {
        public DeviceSettingsValidator()
        {
            RuleFor(settings => settings.Name)
                .NotEmpty()
                .WithMessage("The device must have a name.");

            RuleFor(settings => settings.CurrentInterface)
                .Must((settings, name) => settings.SupportedInterfaces.Any(supported => supported.Name == name))
                .WithMessage("The selected interface is not one the device offers.");
        }
    }
}
