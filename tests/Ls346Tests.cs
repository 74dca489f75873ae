/*
 * Tests the LS346 driver against its simulator or against a scripted fake instrument. Each test
 * gets a fresh simulated driver from the test host, and Dispose disconnects it afterwards. Tests
 * that check what goes over the wire subscribe to the SCPI communicator's LineWritten event after
 * connecting and poll the captured lines with WaitFor, because the lines can arrive after the call
 * that caused them. CreateRealInstrument swaps in FakeInstrument, which answers each queried part
 * from per-test overrides or from a fixed table.
 */
using System.Collections.Concurrent;
using ColdSyncCommon.Models;
using MCSPlatformCommon.Models;
using Newtonsoft.Json;
using PrisaDex.MLInfrastructure.Services;
using MCSPlatformCommon.Communicators;
using PrisaDex.MCSPlatform.SensorCurves;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Enums;
using PrisaDex.Zenneria;
using PrisaDex.Zenneria.Enums;
using Prism.Ioc;
using Xunit;

namespace PrisaDex.Tests
{
    public sealed class Ls346Tests : IDisposable
    {
        /// <summary>
        /// Each test gets its own driver, because xUnit builds a new instance of the class for each
        /// test method.
        /// </summary>
        private readonly Ls346Driver driver;

        public Ls346Tests()
        {
            driver = (Ls346Driver)TestHost.CreateDriver(TestHost.Start(), "Ls346");
        }

        private Ls346Settings Settings => (Ls346Settings)driver.Settings;

        /// <summary>
        /// Tests that connect leave the driver connected, and this closes it after each test; a
        /// driver that was never connected is left alone.
        /// </summary>
        public void Dispose()
        {
            if (driver.Connected)
            {
                driver.Connected = false;
            }
        }

        /// <summary>
        /// Polls the condition every 50 ms for up to 10 seconds and fails the test if it never
        /// holds. It checks once before any sleep, so a condition that is already true returns at
        /// once. It checks again after each sleep, so a condition that turns true just before the
        /// deadline still passes.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            var end = DateTime.Now.AddSeconds(10);
            var met = condition();
            while (!met && DateTime.Now < end)
            {
                Thread.Sleep(50);
                met = condition();
            }

            Assert.True(met);
        }

        [Fact]
        public void ModuleRegistersADriverThatResolvesWithDefaultSettings()
        {
            // The test host registers the driver as simulated, and its default settings must
            // validate cleanly and equal their own copy.
            Assert.True(driver.IsSimulated);
            Assert.Equal("Ls346", Settings.Name);
            Settings.ValidateModel();
            Assert.False(Settings.HasErrors);
            Assert.True(Settings.Copy().Equals(Settings));
        }

        [Fact]
        public void SettingsValidationRejectsTwoOutputsOnOneInput()
        {
            // Two closed-loop outputs on input B conflict. Moving the second output to D2 clears
            // the error, and so does turning it off while it stays on B, so only outputs that are
            // not off count.
            var outputs = Settings.AvailableOutputSettings.Take(2).ToList();
            foreach (var output in outputs)
            {
                output.OutputMode = Ls346OutputMode.ClosedLoopPid;
                output.Input = Ls346InputChannel.B;
            }

            Settings.ValidateModel();
            Assert.True(Settings.HasErrors);

            outputs[1].Input = Ls346InputChannel.D2;
            Settings.ValidateModel();
            Assert.False(Settings.HasErrors);

            outputs[1].Input = Ls346InputChannel.B;
            outputs[1].OutputMode = Ls346OutputMode.Off;
            Settings.ValidateModel();
            Assert.False(Settings.HasErrors);
        }

        [Fact]
        public void OutputSettingsAreSentWithPointDecimalsUnderACommaCulture()
        {
            // Under a comma-decimal culture 12.5 would format as "12,5", so the expected lines
            // show that setpoint and analog values go out with a decimal point.
            TestHost.InCommaDecimalCulture(() =>
            {
                driver.Connected = true;
                var lines = new ConcurrentQueue<string>();
                ((ScpiCommunicator)driver.Communicator).LineWritten += lines.Enqueue;
                var output = Settings.AvailableOutputSettings.First(settings => settings.Output == Ls346OutputChannel.Heater5);

                output.TemperatureSetpoint = Temperature.Kelvin(12.5);
                output.MonitorOutHighValue = 7.5;

                // Heater5 is output 5, so both the setpoint and the monitor out high value are
                // sent addressed to 5.
                WaitFor(() => lines.Contains("SETP 5,12.5") && lines.Contains("ANALOG 5,7.5,0"));
            });
        }

