/*
 * Supplies fixed sample values and do-nothing commands for the same bindable properties that the
 * live input monitor view model exposes, so a monitor pane layout can be drawn at design time
 * without a connected driver.
 */
namespace PrisaDex.Zenneria.ViewModels
{
	using Enums;

	using Prism.Commands;

	public class InputMonitorDesignViewModel
    {
        public InputMonitorDesignViewModel()
        {
            // Both commands can always execute, so any buttons bound to them appear enabled in the
            // designer.
            ChangeSetPointCommand = new DelegateCommand(ChangeSetPointCommandStub, () => true);
            ChangeControlParametersCommand = new DelegateCommand(ChangeControlParametersCommandStub, () => true);
        }

        public DelegateCommand ChangeSetPointCommand { get; }

        public DelegateCommand ChangeControlParametersCommand { get; }

        /// <summary>
        /// The values below are constants chosen to fill every field of the pane: a connected,
        /// enabled temperature input with an associated heater output.
        /// </summary>
        public string InputHeader => "A: NAME OF INPUT";

        public Ls346UnitlessReadingType UnitlessReadingType => Ls346UnitlessReadingType.Temperature;

        public string TemperatureValue => "300.000";

        public bool HasValidTemperatureReading => true;

        public string TemperatureUnits => "K";

        public string SensorReading => "0.123456";

        public string SensorReadingUnits => "V";

        public string SetPointLabel => "SP1:";

        public bool HasAssociatedOutput => true;

        public string SetPointTemperature => "325.000 K";

        public string HeaterOutput => "100.0%";

        public string HeaterRange => "HIGH";

        public bool InputEnabled => true;

        private void ChangeSetPointCommandStub()
        {
            // stub command for design-time Blend screenshot
        }

        private void ChangeControlParametersCommandStub()
        {
            // stub command for design-time Blend screenshot
        }
    }
}
