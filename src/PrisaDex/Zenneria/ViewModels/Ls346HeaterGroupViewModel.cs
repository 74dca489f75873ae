/*
 * Edits an output that can drive a group of heaters, and adds four flags that tie each heater
 * output to this output's channel number through its AssignedOutputGroup. The constructor finds
 * the four heater settings in the shared Ls346Settings and hooks each one, so a change to its
 * group from any source refreshes the matching flag. Editing happens on copies inside a modal
 * dialog. Only when the dialog returns true are the heater group assignments copied back, after
 * which the base class applies the rest. The monitor service is paused while the dialog is open.
 */
using FluentValidation;
using PrisaDex.Zenneria.Models;
using PrisaDex.Zenneria.Validators;
using PrisaDex.Zenneria.Views;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Interfaces;
using Prism.Mvvm;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using MCSPlatformCommon.Interfaces;

namespace PrisaDex.Zenneria.ViewModels
{
    public class Ls346HeaterGroupViewModel : Ls346HeaterOutputViewModel
    {
        /// <summary>
        /// Held here because the heater group assignments live on the sibling heater outputs inside
        /// these settings, not on Model.
        /// </summary>
        private readonly Ls346Settings settings;
        private readonly Ls346OutputSettings heater1Settings;
        private readonly Ls346OutputSettings heater2Settings;
        private readonly Ls346OutputSettings heater3Settings;
        private readonly Ls346OutputSettings heater4Settings;
        private readonly ICommonDialogService dialogService;
        private readonly IUserPreferences userPreferences;

        public Ls346HeaterGroupViewModel(Ls346OutputSettings model, Ls346Settings settings, IReadOnlyCollection<Ls346InputSelectionViewModel> availableInputs, ICommonDialogService dialogService, IUserPreferences userPreferences) : base(model, settings, availableInputs, dialogService, userPreferences)
        {
            this.settings = settings;
            this.dialogService = dialogService;
            this.userPreferences = userPreferences;
            // FirstOrDefault yields null when a heater channel is absent. The matching flag
            // property then reads false and ignores writes.
            heater1Settings = this.settings.AvailableOutputSettings.FirstOrDefault(os => os.Output == Ls346OutputChannel.Heater1);
            heater2Settings = this.settings.AvailableOutputSettings.FirstOrDefault(os => os.Output == Ls346OutputChannel.Heater2);
            heater3Settings = this.settings.AvailableOutputSettings.FirstOrDefault(os => os.Output == Ls346OutputChannel.Heater3);
            heater4Settings = this.settings.AvailableOutputSettings.FirstOrDefault(os => os.Output == Ls346OutputChannel.Heater4);

            // A local function, so the handler can call this instance's RaisePropertyChanged. A
            // null heater gets no handler.
            void MapSettingsChangedForHeater(Ls346OutputSettings heaterSettings)
            {
                if (heaterSettings == null)
                {
                    return;
                }
                heaterSettings.AddWeakPropertyChangedHandler((source, arg) =>
                {
                    // Only group changes matter, and other property changes on a heater are
                    // ignored. The switch uses the sender's own Output, so one handler serves all
                    // four heaters.
                    if (arg.PropertyName == nameof(Ls346OutputSettings.AssignedOutputGroup))
                    {
                        var channel = (Ls346OutputSettings)source;
                        if (channel == null)
                        {
                            return;
                        }
                        switch (channel.Output)
                        {
                            case Ls346OutputChannel.Heater1:
                                RaisePropertyChanged(nameof(Heater1IsAssignedToOutputGroup));
                                break;
                            case Ls346OutputChannel.Heater2:
                                RaisePropertyChanged(nameof(Heater2IsAssignedToOutputGroup));
                                break;
                            case Ls346OutputChannel.Heater3:
                                RaisePropertyChanged(nameof(Heater3IsAssignedToOutputGroup));
                                break;
                            case Ls346OutputChannel.Heater4:
                                RaisePropertyChanged(nameof(Heater4IsAssignedToOutputGroup));
                                break;
                        }
                    }
                });
            }

            MapSettingsChangedForHeater(heater1Settings);
            MapSettingsChangedForHeater(heater2Settings);
            MapSettingsChangedForHeater(heater3Settings);
            MapSettingsChangedForHeater(heater4Settings);
        }

        public bool Heater1IsAssignedToOutputGroup
        {
            // True only when the heater's group value equals this output's number, for example
            // OutputChannelNumber 2 and a group whose enum value is 2. A heater grouped under a
            // different output reads false.
            get => heater1Settings != null && (int)heater1Settings.AssignedOutputGroup == OutputChannelNumber;
            set
            {
                if (heater1Settings == null)
                {
                    return;
                }
                // Checking writes this output's number as the group. Unchecking writes None,
                // whichever group the heater was in.
                heater1Settings.AssignedOutputGroup = value ? (Ls346OutputChannel)OutputChannelNumber : Ls346OutputChannel.None;
                RaisePropertyChanged(nameof(Heater1IsAssignedToOutputGroup));
            }
        }

