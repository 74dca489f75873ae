/*
 * Tests the LS372 module: registration of its driver and sequence step, settings validation and
 * input merging for scanner options, the range table, the simulator, the finish operation text and
 * the configuration node's script. Most tests build settings objects directly. The simulator test
 * advances time by hand with a ManualTimer.
 */
using System.Runtime.Serialization;
using System.Xml;
using PrisaDex.MCSPlatform.Sequence;
using PrisaDex.MCSPlatform.Sequence.Interfaces;
using PrisaDex.MCSPlatform.Sequence.ScriptGenerator;
using PrisaDex.MeasurementSteps;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Services;
using Prism.Ioc;
using Xunit;

namespace PrisaDex.Tests
{
    public class Ls372Tests
    {
        private static Ls372Driver CreateDriver()
        {
            return (Ls372Driver)TestHost.CreateDriver(TestHost.Start(), "Ls372");
        }

        [Fact]
        public void ModuleRegistersDriverAndSequenceStep()
        {
            var container = TestHost.Start();

            var driver = Assert.IsType<Ls372Driver>(TestHost.CreateDriver(container, "Ls372"));
            Assert.True(driver.IsSimulated);
            // Exactly one sequence node is registered, and it is the LS372 configuration node.
            var step = Assert.Single(((SequenceNodeRegistry)container.Resolve<IGeneratedSequenceNodeRegistry>()).RegisteredNodes);
            Assert.Equal(typeof(Ls372ConfigurationNode), step.NodeType);
        }

        [Fact]
        public void DefaultSettingsAreValidAndValidatorsReportBadValues()
        {
            var settings = (Ls372Settings)CreateDriver().GetDefaultSettings();
            settings.ValidateModel();
            Assert.False(settings.HasErrors);
            Assert.True(settings.Copy().Equals(settings));

            // Default settings offer only inputs _1 and A, so primary channel _5 fails validation.
            settings.PrimaryChannel = Ls372Channel._5;
            settings.ValidateModel();
            Assert.True(settings.HasErrors);

            settings.PrimaryChannel = Ls372Channel._1;
            // A 500 s dwell time fails validation once its apply flag is set.
            settings.AvailableInputSettings[Ls372Channel._1].DwellTimeInSeconds = 500;
            settings.AvailableInputSettings[Ls372Channel._1].ApplyDwellTimeInSeconds = true;
            settings.ValidateModel();
            Assert.True(settings.HasErrors);
        }

        [Fact]
        public void ScannerOptionChangesTheAvailableAndMergedInputs()
        {
            var settings = new Ls372Settings();
            Assert.Equal(new[] { Ls372Channel._1, Ls372Channel.A }, settings.MergeInputSettings().Select(input => input.Input));

            settings.Option = Ls372Option.Scanner3708;
            // The entry keyed by None holds the all-channels settings. With its apply flag set,
            // curve 7 is copied into each of the first eight of the nine merged inputs.
            settings.AvailableInputSettings[Ls372Channel.None].CurveNumber = 7;
            settings.AvailableInputSettings[Ls372Channel.None].ApplyCurveNumber = true;

            var merged = settings.MergeInputSettings().ToList();
            Assert.Equal(9, merged.Count);
            Assert.All(merged.Take(8), input => Assert.Equal(7, input.CurveNumber));
        }

        [Fact]
        public void RangeTableAcceptsOnlyTheInstrumentsCombinations()
        {
            var table = new Ls372RangeTable(Ls372Option.Scanner3708);
            var channel1 = table.GetTable(Ls372Channel._1).First();

            Assert.True(table.IsValidRangeSetting(Ls372Channel._1, channel1.VoltageRange, channel1.ResistanceRange));
            // The invalid range is one the table lists for channel _1 but not for the first
            // entry's voltage range. First would throw if every range were valid there.
            var invalid = table.GetAllMeasurementRanges(Ls372Channel._1).Except(table.GetValidMeasurementRanges(Ls372Channel._1, channel1.VoltageRange)).First();
            Assert.False(table.IsValidRangeSetting(Ls372Channel._1, channel1.VoltageRange, invalid));

            // The merged scanner inputs are copies of the all-channels settings; they keep the range table.
            var settings = new Ls372Settings { Option = Ls372Option.Scanner3708 };
            Assert.All(settings.MergeInputSettings().Take(8), input => Assert.True(input.RangesAreValid()));
        }

