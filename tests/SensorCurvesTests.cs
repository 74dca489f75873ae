/*
 * Covers the sensor curve tools: writing and reading curve files in two extensions, reading
 * embedded curve caches, adjusting a curve to measured points, validating breakpoints, and the
 * file service's default save location. File tests use temporary paths. Parts of them run under a
 * comma-decimal culture to show that writing and reading do not depend on the current culture.
 */
using System.IO;
using PrisaDex.MCSPlatform.SensorCurves;
using Xunit;

namespace PrisaDex.Tests
{
    public class SensorCurvesTests
    {
        /// <summary>
        /// Breakpoints are added with falling sensor values, from 1.6 down to 0.52, and
        /// SortedBreakpoints returns them rising.
        /// </summary>
        private static Curve MakeCurve(CurveFormats format)
        {
            var curve = new Curve { Name = "DT-670", SerialNumber = "D6001", Format = format, Limit = "500" };
            curve.Breakpoints.Add(new Breakpoint(1.6, 4.2));
            curve.Breakpoints.Add(new Breakpoint(1.1, 77.35));
            curve.Breakpoints.Add(new Breakpoint(0.52, 300.0));
            return curve;
        }

        [Theory]
        [InlineData(".curve")]
        [InlineData(".340")]
        public void CurveWrittenToFileReadsBackEqual(string extension)
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
            var curve = MakeCurve(CurveFormats.Volts);

            // The file is written under a comma culture and read under both the current culture
            // and the comma culture, and the two reads must be equal.
            TestHost.InCommaDecimalCulture(() => new CurveFileWriter().WriteToFile(curve, file));
            var read = new CurveFileReader().ReadFile(file);
            Curve readInCommaCulture = null;
            TestHost.InCommaDecimalCulture(() => readInCommaCulture = new CurveFileReader().ReadFile(file));
            Assert.True(read.Equals(readInCommaCulture));

            Assert.Equal("DT-670", read.Name);
            Assert.Equal("D6001", read.SerialNumber);
            Assert.Equal(CurveFormats.Volts, read.Format);
            Assert.Equal("500", read.Limit);
            Assert.Equal(new[] { 0.52, 1.1, 1.6 }, read.SortedBreakpoints.Select(bp => bp.Sensor));
            Assert.Equal(new[] { 300.0, 77.35, 4.2 }, read.SortedBreakpoints.Select(bp => bp.Temperature));
            File.Delete(file);
        }

        [Fact]
        public void MalformedCurveFileThrowsIOException()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".curve");
            // A data row whose sensor value is not a number makes ReadFile throw IOException.
            File.WriteAllText(file, "Sensor Model:\tX\nSerial Number:\tY\nData Format:\t3\nSetPoint Limit:\t300\nheader\nnot-a-number\t4.2\n");

            Assert.Throws<IOException>(() => new CurveFileReader().ReadFile(file));
            File.Delete(file);
        }

        [Fact]
        public void CurveCacheReadsEmbeddedCurvesOfTheDriver()
        {
            CurveDictionary cache = null;
            // The test assembly embeds one curve under the TestDriver name, read here under a
            // comma culture, and it lands at key 5.
            TestHost.InCommaDecimalCulture(() => cache = new CurveCacheReader(new CurveFileReader()).ReadCurveCache(typeof(SensorCurvesTests).Assembly, "TestDriver"));

            var curve = Assert.Single(cache);
            Assert.Equal(5, curve.Key);
            Assert.Equal("Test Diode", curve.Value.Name);
            Assert.Equal(CurveFormats.Volts, curve.Value.Format);
            Assert.Equal(new[] { 0.1, 1.0, 1.5 }, curve.Value.SortedBreakpoints.Select(bp => bp.Sensor));
        }

        [Fact]
        public void AdjustCurveMovesOnlyTemperaturesOutsideTheRoomTemperatureBand()
        {
            var curve = new Curve { Format = CurveFormats.Ohms };
            foreach (var temperature in new[] { 50.0, 100.0, 273.0, 300.0, 400.0 })
            {
                // Each sensor value is half its temperature, for example 50 for the 100 K point.
                curve.Breakpoints.Add(new Breakpoint(temperature / 2, temperature));
            }

            // After adjustment the 100 K and 400 K points read 102 and 396. The 273 and 300 points
            // lie in the room-temperature band and stay where they are, while the 50 K point
            // outside it moves to 52.58.
            var adjusted = CurveAdjuster.AdjustCurve(curve, new[] { (Sensor: 100.0, Temperature: 102.0), (Sensor: 400.0, Temperature: 396.0) });

            var temperatures = adjusted.Breakpoints.OrderBy(bp => bp.Sensor).Select(bp => bp.Temperature).ToArray();
            Assert.Equal(new[] { 52.58, 102.0, 273.0, 300.0, 396.0 }, temperatures);
        }

        [Fact]
        public void AdjustCurveRejectsRepeatedMeasuredPoints()
        {
            var curve = new Curve { Format = CurveFormats.Ohms };
            curve.Breakpoints.Add(new Breakpoint(10, 20));

            // Two measured points with the same sensor value, 100, are refused with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => CurveAdjuster.AdjustCurve(curve, new[] { (Sensor: 100.0, Temperature: 102.0), (Sensor: 100.0, Temperature: 99.0) }));
        }

        [Fact]
        public void CurveValidatorRejectsNegativeSensorValuesUnlessMilliVolts()
        {
            var curve = new Curve { Format = CurveFormats.Ohms };
            curve.Breakpoints.Add(new Breakpoint(-5, 20));
            // Adding a negative breakpoint to an ohms curve flags an error at once. After the
            // switch to millivolts the model has to be revalidated before the error clears.
            Assert.True(curve.HasErrors);

            curve.Format = CurveFormats.MilliVolts;
            curve.ValidateModel();
            Assert.False(curve.HasErrors);
        }

        [Fact]
        public void CurveFileServiceWritesUntitledCurveToDocumentsFolder()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var service = new CurveFileService(() => new CurveFileReader(), null, new MCSPlatformCommon.Interfaces.UserPreferences { PreferredDocumentsFolder = folder }, null);

            // With no file name given, the curve is written as "New Curve.curve" in the preferred
            // documents folder, and the file starts with its sensor model header line.
            service.WriteCurveFile(MakeCurve(CurveFormats.Volts), null);

            Assert.StartsWith("Sensor Model:\tDT-670", File.ReadAllText(Path.Combine(folder, "New Curve.curve")));
        }

    }
}
