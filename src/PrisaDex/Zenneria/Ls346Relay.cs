/*
 * Serializable model of one relay: its number, mode, alarm input, alarm condition and control
 * output, with change notification from ModelBase. Setting the mode to Off or On also sets
 * Energized, which is not a data member, so it is not serialized, not compared in Equals and not
 * copied. Equals compares the five data members, while the hash uses only the relay number, which
 * equal relays always share.
 */
namespace PrisaDex.Zenneria
{
    using System.Runtime.Serialization;

    using FluentValidation.Results;

    using PrisaDex.MLInfrastructure.Models;

    using Newtonsoft.Json;

    [DataContract(Namespace = "")]
    public class Ls346Relay : ModelBase
    {
        #region Fields

        private Ls346RelayMode relayMode;
        private Ls346OutputChannel controlOutput;
        private Ls346InputChannel alarmInput;
        private Ls346RelayAlarmCondition alarmCondition;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Used by JSON deserialization; it chains to relay number 0 and the constructor defaults,
        /// which the stored members then overwrite.
        /// </summary>
        [JsonConstructor]
        private Ls346Relay()
            : this(default(int))
        {
        }

        public Ls346Relay(int relayNumber)
        {
            RelayNumber = relayNumber;
            RelayMode = Ls346RelayMode.Off;
            AlarmInput = Ls346InputChannel.None;
            ControlOutput = Ls346OutputChannel.Heater1;
            AlarmCondition = Ls346RelayAlarmCondition.LowAlarm;
        }

        #endregion

        #region Public Properties

        [DataMember]
        public int RelayNumber { get; private set; }

        public bool Energized { get; set; }

        [DataMember]
        public Ls346RelayMode RelayMode
        {
            get => relayMode;
            set
            {
                // Energized follows only a real change to Off or On; any other mode leaves its
                // last value in place.
                if (SetProperty(ref relayMode, value))
                {
                    switch (value)
                    {
                        case Ls346RelayMode.Off:
                            Energized = false;
                            break;
                        case Ls346RelayMode.On:
                            Energized = true;
                            break;
                    }
                }
            }
        }

        [DataMember]
        public Ls346InputChannel AlarmInput
        {
            get => alarmInput;
            set => SetProperty(ref alarmInput, value);
        }

        [DataMember]
        public Ls346OutputChannel ControlOutput
        {
            get => controlOutput;
            set => SetProperty(ref controlOutput, value);
        }

        [DataMember]
        public Ls346RelayAlarmCondition AlarmCondition
        {
            get => alarmCondition;
            set => SetProperty(ref alarmCondition, value);
        }

        #endregion

        #region Public Methods and Operators

        public void RaisePropertyChangedAll()
        {
            // A null property name is the INotifyPropertyChanged signal that every property
            // changed, so bindings re-read all values.
            RaisePropertyChanged(null);
        }

        public override bool Equals(object obj)
        {
            var relay = obj as Ls346Relay;

            return relay != null && RelayNumber == relay.RelayNumber &&
                   RelayMode == relay.RelayMode &&
                   AlarmInput == relay.AlarmInput &&
                   ControlOutput == relay.ControlOutput &&
                   AlarmCondition == relay.AlarmCondition;
        }


        public override int GetHashCode()
        {
            return 43 ^ RelayNumber.GetHashCode();
        }

        public Ls346Relay Copy()
        {
            // Built through the private constructor so RelayNumber can be assigned; setting
            // RelayMode reruns its setter, so Energized on the copy is derived from the mode, not
            // copied.
            return new Ls346Relay
                       {
                           RelayNumber = RelayNumber,
                           RelayMode = RelayMode,
                           AlarmInput = AlarmInput,
                           ControlOutput = ControlOutput,
                           AlarmCondition = AlarmCondition
                       };
        }

        #endregion

        #region Methods

        protected override ValidationResult Validate()
        {
            // An empty result holds no errors, so a relay always passes validation.
            return new ValidationResult();
        }

        #endregion
    }
}
