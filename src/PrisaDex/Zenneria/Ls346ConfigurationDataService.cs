/*
 * Lists and loads saved device configuration files for this controller from the product's
 * pre-installed configurations directory. The directory path is read once at construction, while
 * the file names are kept in one shared list that is cleared and rebuilt from disk on construction
 * and on every read of AvailableConfigurationFiles. A name from that list is passed back to
 * LoadConfigurationFile, which adds the extension again, reads the JSON and returns settings only
 * when the file belongs to this driver.
 */
namespace PrisaDex.Zenneria
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using ColdSyncCommon.Models;

    using PrisaDex.MLInfrastructure;
    using PrisaDex.MLInfrastructure.Interfaces;
    using PrisaDex.MCSPlatform.Interfaces;

    using MCSPlatformCommon.Models;

    /// <inheritdoc />
    /// <summary>
    /// Data service for Ls346 configurations.
    /// </summary>
    public class Ls346ConfigurationDataService : ILs346ConfigurationDataService
    {
        /// <summary>
        /// The configuration file extension.
        /// </summary>
        private const string ConfigurationFileExtension = "csdc";

        /// <summary>
        /// The configuration does not exist message.
        /// </summary>
        private const string ConfigurationDoesNotExist = "{0} does not exist";

        /// <summary>
        /// The folder path.
        /// </summary>
        private readonly string folderPath;

        /// <summary>
        /// The available configuration file names.
        /// </summary>
        private readonly List<string> availableConfigFileNames;

        /// <summary>
        /// Initializes a new instance of the <see cref="Ls346ConfigurationDataService" /> class.
        /// </summary>
        public Ls346ConfigurationDataService(IProduct product)
        {
            folderPath = product.PreInstalledTemperaturePlatformConfigurationsDirectory;
            availableConfigFileNames = new List<string>();
            RefreshAvailableConfigurationFiles();
        }

        /// <inheritdoc/>
        public string FileExtension => ConfigurationFileExtension;

        /// <inheritdoc />
        public List<string> AvailableConfigurationFiles
        {
            get
            {
                // Each read rescans the folder and returns the same list instance, so a list a
                // caller kept from an earlier read is cleared and refilled too.
                RefreshAvailableConfigurationFiles();
                return availableConfigFileNames;
            }
        }

        /// <inheritdoc />
        public Ls346Settings LoadConfigurationFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException($"{nameof(fileName)} argument must not be null or empty.");
            }

            // The caller passes a bare name: "rig" becomes "rig.csdc" inside the configured
            // folder.
            var fullFileName = Path.Combine(folderPath, $"{fileName}.{ConfigurationFileExtension}");
            if (!File.Exists(fullFileName))
            {
                throw new FileNotFoundException(string.Format(ConfigurationDoesNotExist, fullFileName), fullFileName);
            }

            var configurationFile = JsonSerializer<DeviceConfiguration>.CreateFromFile(fullFileName);
            var deviceInfo = configurationFile.Device;
            // A readable file made for another driver type yields null instead of an exception.
            if (deviceInfo.DriverInfo.Type != typeof(Ls346Driver))
            {
                return null;
            }

            // The as cast also gives null when the stored settings are not Ls346Settings.
            return deviceInfo.DeviceSettings as Ls346Settings;
        }

        /// <summary>
        /// Refresh the list of available configuration files.
        /// </summary>
        private void RefreshAvailableConfigurationFiles()
        {
            availableConfigFileNames.Clear();

            // A missing folder leaves the list empty rather than failing.
            if (!Directory.Exists(folderPath))
            {
                return;
            }

            var extension = $".{ConfigurationFileExtension}";

            var dirInfo = new DirectoryInfo(folderPath);
            // Only the names are kept, with the extension removed, e.g. "rig.csdc" is listed as
            // "rig".
            var files = dirInfo.GetFiles($"*{extension}").Select(file => file.Name.Replace(extension, string.Empty)).ToList();
            foreach (var file in files)
            {
                availableConfigFileNames.Add(file);
            }
        }
    }
}