        [Fact]
        public void SetpointIsReadBackAndMovesTheInputItsOutputNames()
        {
            driver.Connected = true;
            // Output 4 names input D1 in the default settings. Raising its setpoint 5 K above the
            // current D1 reading makes the simulated reading climb past start + 0.3, and WaitFor
            // allows for the gradual rise.
            var start = driver.GetTemperature("D1").Value.Value;

            driver.SetSetPointTemperature(4, Temperature.Kelvin(start + 5));

            Assert.Equal(start + 5, driver.GetSetPointTemperature(4).Value.Value, 6);
            WaitFor(() => driver.GetTemperature("D1").Value > start + 0.3);
        }

        [Fact]
        public void HeaterRangeAndPidAreReadBack()
        {
            driver.Connected = true;

            driver.SetHeaterRange(2, Ls346HeaterRange.LowOrOn);
            driver.SetPid(2, 50, 20, 1);

            Assert.Equal(Ls346HeaterRange.LowOrOn, driver.GetHeaterRange(2));
            Assert.Equal(new[] { 50.0, 20.0, 1.0 }, new[] { driver.GetPidGainParameter(2), driver.GetPidIntegralParameter(2), driver.GetPidDerivativeParameter(2) });
        }

        [Fact]
        public void AnInputSettingsEditIsSentAsScpi()
        {
            driver.Connected = true;
            var lines = new ConcurrentQueue<string>();
            ((ScpiCommunicator)driver.Communicator).LineWritten += lines.Enqueue;

            // Renaming input B is enough to send INNAME, with the new name in double quotes after
            // a comma and a space.
            Settings.BaseInputSettings.First(input => input.Input == Ls346InputChannel.B).Name = "Probe";

            WaitFor(() => lines.Contains("INNAME B, \"Probe\""));
        }

        [Fact]
        public void UserCurveIsWrittenReadBackAndDeleted()
        {
            driver.Connected = true;
            var curve = new Curve { Name = "Cernox", SerialNumber = "X1", Format = CurveFormats.LogOhms, Limit = "325" };
            curve.Breakpoints.Add(new Breakpoint(2.1, 300));
            curve.Breakpoints.Add(new Breakpoint(3.4, 4.2));

            // WriteCurve accepts location 21 and, further down, rejects 20. After the write the
            // curve reads back equal, has two points, and is listed by GetAllUserCurves until it
            // is deleted.
            driver.WriteCurve(21, curve);

            Assert.True(driver.ReadCurve(21).Equals(curve));
            Assert.Equal(2, driver.PointsInCurve(21));
            Assert.True(driver.GetAllUserCurves()[21].Equals(curve));
            driver.DeleteCurve(21);
            Assert.False(driver.HasCurveInLocation(21));
            Assert.False(driver.GetAllUserCurves().ContainsKey(21));
            Assert.Throws<ArgumentOutOfRangeException>(() => driver.WriteCurve(20, curve));
        }

        [Fact]
        public void InstrumentCurvesAreTheEmbeddedStandardCurves()
        {
            var pt100 = driver.GetAllInstrumentCurves()[6];

            Assert.Equal("PT-100", pt100.Name);
            Assert.Equal(CurveFormats.Ohms, pt100.Format);
            // The 300 K point has to match exactly, while the resistance only has to be within
            // 0.01 of 110.45.
            Assert.Contains(pt100.Breakpoints, point => Math.Abs(point.Temperature - 300) < 1e-9 && Math.Abs(point.Sensor - 110.45) < 0.01);
        }

        [Fact]
        public void ScannerCardAddsItsInputs()
        {
            // The option card is chosen before connecting, and the scanner then adds input E1
            // alongside the base input A.
            Settings.OptionCardE = Ls346OptionCard.Scanner;
            driver.Connected = true;

            Assert.Contains("E1", driver.Inputs.Keys);
            Assert.Contains("A", driver.Inputs.Keys);
        }

        [Fact]
        public void ConfigurationFileLoadsTheSavedSettingsOfThisDriverOnly()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            // Two settings are changed from their defaults before saving, so the equality check
            // below can tell the saved settings from fresh ones.
            Settings.DefaultOutputChannel = 2;
            Settings.OptionCardE = Ls346OptionCard.Scanner;
            Save(folder, "Cryostat", typeof(Ls346Driver));
            Save(folder, "Bridge", typeof(Ls372Driver));
            // Both files carry the same 346 settings but name different driver types. The service
            // lists both names without their extension, loads only the one saved for Ls346Driver,
            // returns null for the other, and throws for a name with no file.
            var service = new Ls346ConfigurationDataService(new Product { PreInstalledTemperaturePlatformConfigurationsDirectory = folder });

