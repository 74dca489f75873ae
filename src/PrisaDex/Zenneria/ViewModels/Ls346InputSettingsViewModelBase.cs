/*
 * Wraps the settings of one Ls346 input for listing and editing in the settings UI. Model changes
 * are forwarded through the live-settings base, except for the two monitor-pane flags, and every
 * change of the model's Name also raises InputName. The edit command opens a modal dialog on a
 * fresh settings object filled field by field from the model, so cancelling leaves the model
 * untouched. On OK it pauses the monitor service, copies the edited values back onto the model,
 * and schedules a resume after 2 seconds.
 */
namespace PrisaDex.Zenneria.ViewModels
{
	using System.ComponentModel;
	using System.Threading.Tasks;
	using System.Windows.Controls;

	using MLInfrastructure.Services;

	using OptionCards.Settings;
	using OptionCards.ViewModels;
	using OptionCards.Views;

	using Prism.Commands;

	public class Ls346InputSettingsViewModelBase : LiveSettingsViewModelBase<Ls346InputSettingsBase>
    {
        private bool showOnMonitorPaneVisible;
        /// <summary>
        /// The identifier is taken per instance from a counter keyed by this class name.
        /// </summary>
        private readonly int uniqueId = UniqueIdService.GetNextId(nameof(Ls346InputSettingsViewModelBase));

        public Ls346InputSettingsViewModelBase(Ls346InputSettingsBase model)
        {
            // Changes to these two properties are not re-raised by the base forwarder.
            AddPropertiesToIgnoreChanges(nameof(ShowOnMonitorPane), nameof(ShowOnMonitorPaneVisible));
            Model = model;
            EditCommand = new DelegateCommand(ShowEditInputSettingsDialog);
        }

        public virtual bool SupportedByColdSync => true;

        public DelegateCommand EditCommand { get; }

        public string InputChannel => Model.Input.ToString();

        public string InputName
        {
            get
            {
                // A null name, or one made only of two double-quote characters, falls back to a
                // generated label; for example, input A becomes "Input A".
                if (Model.Name != null && !Model.Name.Equals("\"\""))
                {
                    return Model.Name;
                }

                return "Input " + InputChannel;
            }
            set
            {
                // The setter writes to the model and raises InputName only when the value actually
                // changes.
                if (Model.Name == value)
                {
                    return;
                }

                Model.Name = value;
                RaisePropertyChanged(nameof(InputName));
            }
        }

        /// <summary>
        /// The base type always reports false; derived types may override it.
        /// </summary>
        public virtual bool IsEnabled => false;

        public bool ShowOnMonitorPane
        {
            get
            {
                return Model.ShowOnMonitorPane;
            }
            set
            {
                if (Model.ShowOnMonitorPane == value)
                {
                    return;
                }

                Model.ShowOnMonitorPane = value;
                RaisePropertyChanged(nameof(ShowOnMonitorPane));
            }
        }

        public bool ShowOnMonitorPaneVisible
        {
            get
            {
                return showOnMonitorPaneVisible;
            }
            set
            {
                SetProperty(ref showOnMonitorPaneVisible, value);
            }
        }

        public UserControl InputSettingsView { get; protected set; }

        public int UniqueId => uniqueId;

        protected override void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The base forwards the change under "Name", and this adds InputName so that bindings
            // to the display name refresh too.
            base.Model_PropertyChanged(sender, e);

            if (e.PropertyName == nameof(Ls346InputSettingsBase.Name))
            {
                RaisePropertyChanged(nameof(InputName));
            }
        }

