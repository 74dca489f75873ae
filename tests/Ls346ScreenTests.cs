/*
 * Drives the LS346 screen view models directly, with no window shown. It covers the control
 * parameters dialog's OK command, the heater output view model's change notifications, and the
 * option card ribbon. The ribbon is handed a simulated driver's settings through navigation
 * parameters before the test connects.
 */
using MCSPlatformCommon.Interfaces;
using PrisaDex.MLInfrastructure;
using PrisaDex.Zenneria;
using PrisaDex.Zenneria.ViewModels;
using Prism.Ioc;
using Prism.Regions;
using Xunit;

namespace PrisaDex.Tests
{
    public class Ls346ScreenTests
    {
        [Fact]
        public void ChangeControlParametersRejectsANegativePidValue()
        {
            var parameters = new Ls346ControlParameters
            {
                SetPointTemperature = Temperature.Kelvin(80),
                HeaterRange = Ls346HeaterRange.High,
                Gain = 50,
                Integral = 20,
                Derivative = 0,
            };
            var viewModel = new Ls346ChangeControlParametersDialogViewModel("A", new UserPreferences(), parameters);
            Assert.True(viewModel.OkCommand.CanExecute());

            // A negative gain disables OK. Setting 40 enables it again, and executing OK sets
            // DialogResult and keeps the heater range given in the parameters.
            viewModel.Gain = -1;
            Assert.False(viewModel.OkCommand.CanExecute());

            viewModel.Gain = 40;
            viewModel.OkCommand.Execute();
            Assert.True(viewModel.DialogResult);
            Assert.Equal(Ls346HeaterRange.High, viewModel.SelectedHeaterRange);
        }

        [Fact]
        public void HeaterOutputModeChangeAnnouncesTheInputSelector()
        {
            var viewModel = new Ls346HeaterOutputViewModel(new Ls346OutputSettings(Ls346OutputChannel.Heater1), new Ls346Settings(), new List<Ls346InputSelectionViewModel>());
            var raised = new List<string>();
            viewModel.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

            // Switching to open loop has to raise PropertyChanged for ShowInputDisplayControl, and
            // the property then reads false.
            viewModel.OutputMode = Ls346OutputMode.OpenLoop;

            Assert.Contains(nameof(viewModel.ShowInputDisplayControl), raised);
            Assert.False(viewModel.ShowInputDisplayControl);
        }

        [Fact]
        public void SimulatedOptionCardPickedOnTheRibbonIsImportedOnConnect()
        {
            var container = TestHost.Start();
            var driver = (Ls346Driver)TestHost.CreateDriver(container, "Ls346");
            var ribbon = container.Resolve<Ls346OptionCardRibbonSettingsViewModel>();
            ribbon.OnNavigatedTo(new NavigationContext(null, null, new NavigationParameters { { "DeviceSettings", driver.Settings } }));

            // The card is picked on the ribbon's simulator settings. With ImportSettingsOnConnect
            // set, connecting brings it into the driver settings and adds the F1 input.
            ribbon.SimulatorSettings.OptionCardF = Ls346OptionCard.Scanner;
            driver.Settings.ImportSettingsOnConnect = true;
            driver.Connected = true;

            Assert.Equal(Ls346OptionCard.Scanner, ((Ls346Settings)driver.Settings).OptionCardF);
            Assert.Contains("F1", driver.Inputs.Keys);
            // Disconnecting ends the simulated connection before the test returns.
            driver.Connected = false;
        }
    }
}