            Assert.Equal(new[] { "Bridge", "Cryostat" }, service.AvailableConfigurationFiles.OrderBy(name => name));
            Assert.True(service.LoadConfigurationFile("Cryostat").Equals(Settings));
            Assert.Null(service.LoadConfigurationFile("Bridge"));
            Assert.Throws<FileNotFoundException>(() => service.LoadConfigurationFile("Missing"));
        }

        private void Save(string folder, string name, Type driverType)
        {
            var configuration = new DeviceConfiguration
            {
                Device = new DeviceInfo { Name = name, DriverInfo = new DriverInfo { TypeName = driverType.FullName }, DeviceSettings = Settings },
            };
            File.WriteAllText(Path.Combine(folder, name + ".csdc"), JsonConvert.SerializeObject(configuration, JsonSerializer<DeviceConfiguration>.Settings));
        }

        [Fact]
        public void MonitorServiceHandsTheAnswerPartsToTheInputs()
        {
            // OUTMODE? is overridden to put output 1 on input A; the table's default answer names
            // no input.
            var instrument = CreateRealInstrument(new FakeInstrument { Answers = { ["OUTMODE?"] = "1,A,0,0" } });
            instrument.Ls346Settings.AvailableOutputSettings.First().Range = Ls346HeaterRange.High;

            // After connecting, input B takes 123.4 and "Cold finger" from the fake's KRDG? and
            // INNAME? answers. The first output's locally set High range is replaced with Off from
            // the instrument. Both changes arrive in the background, so WaitFor waits for them.
            instrument.Connected = true;

            WaitFor(() => instrument.Inputs["B"].TemperatureReading?.Value == 123.4);
            Assert.Equal("Cold finger", instrument.Inputs["B"].Name);
            WaitFor(() => instrument.Ls346Settings.AvailableOutputSettings.First().Range == Ls346HeaterRange.Off);
            instrument.Connected = false;
        }

        /// <summary>A driver on a real interface, which <paramref name="communicator"/> answers.</summary>
        private static Ls346Driver CreateRealInstrument(ICommunicator communicator)
        {
            // Builds the container by hand so the fake communicator is registered before Build. It
            // then runs the module initialization and switches the driver to its last supported
            // interface.
            var container = HostServices.CreateContainer();
            container.RegisterInstance(communicator);
            container.Build();
            new PriraRel().OnInitialized(container);
            var instrument = (Ls346Driver)TestHost.CreateDriver(container, "Ls346");
            instrument.Settings.CurrentInterface = instrument.Settings.SupportedInterfaces.Last().Name;
            return instrument;
        }

        /// <summary>A 346 on a real interface: answers each query of a line.</summary>
        private sealed class FakeInstrument : ICommunicator
        {
            /// <summary>Answers by query name (e.g. "SETP?") that come before the ones below.</summary>
            public Dictionary<string, string> Answers { get; } = new Dictionary<string, string>();

            public void Connect(MCSPlatformCommon.Settings.InterfaceSettings interfaceSettings)
            {
            }

            public void Disconnect()
            {
            }

            public void Write(string command)
            {
            }

            public string Read() => string.Empty;

            /// <summary>
            /// Splits a compound query on ';' and drops the parts without '?', which are plain
            /// commands. Each remaining part is looked up by its first word, first in Answers and
            /// then in the fixed table, and the answers are joined with ';'. For example, "KRDG?
            /// B;INNAME? B" returns "123.4;\"Cold finger\"" unless a test overrides either query.
            /// </summary>
            public string Query(string query) => string.Join(";", query.Split(';').Where(part => part.Contains('?')).Select(part => Answers.GetValueOrDefault(part.Split(' ')[0]) ?? Answer(part)));

            /// <summary>
            /// Gives fixed answers keyed by the query word, and any query not listed here is
            /// answered "0".
            /// </summary>
            private static string Answer(string query) => query.Split(' ')[0] switch
            {
                "*IDN?" => "LSCI,MODEL346,1234,1.0",
                "INTYPE?" => "1,0,0,0,0",
                "INNAME?" => "\"Cold finger\"",
                "FILTER?" => "0,8,10",
                "ALARM?" => "0,400,0,0,0,0,0",
                "OUTMODE?" => "0,NONE,0,0",
                "KRDG?" => "123.4",
                "RAMP?" => "0,10",
                "PID?" => "20,10,0",
                "HTRSET?" => "25,1,1",
                "HTRLIM?" => "1,15,500",
                "ANALOG?" => "0,0",
                _ => "0",
            };
        }

        [Fact]
        public void InvalidChannelNamesAreRejected()
        {
            driver.Connected = true;

            // An unknown input name throws ArgumentException. The setpoint of output "11" may
            // throw any ArgumentException subtype, and monitor out 9 is out of range.
            Assert.Throws<ArgumentException>(() => driver.GetTemperature("Z"));
            Assert.ThrowsAny<ArgumentException>(() => driver.GetSetPointTemperature("11"));
            Assert.Throws<ArgumentOutOfRangeException>(() => driver.GetAnalogMonitorOutHighValue(9));
        }

        [Fact]
        public void SettingsEditsAndSetpointsAreSentWhole()
        {
            var outputs = Settings.AvailableOutputSettings.ToList();
            // Warm-up is enabled and output 5's setpoint is left without a value before
            // connecting. The expected OUTMODE line for output 1 therefore carries its other
            // fields, not only the new mode.
            outputs[0].WarmupEnabled = true;
            outputs[4].TemperatureSetpoint = new Temperature(null, TemperatureUnits.Kelvin);
            driver.Connected = true;
            var lines = new ConcurrentQueue<string>();
            ((ScpiCommunicator)driver.Communicator).LineWritten += lines.Enqueue;

            outputs[0].OutputMode = Ls346OutputMode.Off;
            outputs[4].TemperatureSetpoint = Temperature.Kelvin(42);
            // 26.85 °C goes out as 300 K, because 26.85 + 273.15 = 300.
            driver.SetSetPointTemperature(4, new Temperature(26.85, TemperatureUnits.Celsius));

            WaitFor(() => lines.Contains("OUTMODE 1,0,A,0,1") && lines.Contains("SETP 5,42"));
            // The direct setpoint call is checked without waiting, once WaitFor has already passed
            // for the two settings edits.
            Assert.Contains("SETP 4,300", lines);
        }

        [Fact]
        public void OutputsBeyondTheFreeInputsAreNotSimulated()
        {
            // Only the first two inputs stay available while all outputs are kept, and the third
            // and fourth outputs are detached from any input. Output 2 must still accept and
            // report a heater range.
            Settings.ForceInputsAndOutputs(Settings.BaseInputSettings.Take(2).ToList(), Settings.AvailableOutputSettings.ToList());
            Settings.AvailableOutputSettings.ElementAt(2).Input = Ls346InputChannel.None;
            Settings.AvailableOutputSettings.ElementAt(3).Input = Ls346InputChannel.None;

            driver.Connected = true;
            driver.SetHeaterRange(2, Ls346HeaterRange.LowOrOn);

            Assert.Equal(Ls346HeaterRange.LowOrOn, driver.GetHeaterRange(2));
        }

        [Fact]
        public void ImportReadsOptionCardSetpointsAndAFailedImportStillDisconnects()
        {
            var fake = new FakeInstrument();
            var instrument = CreateRealInstrument(fake);
            instrument.Ls346Settings.OptionCardE = Ls346OptionCard.Scanner;
            instrument.Ls346Settings.ImportSettingsOnConnect = true;

            // The answer "0" to CARDS? fails the import, on the first connect and on a later one.
            Record.Exception(() => instrument.Connected = true);
            instrument.Connected = false;
            // With CARDS? answered and output 1 mapped to scanner input E1, the next connect
            // succeeds and the import can read a 42.5 K setpoint.
            fake.Answers["CARDS?"] = "1,0,0,0";
            fake.Answers["OUTMODE?"] = "1,E1,0,0";
            fake.Answers["SETP?"] = "42.5";
            instrument.Connected = true;
            var settings = (Ls346Settings)instrument.GetDefaultSettings();
            Assert.True(new Ls346SettingsService(() => new ScpiQueryBuilder()).ReadSettingsFromInstrument(settings, instrument));
            Assert.Equal(42.5, settings.AvailableOutputSettings.First().TemperatureSetpoint.Value);
            instrument.Connected = false;
            // Removing the override brings back the default answer "0", so the import fails again.
            // The final disconnect must still leave the instrument disconnected.
            fake.Answers.Remove("CARDS?");
            Record.Exception(() => instrument.Connected = true);
            instrument.Connected = false;

            Assert.False(instrument.Connected);
        }
    }
}