        private void ShowEditInputSettingsDialog()
        {
            // The cast is outside the try block, so if the model is a different settings type the
            // exception reaches the caller and the finally block does not run.
            var model = (Ls346TemperatureInputSettings) Model;

            try
            {
                // The dialog edits a new settings object for the same input, and the model is
                // changed only after OK.
                var viewModel = new Ls346TemperatureInputSettingsViewModel(new Ls346TemperatureInputSettings(model.Input))
                {
                    InputName = model.Name,
                    TemperatureSensorType = model.TemperatureSensorType,
                    Range = model.Range,
                    ReadingType = model.ReadingType,
                    CurveNumber = model.CurveNumber,
                    IsDriverConnected = model.IsDriverConnected,
                    CompensationEnabled = model.CompensationEnabled,
                    Units = model.Units,
                    FilterEnabled = model.FilterEnabled,
                    FilterPoints = model.FilterPoints,
                    FilterWindowSize = model.FilterWindowSize,
                    AlarmEnabled = model.AlarmEnabled,
                    AlarmHighLimit = model.AlarmHighLimit,
                    AlarmLowLimit = model.AlarmLowLimit,
                    AlarmDeadband = model.AlarmDeadband,
                    AlarmLatchEnabled = model.AlarmLatchEnabled,
                    AlarmAudible = model.AlarmAudible,
                    AlarmVisible = model.AlarmVisible,
                };

                // The limit is stored in kelvin. For temperature readings it is shown in the
                // input's chosen units, so 300 K would appear as 26.85 if those units map to
                // Celsius; other reading types show it in kelvin.
                var storedTemperatureLimit = new MLInfrastructure.Temperature(model.TemperatureLimitInKelvin, MLInfrastructure.Enums.TemperatureUnits.Kelvin);

                viewModel.TemperatureLimit = model.ReadingType == Ls346ReadingType.Temperature
                    ? storedTemperatureLimit.ConvertTo(model.Units.ToTemperatureUnits())
                    : storedTemperatureLimit;

                if (model.AutoRangeEnabled)
                {
                    // A null Range in the dialog stands for auto-ranging; the reverse mapping
                    // appears after OK.
                    viewModel.Range = null;
                }

                var userView = new Ls346TemperatureInputView{ DataContext = viewModel };

                // The dialog view model takes the height (550) before the width (464), and the
                // dialog is owned by the application's main window.
                var dialogView = new Views.Ls346SettingsDialog(new Ls346SettingsDialogViewModel(userView, $"Edit Input {model.Input} Settings", 550.0, 464.0)){ Owner = System.Windows.Application.Current.MainWindow };

                var result = dialogView.ShowDialog();

                if (result == null || !result.Value)
                {
                    // This early return still reaches the finally block, which schedules an
                    // unpause even though nothing was paused.
                    return;
                }

                if (model.MonitorService != null)
                {
                    // The monitor service stays paused while the setters below push the edited
                    // values onto the model.
                    model.MonitorService.MonitorServicePaused = true;
                }

                model.Name = viewModel.InputName;
                model.TemperatureSensorType = viewModel.TemperatureSensorType;
                model.ReadingType = viewModel.ReadingType;
                model.CurveNumber = viewModel.CurveNumber;
                model.CompensationEnabled = viewModel.CompensationEnabled;
                model.Units = viewModel.Units;
                model.FilterEnabled = viewModel.FilterEnabled;
                model.FilterPoints = viewModel.FilterPoints;
                model.FilterWindowSize = viewModel.FilterWindowSize;
                model.AlarmEnabled = viewModel.AlarmEnabled;
                model.AlarmHighLimit = viewModel.AlarmHighLimit;
                model.AlarmLowLimit = viewModel.AlarmLowLimit;
                model.AlarmDeadband = viewModel.AlarmDeadband;
                model.AlarmLatchEnabled = viewModel.AlarmLatchEnabled;
                model.AlarmAudible = viewModel.AlarmAudible;
                model.AlarmVisible = viewModel.AlarmVisible;

                var temperatureLimitInKelvin = viewModel.TemperatureLimit.ConvertTo(MLInfrastructure.Enums.TemperatureUnits.Kelvin);

                // A limit with no value after conversion leaves the stored kelvin limit unchanged.
                if(temperatureLimitInKelvin.Value.HasValue)
                {
                    model.TemperatureLimitInKelvin = temperatureLimitInKelvin.Value.Value;
                }

                // A null range turns on auto-ranging and keeps the previous Range; any selected
                // range turns auto-ranging off and is stored.
                if (viewModel.Range == null)
                {
                    model.AutoRangeEnabled = true;
                }
                else
                {
                    model.AutoRangeEnabled = false;
                    model.Range = viewModel.Range;
                }
            }
            finally
            {
                if (model.MonitorService != null)
                {
                    // The resume is not awaited and fires 2000 ms later on a continuation.
                    Task.Delay(2000).ContinueWith(_ => { return model.MonitorService.MonitorServicePaused = false; });
                }
            }
        }
    }
}