        public bool Heater2IsAssignedToOutputGroup
        {
            get => heater2Settings != null && (int)heater2Settings.AssignedOutputGroup == OutputChannelNumber;
            set
            {
                if (heater2Settings == null)
                {
                    return;
                }
                heater2Settings.AssignedOutputGroup = value ? (Ls346OutputChannel)OutputChannelNumber : Ls346OutputChannel.None;
                RaisePropertyChanged(nameof(Heater2IsAssignedToOutputGroup));
            }
        }

        public bool Heater3IsAssignedToOutputGroup
        {
            get => heater3Settings != null && (int)heater3Settings.AssignedOutputGroup == OutputChannelNumber;
            set
            {
                if (heater3Settings == null)
                {
                    return;
                }
                heater3Settings.AssignedOutputGroup = value ? (Ls346OutputChannel)OutputChannelNumber : Ls346OutputChannel.None;
                RaisePropertyChanged(nameof(Heater3IsAssignedToOutputGroup));
            }
        }

        public bool Heater4IsAssignedToOutputGroup
        {
            get => heater4Settings != null && (int)heater4Settings.AssignedOutputGroup == OutputChannelNumber;
            set
            {
                if (heater4Settings == null)
                {
                    return;
                }
                heater4Settings.AssignedOutputGroup = value ? (Ls346OutputChannel)OutputChannelNumber : Ls346OutputChannel.None;
                RaisePropertyChanged(nameof(Heater4IsAssignedToOutputGroup));
            }
        }

        /// <summary>
        /// Copies only AssignedOutputGroup for each heater from the dialog clone's settings onto
        /// the live settings, then lets the base apply the remaining changes. The cast needs the
        /// clone to be an Ls346HeaterGroupViewModel, which ShowEditOutputSettingsDialog supplies.
        /// </summary>
        protected override void ApplySettingsDialogChanges(Ls346HeaterOutputViewModel settingsViewModel)
        {
            var dialogChanges = (Ls346HeaterGroupViewModel)settingsViewModel;
            // Steps through the enum values from Heater1 to Heater4. A value with no matching
            // setting on either side is skipped by the null check.
            for (var heaterChannel = Ls346OutputChannel.Heater1; heaterChannel <= Ls346OutputChannel.Heater4; heaterChannel++)
            {
                var dialogChangeSetting = dialogChanges.settings.AvailableOutputSettings
                    .FirstOrDefault(c => c.Output == heaterChannel);
                var parentSettings =
                    settings.AvailableOutputSettings.FirstOrDefault(c => c.Output == heaterChannel);

                if (dialogChangeSetting != null && parentSettings != null)
                {
                    parentSettings.AssignedOutputGroup = dialogChangeSetting.AssignedOutputGroup;
                }
            }

            base.ApplySettingsDialogChanges(settingsViewModel);
        }

        protected override void ShowEditOutputSettingsDialog()
        {
            try
            {
                // The wait cursor covers the copying and the building of the view. It is cleared
                // before ShowDialog so the open dialog shows the normal cursor.
                Mouse.OverrideCursor = Cursors.Wait;
                if (Model.MonitorService != null)
                {
                    Model.MonitorService.MonitorServicePaused = true;
                }

                // Both the model and the parent settings are copied, so edits in the dialog,
                // heater group flags included, leave the live objects untouched until
                // ApplySettingsDialogChanges runs.
                var modelClone = Model.Copy();
                var parentSettingsClone = (Ls346Settings)settings.Copy();
                var outputDialogClone = new Ls346HeaterGroupViewModel(modelClone, parentSettingsClone, AvailableInputs, dialogService, userPreferences);
                LoadEditDialogZonesFromModel(outputDialogClone);
                var dialog = new Ls346SettingsDialog(new Ls346SettingsDialogViewModel(new Ls346HeaterGroupEditView { DataContext = outputDialogClone }, $"Edit Output {OutputName} Settings")) { Owner = Application.Current.MainWindow };
                try
                {
                    Mouse.OverrideCursor = null;
                    var dialogResult = dialog.ShowDialog();
                    // A null or false result means the dialog was not accepted, so nothing is
                    // applied. The outer finally still resets the cursor and resumes monitoring.
                    if (dialogResult == null || !dialogResult.Value)
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // A failure while showing the dialog is reported and nothing is applied.
                    dialogService.ShowMessageBox(dialog.Owner, $"An error occurred while attempting to display the edit dialog: {ex}.", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                    return;
                }

                ApplySettingsDialogChanges(outputDialogClone);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                if (Model.MonitorService != null)
                {
                    // Resuming is put off by 2000 ms through a continuation that this method does
                    // not wait for, so the method returns before monitoring restarts.
                    Task.Delay(2000).ContinueWith(_ => Model.MonitorService.MonitorServicePaused = false);
                }
            }
        }
    }
}