        [Fact]
        public void SimulatorRampsTheSetpointDrivesTheHeaterAndAutoscanMovesTheActiveChannel()
        {
            var timer = new ManualTimer();
            // The ManualTimer ticks only when the test calls Fire, so each step below advances the
            // simulator by a known count.
            var simulator = new Ls372Simulator(new Ls372Settings { Option = Ls372Option.Scanner3708 }, timer, new Waiter());
            simulator.SampleHeater.SetpointRampingEnabled = true;
            simulator.SampleHeater.SetpointRampRateInKPerMinute = 60;
            simulator.SampleHeater.TemperatureSetpoint = Temperature.Kelvin(10);
            simulator.SampleHeater.FinalTemperatureSetpoint = Temperature.Kelvin(20);

            // Ramping at 60 K/min from 10 K toward 20 K, ten firings move the setpoint to 11 K.
            timer.Fire(10);
            Assert.Equal(11, simulator.SampleHeater.TemperatureSetpoint.Value.Value, 6);

            // In open loop the heater output follows the manual output, so it reads 5 after one
            // firing.
            simulator.SampleHeater.ControlMode = Ls372OutputControlMode.OpenLoop;
            simulator.SampleHeater.ManualOutput = 5;
            timer.Fire(1);
            Assert.Equal(5, simulator.SampleHeater.Output);

            // With autoscan on, one firing steps the active channel to _2.
            simulator.Autoscan = true;
            timer.Fire(1);
            Assert.Equal(Ls372Channel._2, simulator.ActiveChannel);
        }

        [Fact]
        public void FinishOperationDescribesGoToTemperatureAndHeatersOff()
        {
            var driver = CreateDriver();
            var settings = (Ls372Settings)driver.Settings;
            settings.ApplyGoToTemperatureAtFinish = true;
            settings.TargetTemperatureAtFinish = Temperature.Kelvin(4.2);
            settings.TurnOffHeatersAtFinish = true;

            // Each enabled finish action adds a phrase, the phrases are joined by a comma, and the
            // target prints as 4.2 K.
            Assert.Equal("Go to temperature 4.2 K, Turn off heaters at finish", driver.GetFinishOperation().Description);
        }

        [Fact]
        public void ConfigurationNodeValidatesAndWritesTheConfigurationScript()
        {
            // The node's constructor loads its WPF icon, so the node is made the way a saved sequence loads it.
            var serializer = new DataContractSerializer(typeof(Ls372ConfigurationNode));
            var node = (Ls372ConfigurationNode)serializer.ReadObject(XmlReader.Create(new StringReader("<Ls372ConfigurationNode xmlns=\"\"/>")));
            node.Settings = new Ls372Settings { Option = Ls372Option.Scanner3708, ApplyScanMode = true };
            node.Settings.AvailableInputSettings[Ls372Channel._3].CurveNumber = 12;
            node.Settings.AvailableInputSettings[Ls372Channel._3].ApplyCurveNumber = true;

            // With no selected instrument, validation fails. Assigning one with the same
            // Scanner3708 option clears the errors without another ValidateModel call.
            node.ValidateModel();
            Assert.True(node.HasErrors);
            node.SelectedInstrument = new MCSPlatformCommon.Models.DeviceInfo { Name = "Bridge", DeviceSettings = new Ls372Settings { Option = Ls372Option.Scanner3708 } };
            Assert.False(node.HasErrors);

            var builder = new ScriptBuilder();
            // Address 1 names the generated routine ConfigureLs372_1, and the instrument's name
            // Bridge prefixes the calls written for it.
            node.CurrentAddress = "1";
            node.BuildScript(builder);
            var script = builder.ToString();
            Assert.Contains("Call ConfigureLs372_1()", script);
            Assert.Contains("Bridge.AutoscanEnabled = True", script);
            Assert.Contains("Bridge.SetInputCurveNumber(Ls372Channel._3, 12)", script);
        }
    }
}
