/*
 * Presents one relay's settings to the view by wrapping an Ls346Relay model. Each setter ignores
 * an unchanged value; otherwise it writes the model, calls ValidateModel and raises no
 * notification itself. Notifications come from Model_PropertyChanged, which forwards the model's
 * own change events, including those for the derived descriptions and mode flags. The lists of
 * selectable enum values are built once in the constructor.
 */
using FluentValidation.Results;
using PrisaDex.Zenneria.Validators;
using PrisaDex.MLInfrastructure;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace PrisaDex.Zenneria.ViewModels
{
    public class Ls346RelayViewModel : LiveSettingsViewModelBase<Ls346Relay>
    {
        public Ls346RelayViewModel(Ls346Relay model)
        {
            Model = model;
            // Subscribing after Model is set means every later model change, whether from these
            // setters or from elsewhere, reaches Model_PropertyChanged.
            Model.PropertyChanged += Model_PropertyChanged;
            BuildEnumLists();
        }

        public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableRelayModes { get; private set; }
        public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableAlarmConditions { get; private set; }
        public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableAlarmInputs { get; private set; }
        public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableStabilityOutputs { get; private set; }
        /// <summary>
        /// For example, RelayMode Alarm gives AlarmMode true and StabilityMode false. Both are
        /// refreshed when RelayMode changes.
        /// </summary>
        public bool AlarmMode => RelayMode == Ls346RelayMode.Alarm;
        public bool StabilityMode => RelayMode == Ls346RelayMode.Stability;

        public Ls346RelayMode RelayMode
        {
            get => Model.RelayMode;
            set
            {
                // The equality check skips both the model write and revalidation when the value is
                // unchanged, as in each setter below.
                if (Model.RelayMode == value)
                {
                    return;
                }
                Model.RelayMode = value;
                // Validation runs after the write, so it sees the new value.
                Model.ValidateModel();
            }
        }

        public string RelayModeDescription => RelayMode.GetDescription();

        public Ls346InputChannel AlarmInput
        {
            get => Model.AlarmInput;
            set
            {
                if (Model.AlarmInput == value)
                {
                    return;
                }
                Model.AlarmInput = value;
                Model.ValidateModel();
            }
        }

        public Ls346OutputChannel ControlOutput
        {
            get => Model.ControlOutput;
            set
            {
                if (Model.ControlOutput == value)
                {
                    return;
                }
                Model.ControlOutput = value;
                Model.ValidateModel();
            }
        }

        public string ControlOutputDescription => ControlOutput.GetDescription();

        public Ls346RelayAlarmCondition AlarmCondition
        {
            get => Model.AlarmCondition;
            set
            {
                if (Model.AlarmCondition == value)
                {
                    return;
                }
                Model.AlarmCondition = value;
                Model.ValidateModel();
            }
        }

        public string AlarmConditionDescription => AlarmCondition.GetDescription();

        /// <summary>
        /// Maps a model property name to every view property that depends on it. A RelayMode change
        /// refreshes four properties, since the description and both mode flags are computed from
        /// it. Names not listed are ignored.
        /// </summary>
        protected override void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Ls346Relay.RelayMode):
                    RaisePropertyChanged(nameof(RelayMode));
                    RaisePropertyChanged(nameof(RelayModeDescription));
                    RaisePropertyChanged(nameof(AlarmMode));
                    RaisePropertyChanged(nameof(StabilityMode));
                    break;
                case nameof(Ls346Relay.AlarmInput):
                    RaisePropertyChanged(nameof(AlarmInput));
                    break;
                case nameof(Ls346Relay.ControlOutput):
                    RaisePropertyChanged(nameof(ControlOutput));
                    RaisePropertyChanged(nameof(ControlOutputDescription));
                    break;
                case nameof(Ls346Relay.AlarmCondition):
                    RaisePropertyChanged(nameof(AlarmCondition));
                    RaisePropertyChanged(nameof(AlarmConditionDescription));
                    break;
            }
        }

        /// <summary>
        /// Each list is built from its enum type by ToKeyValueList and assigned once, and the
        /// private setters keep the view from replacing them.
        /// </summary>
        private void BuildEnumLists()
        {
            AvailableRelayModes = typeof(Ls346RelayMode).ToKeyValueList();
            AvailableAlarmConditions = typeof(Ls346RelayAlarmCondition).ToKeyValueList();
            AvailableAlarmInputs = typeof(Ls346InputChannel).ToKeyValueList();
            AvailableStabilityOutputs = typeof(Ls346OutputChannel).ToKeyValueList();
        }
    }
}
