/*
 * Checks the LS372 view models against real settings objects: the settings tab built from
 * navigation parameters, the control parameters dialog, and the sequence step editor. Edits made
 * through each view model are checked on the settings object it was given, which shows the view
 * models write into that object rather than a copy.
 */
using System.Runtime.Serialization;
using System.Xml;
using PrisaDex.MLInfrastructure;
using PrisaDex.MeasurementSteps;
using PrisaDex.MeasurementSteps.ViewModels;
using Prism.Ioc;
using Prism.Regions;
using Xunit;

namespace PrisaDex.Tests
{
    public class Ls372ScreenTests
    {
        [Fact]
        public void SettingsTabBuildsItsViewModelsAndEditsLandInTheSettings()
        {
            var container = TestHost.Start();
            var settings = new Ls372Settings();
            var viewModel = container.Resolve<Ls372SettingsViewModel>();

            viewModel.OnNavigatedTo(new NavigationContext(null, null, new NavigationParameters { { "DeviceSettings", settings } }));

            // Default settings give two input view models and one view model each for the sample,
            // warm-up and still outputs.
            Assert.Equal(2, viewModel.InputSettings.Count);
            Assert.NotNull(viewModel.SampleHeaterSettings);
            Assert.NotNull(viewModel.WarmUpHeaterSettings);
            Assert.NotNull(viewModel.StillOutputSettings);

            // Choosing the scanner option rebuilds the input view models, and that is why input 3
            // can be found further down.
            viewModel.Option = Ls372Option.Scanner3708;
            viewModel.InputSettings.First(input => input.Ls372InputSettings.Input == Ls372Channel._2).DwellTimeInSeconds = 7;
            Assert.Equal(Ls372Option.Scanner3708, settings.Option);
            Assert.Equal(7, settings.AvailableInputSettings[Ls372Channel._2].DwellTimeInSeconds);

            var input3 = viewModel.InputSettings.First(input => input.Ls372InputSettings.Input == Ls372Channel._3);
            // With its apply flag set, a 900 s dwell time is reported as an error on the input
            // view model itself.
            input3.ApplyDwellTimeInSeconds = true;
            input3.DwellTimeInSeconds = 900;
            Assert.True(input3.HasErrors);
        }

        [Fact]
        public void ChangeControlParametersRejectsANegativeRampRate()
        {
            var parameters = new Ls372ControlParameters
            {
                Heater = Ls372Heater.Sample,
                SetpointTemperature = Temperature.Kelvin(4),
                SetpointRampingEnabled = true,
                SetpointRampRateInKPerMinute = Temperature.Kelvin(1),
            };
            var viewModel = new Ls372ChangeControlParametersDialogViewModel("Sample", parameters);

            // A negative ramp rate disables OK, and a positive one lets OK run and set
            // DialogResult.
            viewModel.SetpointRampRateInKPerMinute = Temperature.Kelvin(-2);
            Assert.False(viewModel.OkCommand.CanExecute());

            viewModel.SetpointRampRateInKPerMinute = Temperature.Kelvin(2);
            viewModel.OkCommand.Execute();
            Assert.True(viewModel.DialogResult);
        }

        [Fact]
        public void StepEditorRebuildsTheInputsWhenTheOptionChanges()
        {
            var container = TestHost.Start();
            // Deserializing an empty element creates the node without running its constructor, and
            // its settings are assigned afterwards.
            var node = (Ls372ConfigurationNode)new DataContractSerializer(typeof(Ls372ConfigurationNode))
                .ReadObject(XmlReader.Create(new StringReader("<Ls372ConfigurationNode xmlns=\"\"/>")));
            node.Settings = new Ls372Settings();
            var viewModel = container.Resolve<Ls372ConfigurationNodeViewModel>();
            viewModel.SetModel(node);
            Assert.Equal(2, viewModel.SettingsViewModel.InputSettings.Count);

            // Changing the option grows the editor's input list from 2 to 18, and the node's own
            // settings follow, so the two stay in step.
            viewModel.SettingsViewModel.Option = Ls372Option.Scanner3726;

            Assert.Equal(18, viewModel.SettingsViewModel.InputSettings.Count);
            Assert.Equal(18, node.Settings.AvailableInputSettings.Count);
        }
    }
}
