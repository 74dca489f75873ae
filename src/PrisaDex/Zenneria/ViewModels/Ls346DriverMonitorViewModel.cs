/*
 * Keeps a monitor pane in step with a temperature controller driver. When the driver reports a
 * completed connection, the input monitor list is rebuilt on the dispatcher, the pane's shared
 * refresh timer starts, the current control state is recorded and settings changes are watched.
 * Each timer tick then writes the default-channel temperature text and a status string to the pane
 * and refreshes every input monitor; a reset event stops ticks from starting overlapping passes. A
 * change to Connected updates status and value, and stops the timer on disconnect. Closing the
 * pane detaches the model and template handlers.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using PrisaDex.Zenneria.Enums;
using PrisaDex.Zenneria.OptionCards;
using PrisaDex.Zenneria.OptionCards.Settings;
using PrisaDex.Zenneria.Views;
using PrisaDex.MCSPlatform.Interfaces;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Interfaces;
using MCSPlatformCommon.Communicators;
using MCSPlatformCommon.Drivers;
using MCSPlatformCommon.Interfaces;
using Prism.Ioc;
using Prism.Mvvm;
using Action = System.Action;

namespace PrisaDex.Zenneria.ViewModels
{
    /// <summary>
    /// The monitor view model for Zenneria temperature controllers.
    /// </summary>
    public class Ls346DriverMonitorViewModel : BindableBase
    {
        #region Fields...

        /// <summary>
        /// The refresh time interval
        /// </summary>
        private const int RefreshInterval = 500;

        /// <summary>
        /// The driver whose Connected, ControlState, Inputs and settings feed every displayed
        /// value.
        /// </summary>
        private readonly Ls346Driver model;
        private readonly IMonitorPaneTemplate monitorPaneTemplate;
        private readonly Action<InstrumentCommunicationException> exceptionAction;
        private readonly IUserPreferences userPreferences;
        private readonly IDispatcherService dispatcher;
        /// <summary>
        /// Created set. Refresh clears it for the length of a pass, so a tick that arrives while a
        /// pass is running returns without doing work.
        /// </summary>
        private readonly ManualResetEventSlim refreshResetEvent;
        private readonly ITimer timer;
        private readonly IProduct product;
        /// <summary>
        /// Set on each completed connection and cleared by UpdateState the first time the control
        /// state differs from firstState.
        /// </summary>
        private bool onFirstState;
        /// <summary>
        /// Control state captured at connection time; only a NotFauled capture makes UpdateState
        /// show "Ok".
        /// </summary>
        private TemperatureControlState firstState;

        #endregion

        #region Construction...

        /// <summary>
        /// Initializes a new instance of the <see cref="Ls346DriverMonitorViewModel"/> class.
        /// </summary>
        /// <param name="driver">The <see cref="Ls346Driver"/> managed by this monitor.</param>
        /// <param name="monitorPaneTemplate">The <see cref="IMonitorPaneTemplate"/> implementation that hosts the driver.</param>
        /// <param name="exceptionAction">A <see cref="Action{Exception}"/> bound to the accompanying view to use for displaying error conditions.</param>
        /// <param name="userPreferences">The <see cref="IUserPreferences"/> currently in play.</param>
        /// <param name="dispatcher">The <see cref="IDispatcherService"/> to aid in marshaling UI work that happens to come from a non-UI thread.</param>
        public Ls346DriverMonitorViewModel(Ls346Driver driver, IMonitorPaneTemplate monitorPaneTemplate, Action<InstrumentCommunicationException> exceptionAction, IUserPreferences userPreferences, IDispatcherService dispatcher)
        {
            model = driver;
            this.monitorPaneTemplate = monitorPaneTemplate;
            this.exceptionAction = exceptionAction;
            this.userPreferences = userPreferences;
            this.dispatcher = dispatcher;
            // Resolved from the container only to choose the input monitors' horizontal alignment.
            product = ContainerLocator.Container.Resolve<IProduct>();
            refreshResetEvent = new ManualResetEventSlim(true);
            InputMonitors = new ObservableCollection<Ls346InputMonitor>();
            // The timer belongs to the pane template. The interval is set here, but the timer only
            // runs between a completed connection and a disconnect.
            timer = this.monitorPaneTemplate.RefreshTimer;
            timer.Interval = TimeSpan.FromMilliseconds(RefreshInterval);
            timer.Tick += Timer_Tick;
            // These three subscriptions are removed again in
            // MonitorPaneTemplate_OnTemplateClosing.
            this.monitorPaneTemplate.TemplateClosing += MonitorPaneTemplate_OnTemplateClosing;
            model.PropertyChanged += Model_PropertyChanged;
            model.ConnectionComplete += Model_ConnectionComplete;
        }

        #endregion

        #region Properties...

        /// <summary>
        /// Gets the inputs monitor collection.
        /// </summary>
        public ObservableCollection<Ls346InputMonitor> InputMonitors { get; }

        /// <summary>
        /// Gets a value indicating whether display elements should be active.
        /// </summary>
        public bool ControlEnabled => model.Connected;

        /// <summary>
        /// Gets the horizontal alignment of the inputs monitors collection.
        /// </summary>
        public HorizontalAlignment InputMonitorsHorizontalAlignment => product.ApplicationName.Equals("MeasureLINK") ? HorizontalAlignment.Center : HorizontalAlignment.Left;

        #endregion

        #region Methods...

        /// <summary>
        /// Manually refreshes the controls.
        /// </summary>
        private void Refresh()
        {
            // Skips the pass when another pass holds the event or the driver is disconnected.
            if (!refreshResetEvent.IsSet || !model.Connected)
            {
                return;
            }

            // Cleared before any work and set again in finally, so a throwing pass still lets
            // later ticks run.
            refreshResetEvent.Reset();
            try
            {
                UpdateTemperature();
                UpdateState();

                // The monitors come from RebuildMonitors, so they match the settings in effect at
                // the last rebuild.
                foreach (Ls346InputMonitor inputMonitor in InputMonitors)
                {
                    {
                        inputMonitor.Refresh();
                    }
                }
            }
            catch (InstrumentCommunicationException exception)
            {
                // This one is specialized and allows the higher level software to respond if necessary
                exceptionAction(exception);
            }
            catch (Exception exception)
            {
                // All other exceptions are just informational.
                monitorPaneTemplate.ReportMonitorPaneOperationException(exception, "ZENNERIA monitor pane refresh error");
            }
            finally
            {
                refreshResetEvent.Set();
            }
        }

        /// <summary>
        /// Replaces the pane's value text with the default-channel reading on every refresh.
        /// </summary>
        private void UpdateTemperature()
        {
            monitorPaneTemplate.Value = GetTemperatureText();
        }

        private void UpdateState()
        {
            var state = model.ControlState;

            // Any earlier fault is cleared first, so only the status written below stays on the
            // pane.
            monitorPaneTemplate.ClearFault();
            if (!model.Connected)
            {
                monitorPaneTemplate.Status = "Not Connected";
                return;
            }
            
            // For example, if NotFauled is captured at connect, the status stays "Ok" while the
            // state remains NotFauled. The first different state clears the flag. From then on,
            // the state's description is shown, even if the state later returns to NotFauled.
            if (onFirstState && firstState == TemperatureControlState.NotFauled)
            {
                if (firstState == state)
                {
                    monitorPaneTemplate.Status = "Ok";
                    return;
                }

                onFirstState = false;
            }
            
            monitorPaneTemplate.Status = state.GetDescription();
        }

        /// <summary>
        /// Builds "&lt;reading&gt; &lt;channel&gt;" for the default input channel. If channel A's
        /// sensor is Disabled, the result is "DISABLED &lt;A&gt;". If it is enabled but the driver
        /// is disconnected or has no Temperature, the result is "-- &lt;A&gt;". Otherwise the
        /// reading is formatted with units and the user's preferred digit count.
        /// </summary>
        private string GetTemperatureText()
        {
            var defaultInputChannel = model.Ls346Settings.DefaultInputChannel;
            var returnValue = TemperatureReadingHelper.DisabledValue;

            if (model.Inputs[defaultInputChannel].TemperatureSensorType != Ls346TemperatureSensorType.Disabled)
            {
                returnValue = !model.Connected || model.Temperature == null
                    ? TemperatureReadingHelper.NotAvailableValue
                    : TemperatureReadingHelper.GenerateTemperatureTextWithUnits(model.GetTemperature(defaultInputChannel), model.GetInputStatus(defaultInputChannel), userPreferences.PreferredTemperatureDigits);
            }

            return returnValue + " <" + defaultInputChannel + ">";
        }

        /// <summary>
        /// Attaches InputSettings_PropertyChanged to the base input settings and to the inputs of
        /// any scanner card in slots E to H. It runs on each completed connection, after
        /// RebuildMonitors.
        /// </summary>
        private void CaptureInputSettingsChanged()
        {
            // Local function to add to handler
            void AddHandler(Ls346ScannerOptionCard scannerCard)
            {
                foreach (var inputSetting in scannerCard.InputSettingsCollection)
                {
                    // Only temperature input settings receive the handler; other entries are
                    // passed over.
                    if (inputSetting is Ls346TemperatureInputSettings set)
                    {
                        set.AddWeakPropertyChangedHandler(InputSettings_PropertyChanged);
                    }
                }
            }

            // Local function to choose settings property
            void CaptureOptionCardSettingsPropertyChanged(Ls346Slot slot)
            {
                Ls346OptionCard card;
                // The slot picks which configured card type to inspect; a slot outside E to H
                // throws.
                switch (slot)
                {
                    case Ls346Slot.E:
                        card = model.Ls346Settings.OptionCardE;
                        break;
                    case Ls346Slot.F:
                        card = model.Ls346Settings.OptionCardF;
                        break;
                    case Ls346Slot.G:
                        card = model.Ls346Settings.OptionCardG;
                        break;
                    case Ls346Slot.H:
                        card = model.Ls346Settings.OptionCardH;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(slot), slot, null);
                }

                // Only a Scanner card contributes inputs. Every other listed card type adds
                // nothing, and an unlisted card value throws ArgumentOutOfRangeException.
                switch (card)
                {
                    case Ls346OptionCard.Scanner:
                        // If the object selected for the slot is not a scanner card, nothing is
                        // attached even though the slot's type says Scanner.
                        if (model.Ls346Settings.SelectedOptionCards[slot] is Ls346ScannerOptionCard scanner)
                        {
                            AddHandler(scanner);
                        }
                        break;
                    case Ls346OptionCard.None:
                    case Ls346OptionCard.LevelSense:
                    case Ls346OptionCard.MotorControl:
                    case Ls346OptionCard.Thermocouple:
                        // Nothing to change...
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Input D4 first
            foreach (var inputSetting in model.Ls346Settings.BaseInputSettings)
            {
                inputSetting.AddWeakPropertyChangedHandler(InputSettings_PropertyChanged);
            }

            CaptureOptionCardSettingsPropertyChanged(Ls346Slot.E);
            CaptureOptionCardSettingsPropertyChanged(Ls346Slot.F);
            CaptureOptionCardSettingsPropertyChanged(Ls346Slot.G);
            CaptureOptionCardSettingsPropertyChanged(Ls346Slot.H);
        }

        /// <summary>
        /// Clears InputMonitors and refills it in display order: base inputs first, then scanner
        /// inputs in slots E, F, G and H. Only inputs whose ShowOnMonitorPane is true are added.
        /// </summary>
        private void RebuildMonitors()
        {
            // Local function to deal with logic...
            void AddTemperatureInputMonitor(Ls346TemperatureInputSettings inputSetting)
            {
                // Each monitor is bound to the driver input whose key is the setting's input name
                // as a string.
                var inputVm = new Ls346InputMonitorViewModel(monitorPaneTemplate, userPreferences, model, model.Inputs[inputSetting.Input.ToString()]);
                var inputMonitor = new Ls346InputMonitor(inputVm);
                InputMonitors.Add(inputMonitor);
            }

            // Local function to deal with input settings from option cards
            void AddOptionCardsInputMonitors(Ls346OptionCard cardType, Ls346OptionCardBase optionCard)
            {
                // Other input cards
                switch (cardType)
                {
                    // Card types other than Scanner match no case, so they add no monitors.
                    case Ls346OptionCard.Scanner:
                    {
                        foreach (var monitoredInputSettings in optionCard.InputSettingsCollection.Where(s => s.ShowOnMonitorPane))
                        {
                            // The cast throws InvalidCastException if a shown scanner entry is not
                            // temperature input settings.
                            AddTemperatureInputMonitor((Ls346TemperatureInputSettings)monitoredInputSettings);
                        }

                        break;
                    }
                }
            }

            // Clearing first keeps repeated rebuilds from duplicating monitors.
            InputMonitors.Clear();

            Ls346Settings settings = model.Ls346Settings;

            // Input D4...
            foreach (var inputSetting in settings.BaseInputSettings)
            {
                if (inputSetting.ShowOnMonitorPane)
                {
                    AddTemperatureInputMonitor(inputSetting);
                }
            }

            // Other inputs...
            AddOptionCardsInputMonitors(settings.OptionCardE, settings.SelectedOptionCards[Ls346Slot.E]);
            AddOptionCardsInputMonitors(settings.OptionCardF, settings.SelectedOptionCards[Ls346Slot.F]);
            AddOptionCardsInputMonitors(settings.OptionCardG, settings.SelectedOptionCards[Ls346Slot.G]);
            AddOptionCardsInputMonitors(settings.OptionCardH, settings.SelectedOptionCards[Ls346Slot.H]);
        }
        #endregion

        #region Event Handlers...

        private void Timer_Tick(object sender, EventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Only changes to Connected are handled; all other driver property changes are ignored.
        /// </summary>
        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Local function to deal with connection status
            void UpdateConnectionStatus()
            {
                if (model.Connected)
                {
                    // On connect, the value is blanked until the first refresh pass writes a
                    // reading.
                    monitorPaneTemplate.Status = "OK";
                    monitorPaneTemplate.Value = string.Empty;
                }
                else
                {
                    // The timer is stopped on disconnect and restarted by
                    // Model_ConnectionComplete.
                    timer.Stop();
                    monitorPaneTemplate.Status = "Not connected";
                    monitorPaneTemplate.Value = TemperatureReadingHelper.NotAvailableValue;
                }

                // ControlEnabled reads model.Connected, so bindings must be told to re-read it.
                RaisePropertyChanged(nameof(ControlEnabled));
            }

            if (e.PropertyName == nameof(model.Connected))
            {
                UpdateConnectionStatus();
            }
        }

        /// <summary>
        /// Detaches the driver and template handlers when the pane closes.
        /// </summary>
        private void MonitorPaneTemplate_OnTemplateClosing(object sender, EventArgs e)
        {
            model.PropertyChanged -= Model_PropertyChanged;
            model.ConnectionComplete -= Model_ConnectionComplete;
            monitorPaneTemplate.TemplateClosing -= MonitorPaneTemplate_OnTemplateClosing;
        }

        private void Model_ConnectionComplete(object sender, EventArgs e)
        {
            // The rebuild goes through the dispatcher because InputMonitors is a bound collection.
            // Monitors exist before the timer starts, so the first pass can refresh them.
            dispatcher.Invoke(new Action(RebuildMonitors));
            timer.Start();
            // Control state captured here sets the baseline that UpdateState compares against.
            onFirstState = true;
            firstState = model.ControlState;

            // Handlers are attached after the rebuild so later ShowOnMonitorPane changes can
            // trigger a fresh rebuild.
            CaptureInputSettingsChanged();
        }

        private void InputSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A visibility change rebuilds the monitor list only while connected; otherwise the
            // next connection's rebuild picks it up.
            if (e.PropertyName == nameof(Ls346TemperatureInputSettings.ShowOnMonitorPane) && model.Connected)
            {
                RebuildMonitors();
            }
        }
        #endregion
    }
}
