/*
 * Loads a saved configuration from the test data folder and checks its notes, driver type name and
 * curve sensor values. It then checks that Copy gives an equal object, and that the copy stops
 * being equal once one of its breakpoints is edited.
 */
using ColdSyncCommon.Models;
using PrisaDex.MLInfrastructure;
using Xunit;

namespace PrisaDex.Tests
{
    public class DeviceConfigurationTests
    {
        [Fact]
        public void LoadedConfigurationEqualsItsCopyUntilEdited()
        {
            var configuration = JsonSerializer<DeviceConfiguration>.CreateFromFile(Path.Combine(AppContext.BaseDirectory, "Data", "config.csdc"));

            Assert.Equal("Cooldown 12", configuration.Notes);
            Assert.Equal("PrisaDex.Ls346Driver", configuration.Device.DriverInfo.TypeName);
            Assert.Equal(new[] { 18.52, 100.0 }, configuration.Curves.Single().Breakpoints.Select(point => point.Sensor));

            var copy = configuration.Copy();
            Assert.True(configuration.Equals(copy));
            var bare = new DeviceConfiguration();
            // Even a default configuration has to hash the same as its copy.
            Assert.Equal(bare.GetHashCode(), bare.Copy().GetHashCode());

            copy.Curves[0].Breakpoints[0].Temperature = 74;
            Assert.False(configuration.Equals(copy));
        }
    }
}
