using System;
using System.Windows;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using PrisaDex.MCSPlatform.Utilities.ViewModels;
using PrisaDex.MLInfrastructure;
using MCSPlatformCommon.Drivers;

namespace PrisaDex.Zenneria.ViewModels
{
    /// <summary>
    /// About page for an instrument. It is filled from the driver passed under the "Ls346Driver"
    /// navigation parameter.
    /// </summary>
    public class Ls346InstrumentAboutViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// Manufacturer name associated with the instrument
        /// </summary>
        public string InstrumentManufacturer { get; private set; }

        /// <summary>
        /// Model of the instrument
        /// </summary>
        public string InstrumentModel { get; private set; }

        /// <summary>
        /// Instrument serial number
        /// </summary>
        public string InstrumentSerial { get; private set; }

        /// <summary>
        /// Instrument Firmware Version
        /// </summary>
        public string InstrumentFirmwareVersion { get; private set; }

        /// <summary>
        /// Core Unit calibration date
        /// </summary>
        public DateTime InstrumentCalibrationDate { get; private set; }

        /// <summary>
        /// Option Card E calibration date
        /// </summary>
        public DateTime OptionCardECalibrationDate { get; private set; }

        /// <summary>
        /// Option Card F calibration date
        /// </summary>
        public DateTime OptionCardFCalibrationDate { get; private set; }

        /// <summary>
        /// Option Card G calibration date
        /// </summary>
        public DateTime OptionCardGCalibrationDate { get; private set; }

        /// <summary>
        /// Option Card H calibration date
        /// </summary>
        public DateTime OptionCardHCalibrationDate { get; private set; }

        /// <summary>
        /// Name of the option card in slot E
        /// </summary>
        public string OptionCardEName { get; private set; }

        /// <summary>
        /// Name of the option card in slot F
        /// </summary>
        public string OptionCardFName { get; private set; }

        /// <summary>
        /// Name of the option card in slot G
        /// </summary>
        public string OptionCardGName { get; private set; }

        /// <summary>
        /// Name of the option card in slot H
        /// </summary>
        public string OptionCardHName { get; private set; }

        /// <summary>
        /// Whether the instrument is connected or not
        /// </summary>
        public bool InstrumentConnected => Driver?.Connected ?? false;

        /// <summary>
        /// Actual instrument Driver
        /// </summary>
        private Ls346Driver Driver { get; set; }

        /// <inheritdoc />
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
			// Without the parameter, no driver is set and every value stays at its default.
			if (!navigationContext.Parameters.ContainsKey("Ls346Driver"))
				return;

            // A parameter value that is not an Ls346Driver is ignored.
            if (navigationContext.Parameters["Ls346Driver"] is Ls346Driver driver)
            {
                Driver = driver;
                // The weak subscription keeps the driver from holding this view model alive.
                // Values are refreshed after each completed connection.
                WeakEventManager<Ls346Driver, EventArgs>.AddHandler(driver, nameof(Ls346Driver.ConnectionComplete), Driver_ConnectionComplete);

                // If the driver is not connected yet, this returns at once and the values are
                // filled on ConnectionComplete.
                UpdateInstrumentInformation();
            }
        }

        /// <inheritdoc />
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always reuses the existing instance for navigation.
            return true;
        }

        /// <inheritdoc />
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }


        private void UpdateInstrumentInformation()
        {
            // Returns without raising change notifications, so the previously shown values stay.
            if (Driver == null || !Driver.Connected)
                return;

            // The identification response is read as comma-separated fields: manufacturer, model,
            // serial, firmware. For example, a three-field response leaves the firmware version
            // unchanged.
            var fields = Driver?.LastIdQueryResponse?.Split(',') ?? Array.Empty<string>();

            if (fields.Length >= 1)
                InstrumentManufacturer = fields[0];

            if (fields.Length >= 2)
                InstrumentModel = fields[1];

            if (fields.Length >= 3)
                InstrumentSerial = fields[2];

            if (fields.Length >= 4)
                InstrumentFirmwareVersion = fields[3];

            // If the settings are not Ls346Settings, all four card names become null.
            var settings = Driver?.Settings as Ls346Settings;
            OptionCardEName = settings?.OptionCardE.GetDescription();
            OptionCardFName = settings?.OptionCardF.GetDescription();
            OptionCardGName = settings?.OptionCardG.GetDescription();
            OptionCardHName = settings?.OptionCardH.GetDescription();

            if (Driver == null)
                return;

            InstrumentCalibrationDate = Driver.CoreUnitCalibrationDate;
            OptionCardECalibrationDate = Driver.OptionCardECalibrationDate;
            OptionCardFCalibrationDate = Driver.OptionCardFCalibrationDate;
            OptionCardGCalibrationDate = Driver.OptionCardGCalibrationDate;
            OptionCardHCalibrationDate = Driver.OptionCardHCalibrationDate;

            RaisePropertyChanged(nameof(InstrumentManufacturer));
            RaisePropertyChanged(nameof(InstrumentModel));
            RaisePropertyChanged(nameof(InstrumentSerial));
            RaisePropertyChanged(nameof(InstrumentFirmwareVersion));

            RaisePropertyChanged(nameof(OptionCardEName));
            RaisePropertyChanged(nameof(OptionCardFName));
            RaisePropertyChanged(nameof(OptionCardGName));
            RaisePropertyChanged(nameof(OptionCardHName));

            RaisePropertyChanged(nameof(InstrumentCalibrationDate));
            RaisePropertyChanged(nameof(OptionCardECalibrationDate));
            RaisePropertyChanged(nameof(OptionCardFCalibrationDate));
            RaisePropertyChanged(nameof(OptionCardGCalibrationDate));
            RaisePropertyChanged(nameof(OptionCardHCalibrationDate));
            // InstrumentConnected is computed from the driver, so it is raised here to refresh its
            // binding.
            RaisePropertyChanged(nameof(InstrumentConnected));
        }

        private void Driver_ConnectionComplete(object sender, EventArgs e)
        {
            UpdateInstrumentInformation();
        }

        /// <inheritdoc />
        public TabHeaderTracker TabHeaderTracker { get; } = new TabHeaderTracker()
                                                            {
                                                                TabTitle = "About Instrument",
                                                                HeaderImage = ImageResourceLoader.LoadCallingAssemblyBitmap("Options_Icon.png")
                                                            };
    }
}
