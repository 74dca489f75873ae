/*
 * Holds the serializable configuration for the Ls346 temperature driver: its base temperature
 * inputs, its outputs, four option card slots E to H, default settle parameters, ten default
 * heater ranges, user curves, simulator settings and communication interfaces. The constructor
 * first registers the communication interfaces and simulator replies, then builds the default
 * inputs, outputs, empty card slots and default values. The OptionCardE to OptionCardH enum
 * properties are views over SelectedOptionCardsDictionary, read through GetOptionCard and changed
 * through SetOptionCard. The SynchronousSettingsEnabled and IsDriverConnected setters push their
 * value down to every base input, every output and every scanner card input. Copy, CopyFrom and
 * Equals walk the same lists, slots and ten heater ranges, and ShowProperties picks settings views
 * from the running application's name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using FluentValidation.Results;
using PrisaDex.Zenneria.Enums;
using PrisaDex.Zenneria.OptionCards;
using PrisaDex.Zenneria.OptionCards.Settings;
using PrisaDex.Zenneria.Validators;
using PrisaDex.MCSPlatform.Interfaces;
using PrisaDex.MCSPlatform.SensorCurves;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Enums;
using PrisaDex.MLInfrastructure.Exceptions;
using PrisaDex.MLInfrastructure.Interfaces;
using PrisaDex.MLInfrastructure.PrismExtensions;
using MCSPlatformCommon.Drivers;
using MCSPlatformCommon.Settings;
using Prism.Ioc;
using Prism.Regions;

// ReSharper disable once CheckNamespace
namespace PrisaDex.Zenneria
{
    /// <summary>
    ///     Defines all settings for the Ls346.
    /// </summary>
    [DataContract(Namespace = "")]
    public sealed class Ls346Settings : DeviceSettings, ISynchronousSettings
    {
        /// <summary>
        ///     "Ls346"
        /// </summary>
        public const string DriverName = "Ls346";

        /// <summary>
        ///     "MeasureLINK"
        /// </summary>
        private const string MeasureLinkAppName = "MeasureLINK";

        /// <summary>
        /// Created in the constructor; Validate recreates it when null, because DataContract
        /// deserialization does not run the constructor and this field is not a DataMember.
        /// </summary>
        private Ls346SettingsValidator validator;

        /// <summary>
        /// These two flags are not DataMembers, so they are never persisted and read false on a
        /// deserialized instance until set again.
        /// </summary>
        private bool isDriverConnected;
        private bool synchronousSettingsEnabled;
        /// <summary>
        /// Backing fields for the three settle defaults; each is serialized through its public
        /// property rather than directly.
        /// </summary>
        private double defaultSettleBandInDegrees;
        private double defaultMinimumAssertionTimeInSeconds;
        private double defaultSettleTimeoutInSeconds;

        /// <summary>
        ///     Initializes a new instance of the <see cref="Ls346Settings" /> class.
        /// </summary>
        public Ls346Settings()
        {
            Name = DriverName;
            InstrumentSignature = "LSCI,MODEL346";
            UserCurves = new CurveDictionary();
            ColdSyncConfigurationFilePath = string.Empty;
            // Order matters: SetupSimulator, reached from here, indexes Interfaces[0], and the
            // option card getters used later need the slot dictionary that
            // InitializeDefaultSettings creates.
            InitializeCommunicationInterfaces();
            InitializeDefaultSettings();
            validator = new Ls346SettingsValidator( );
        }

        /// <summary>
        /// Synchronous settings enabled or not.
        /// </summary>
        public bool SynchronousSettingsEnabled
        {
            get => synchronousSettingsEnabled;
            set
            {
                // Reads the card type through the OptionCardX getter, then updates inputs only for
                // scanner cards whose stored instance really is an Ls346ScannerOptionCard; empty
                // slots and other card types are left alone.
                void PropagateToOptionCardInputs( Ls346Slot slot )
                {
                    Ls346OptionCard optionCard;
                    switch ( slot )
                    {
                        case Ls346Slot.E:
                            optionCard = OptionCardE;
                            break;
                        case Ls346Slot.F:
                            optionCard = OptionCardF;
                            break;
                        case Ls346Slot.G:
                            optionCard = OptionCardG;
                            break;
                        case Ls346Slot.H:
                            optionCard = OptionCardH;
                            break;
                        default:
                            // Only slots E, F, G and H are valid here; any other Ls346Slot value
                            // throws before anything is changed for that slot.
                            throw new ArgumentOutOfRangeException( nameof( slot ) , slot , null );
                    }

                    switch ( optionCard )
                    {
                        // The type pattern checks the stored object as well; if the enum reads
                        // Scanner but the instance is of another class, the next case matches and
                        // nothing is updated.
                        case Ls346OptionCard.Scanner when SelectedOptionCards[slot] is Ls346ScannerOptionCard scanner:
                            PropagateToScannerCardInputs( scanner );
                            break;

                        case Ls346OptionCard.Scanner:
                        case Ls346OptionCard.None:
                        case Ls346OptionCard.LevelSense:
                        case Ls346OptionCard.MotorControl:
                        case Ls346OptionCard.Thermocouple:
                            break;

                        // An Ls346OptionCard value not listed above throws, so a new card type
                        // needs a case here and in the matching local function of the
                        // IsDriverConnected setter.
                        default:
                            throw new ArgumentOutOfRangeException( );
                    }
                }

                void PropagateToScannerCardInputs( Ls346OptionCardBase card )
                {
                    // Only temperature inputs in the card's collection receive the value; any
                    // other input settings type is skipped.
                    foreach (var inputSettings in card.InputSettingsCollection)
                    {
                        if (inputSettings is Ls346TemperatureInputSettings temperatureInputSettings)
                        {
                            PropagateToTemperatureInput( temperatureInputSettings );
                        }
                    }
                }

                void PropagateToTemperatureInput( Ls346TemperatureInputSettings temperatureInputSettings )
                {
                    // The captured setter value is forwarded only when the input also implements
                    // ISynchronousSettings.
                    if( temperatureInputSettings is ISynchronousSettings synchronousSettings )
                    {
                        synchronousSettings.SynchronousSettingsEnabled = value;
                    }
                }

                // Assigned without a change check, so setting the same value again still
                // re-propagates it to every child input and output.
                synchronousSettingsEnabled = value;
                // ForceInputsAndOutputs can put any list reference here, including null, so both
                // lists are checked before they are walked.
                if ( BaseInputSettings != null )
                {
                    foreach ( Ls346TemperatureInputSettings temperatureInputSettings in BaseInputSettings )
                    {
                        PropagateToTemperatureInput( temperatureInputSettings );
                    }
                }

                if ( AvailableOutputSettings != null )
                {
                    // The foreach casts each output to ISynchronousSettings; null entries pass
                    // that cast and are skipped by the check below.
                    foreach ( ISynchronousSettings ls346OutputSettings in AvailableOutputSettings )
                    {
                        if ( ls346OutputSettings != null )
                        {
                            ls346OutputSettings.SynchronousSettingsEnabled = value;
                        }
                    }
                }

                // All four slots are visited in the fixed order E, F, G, H; an exception from one
                // slot stops the later ones.
                PropagateToOptionCardInputs( Ls346Slot.E );
                PropagateToOptionCardInputs( Ls346Slot.F );
                PropagateToOptionCardInputs( Ls346Slot.G );
                PropagateToOptionCardInputs( Ls346Slot.H );
            }
        }

        /// <summary>
        /// Propagates the connection state down the same tree as SynchronousSettingsEnabled, but
        /// only when the value actually changes.
        /// </summary>
        public bool IsDriverConnected
        {
            get => isDriverConnected;
            set
            {
                void PropagateToOptionCardInputs( Ls346Slot slot )
                {
                    Ls346OptionCard optionCard;
                    switch ( slot )
                    {
                        case Ls346Slot.E:
                            optionCard = OptionCardE;
                            break;
                        case Ls346Slot.F:
                            optionCard = OptionCardF;
                            break;
                        case Ls346Slot.G:
                            optionCard = OptionCardG;
                            break;
                        case Ls346Slot.H:
                            optionCard = OptionCardH;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException( nameof( slot ) , slot , null );
                    }

                    switch ( optionCard )
                    {
                        case Ls346OptionCard.Scanner when SelectedOptionCards[slot] is Ls346ScannerOptionCard scanner:
                            PropagateToScannerCardInputs( scanner );
                            break;

                        case Ls346OptionCard.Scanner:
                        case Ls346OptionCard.None:
                        case Ls346OptionCard.LevelSense:
                        case Ls346OptionCard.MotorControl:
                        case Ls346OptionCard.Thermocouple:
                            break;

                        default:
                            throw new ArgumentOutOfRangeException( );
                    }
                }

                void PropagateToScannerCardInputs( Ls346OptionCardBase card )
                {
                    foreach (var inputSettings in card.InputSettingsCollection)
                    {
                        if (inputSettings is Ls346TemperatureInputSettings temperatureInputSettings)
                        {
                            PropagateToTemperatureInput( temperatureInputSettings );
                        }
                    }
                }

                void PropagateToTemperatureInput( Ls346TemperatureInputSettings temperatureInputSettings )
                {
                    if( temperatureInputSettings is ISynchronousSettings synchronousSettings )
                    {
                        synchronousSettings.IsDriverConnected = value;
                    }
                }

                // SetProperty stores the value and reports whether it changed; when it reports no
                // change the setter returns before any child is touched, so the children keep
                // whatever they last received.
                if ( !SetProperty( ref isDriverConnected , value ) )
                {
                    return;
                }
                if ( BaseInputSettings != null )
                {
                    foreach ( Ls346TemperatureInputSettings temperatureInputSettings in BaseInputSettings )
                    {
                        PropagateToTemperatureInput( temperatureInputSettings );
                    }
                }

                // Outputs are updated after the base inputs and before the option card inputs,
                // mirroring the order used by SynchronousSettingsEnabled.
                if ( AvailableOutputSettings != null )
                {
                    foreach ( ISynchronousSettings ls346OutputSettings in AvailableOutputSettings )
                    {
                        if ( ls346OutputSettings != null )
                        {
                            ls346OutputSettings.IsDriverConnected = value;
                        }
                    }
                }

                PropagateToOptionCardInputs( Ls346Slot.E );
                PropagateToOptionCardInputs( Ls346Slot.F );
                PropagateToOptionCardInputs( Ls346Slot.G );
                PropagateToOptionCardInputs( Ls346Slot.H );

            }
        }

        /// <inheritdoc />
        public override DriverCategory DriverCategory => DriverCategory.TemperatureSensor;

        /// <summary>
        ///     Gets the list of the driver always-available inputs.
        /// </summary>
        public IReadOnlyCollection<Ls346TemperatureInputSettings> BaseInputSettings => BaseInputSettingsList;

        /// <summary>
        ///     Gets the list of the driver always-available outputs.
        /// </summary>
        public IReadOnlyCollection<Ls346OutputSettings> AvailableOutputSettings => AvailableOutputSettingsList;

        /// <summary>
        ///     Gets the list of currently selected input/output cards.
        /// </summary>
        public IReadOnlyDictionary<Ls346Slot, Ls346OptionCardBase> SelectedOptionCards => SelectedOptionCardsDictionary;

        /// <summary>
        ///     Gets or sets the option card for slot E.
        /// </summary>
        [DataMember]
        public Ls346OptionCard OptionCardE
        {
            // An empty slot holds null in the dictionary and reads as Ls346OptionCard.None.
            get => GetOptionCard( Ls346Slot.E );
            set
            {
                // SetOptionCard returns true only when it really replaced the slot's card, so the
                // notification for this property fires only on a change; SetOptionCard itself
                // already raised one for SelectedOptionCards.
                if ( SetOptionCard( Ls346Slot.E ,
                                    value ) )
                {
                    RaisePropertyChanged( nameof( OptionCardE ) );
                }
            }
        }

        /// <summary>
        ///     Gets or sets the option card for slot F.
        /// </summary>
        [DataMember]
        public Ls346OptionCard OptionCardF
        {
            get => GetOptionCard( Ls346Slot.F );
            set
            {
                // Same rule as slot E: notify only when SetOptionCard reports a replacement.
                if ( SetOptionCard( Ls346Slot.F ,
                                    value ) )
                {
                    RaisePropertyChanged( nameof( OptionCardF ) );
                }
            }
        }

        /// <summary>
        ///     Gets or sets the option card for slot G.
        /// </summary>
        [DataMember]
        public Ls346OptionCard OptionCardG
        {
            get => GetOptionCard( Ls346Slot.G );
            set
            {
                // Same rule as slot E: notify only when SetOptionCard reports a replacement.
                if ( SetOptionCard( Ls346Slot.G ,
                                    value ) )
                {
                    RaisePropertyChanged( nameof( OptionCardG ) );
                }
            }
        }

        /// <summary>
        ///     Gets or sets the option card for slot H.
        /// </summary>
        [DataMember]
        public Ls346OptionCard OptionCardH
        {
            get => GetOptionCard( Ls346Slot.H );
            set
            {
                // Same rule as slot E: notify only when SetOptionCard reports a replacement.
                if ( SetOptionCard( Ls346Slot.H ,
                                    value ) )
                {
                    RaisePropertyChanged( nameof( OptionCardH ) );
                }
            }
        }

        /// <summary>
        ///     Gets or sets the ranges of each output.
        /// </summary>
        [DataMember]
        public Ls346HeaterRange[] DefaultOutputHeaterRanges { get; private set; }

        /// <summary>
        ///     Gets or sets the default input.
        /// </summary>
        [DataMember]
        public string DefaultInputChannel { get; set; }

        /// <summary>
        ///     Gets or sets the default output.
        /// </summary>
        [DataMember]
        public int DefaultOutputChannel { get; set; }

        /// <summary>
        /// The settle band, minimum assertion time and settle timeout default to 0.01 degrees, 3 s
        /// and 7200 s; each setter raises PropertyChanged only when the new value differs.
        /// </summary>
        [DataMember]
        public double DefaultSettleBandInDegrees
        {
            get => defaultSettleBandInDegrees;
            set
            {
                // double.Equals is an exact comparison, so 0.01 and 0.0100000001 count as
                // different; unlike ==, NaN.Equals(NaN) is true, so assigning NaN twice notifies
                // only once.
                if ( value.Equals( defaultSettleBandInDegrees ) )
                {
                    return;
                }
                defaultSettleBandInDegrees = value;
                RaisePropertyChanged( nameof( DefaultSettleBandInDegrees ) );
            }
        }

        [DataMember]
        public double DefaultMinimumAssertionTimeInSeconds
        {
            get => defaultMinimumAssertionTimeInSeconds;
            set
            {
                if ( value.Equals( defaultMinimumAssertionTimeInSeconds ) )
                {
                    return;
                }
                defaultMinimumAssertionTimeInSeconds = value;
                RaisePropertyChanged( nameof( DefaultMinimumAssertionTimeInSeconds ) );
            }
        }

        [DataMember]
        public double DefaultSettleTimeoutInSeconds
        {
            get => defaultSettleTimeoutInSeconds;
            set
            {
                if ( value.Equals( defaultSettleTimeoutInSeconds ) )
                {
                    return;
                }
                defaultSettleTimeoutInSeconds = value;
                RaisePropertyChanged( nameof( DefaultSettleTimeoutInSeconds ) );
            }
        }

        /// <summary>
        /// Gets the settings for the Ls346 simulator.
        /// </summary>
        [DataMember]
        public Ls346SimulatorSettings Ls346SimulatorSettings { get; private set; }

        /// <summary>
        ///     Gets the user's curves.
        /// </summary>
        [DataMember]
        public CurveDictionary UserCurves { get; private set; }

        /// <summary>
        ///     Gets or sets the ColdSync json file path.
        /// </summary>
        [DataMember]
        public string ColdSyncConfigurationFilePath { get; set; }

        /// <summary>
        /// Private serialized stores behind the read-only public views; the views hand out these
        /// same instances, so changes made here are seen through them. Keys E to H are created at
        /// construction and every slot lookup assumes they exist.
        /// </summary>
        [DataMember]
        private Dictionary<Ls346Slot , Ls346OptionCardBase> SelectedOptionCardsDictionary { get; set; }

        [DataMember]
        private List<Ls346TemperatureInputSettings> BaseInputSettingsList { get; set; }

        [DataMember]
        private List<Ls346OutputSettings> AvailableOutputSettingsList { get; set; }

        /// <summary>
        /// Handler for forcing the available inputs and outputs.
        /// </summary>
        /// <param name="inputSettings">The input settings for COLDSYNC version of this driver.</param>
        /// <param name="outputSettings">The output settings for COLDSYNC version of this driver.</param>
        public void ForceInputsAndOutputs( List<Ls346TemperatureInputSettings> inputSettings , List<Ls346OutputSettings> outputSettings )
        {
            // Assigns the caller's list references directly, without copying, so later edits to
            // those lists are seen by this object and by the caller alike.
            BaseInputSettingsList = inputSettings;
            AvailableOutputSettingsList = outputSettings;
        }

        /// <inheritdoc />
        public override DeviceSettings Copy()
        {
            // Starts from the base class copy and then overwrites the lists, cards and values
            // below with independent copies.
            var copy = (Ls346Settings)base.Copy();

            void CopyBaseInputSettings()
            {
                // Each input is copied and cast back, so the copy never shares input objects with
                // this instance.
                List<Ls346TemperatureInputSettings> list = new List<Ls346TemperatureInputSettings>( );
                foreach (var inputSetting in BaseInputSettings)
                {
                    list.Add((Ls346TemperatureInputSettings)inputSetting.Copy());
                }
                copy.BaseInputSettingsList = list;
            }

            void CopyOutputSettings()
            {
                var list = new List<Ls346OutputSettings>();
                foreach (var outputSetting in AvailableOutputSettings)
                {
                    list.Add(outputSetting.Copy());
                }
                copy.AvailableOutputSettingsList = list;
            }

            void CopyOptionInputSettings()
            {
                // Only occupied slots are written; for an empty slot the copy keeps whatever its
                // own dictionary already held.
                foreach (var pair in SelectedOptionCards)
                {
                    if (pair.Value != null)
                    {
                        copy.SelectedOptionCardsDictionary[pair.Key] = pair.Value.Copy();
                    }
                }
            }

            CopyBaseInputSettings();
            CopyOutputSettings();
            CopyOptionInputSettings();

            // Curves and simulator settings are copied through their own Copy methods rather than
            // shared by reference.
            copy.UserCurves = UserCurves.Copy();
            copy.Ls346SimulatorSettings = Ls346SimulatorSettings.Copy();
            copy.DefaultInputChannel = DefaultInputChannel;
            copy.DefaultOutputChannel = DefaultOutputChannel;
            copy.ColdSyncConfigurationFilePath = ColdSyncConfigurationFilePath;
            // These go through the property setters, so the copy raises PropertyChanged for any
            // value that differs from its defaults.
            copy.DefaultSettleBandInDegrees = DefaultSettleBandInDegrees;
            copy.DefaultMinimumAssertionTimeInSeconds = DefaultMinimumAssertionTimeInSeconds;
            copy.DefaultSettleTimeoutInSeconds = DefaultSettleTimeoutInSeconds;

            // Copies exactly ten heater ranges into the copy's existing array; Array.Copy throws
            // ArgumentException if either array holds fewer than ten.
            Array.Copy( DefaultOutputHeaterRanges , copy.DefaultOutputHeaterRanges , 10 );

            return copy;
        }

        /// <summary>
        ///     Copies the provided <see cref="Ls346Settings" /> instance to this instance.
        /// </summary>
        /// <param name="ls346Settings">
        ///     The <see cref="Ls346Settings" /> to copy.
        /// </param>
        public void CopyFrom( Ls346Settings ls346Settings )
        {
            // The OptionCardE to OptionCardH setters first build fresh card instances through
            // SetOptionCard, then the dictionary line below replaces them all with copies of the
            // source's cards, so the final cards, including their input settings, come from the
            // source.
            BaseInputSettingsList = ls346Settings.BaseInputSettingsList.Select( inputSetting => (Ls346TemperatureInputSettings)inputSetting.Copy( ) ).ToList( );
            OptionCardE = ls346Settings.OptionCardE;
            OptionCardF = ls346Settings.OptionCardF;
            OptionCardG = ls346Settings.OptionCardG;
            OptionCardH = ls346Settings.OptionCardH;
            // Empty slots stay null through the null-conditional Copy, and occupied slots get
            // independent copies.
            SelectedOptionCardsDictionary = ls346Settings.SelectedOptionCardsDictionary.ToDictionary( pair => pair.Key , pair => pair.Value?.Copy( ) );
            AvailableOutputSettingsList = ls346Settings.AvailableOutputSettingsList.Select( outputSetting => outputSetting.Copy( ) ).ToList( );
            UserCurves = ls346Settings.UserCurves.Copy( );
            Ls346SimulatorSettings = ls346Settings.Ls346SimulatorSettings.Copy();
            DefaultInputChannel = ls346Settings.DefaultInputChannel;
            DefaultOutputChannel = ls346Settings.DefaultOutputChannel;
            DefaultSettleBandInDegrees = ls346Settings.DefaultSettleBandInDegrees;
            DefaultMinimumAssertionTimeInSeconds = ls346Settings.DefaultMinimumAssertionTimeInSeconds;
            DefaultSettleTimeoutInSeconds = ls346Settings.DefaultSettleTimeoutInSeconds;

            // Overwrites this instance's heater array in place, ten elements, with the same length
            // rule as in Copy.
            Array.Copy( ls346Settings.DefaultOutputHeaterRanges , DefaultOutputHeaterRanges , 10 );

            // Raised explicitly because the dictionary swap above and the in-place array copy
            // raise no notifications of their own.
            RaisePropertyChanged( nameof( OptionCardE ) );
            RaisePropertyChanged( nameof( OptionCardF ) );
            RaisePropertyChanged( nameof( OptionCardG ) );
            RaisePropertyChanged( nameof( OptionCardH ) );
            RaisePropertyChanged( nameof( DefaultOutputHeaterRanges ) );
        }

        /// <inheritdoc />
        public override bool Equals( object other )
        {
            // A null argument or an object of another type yields null here and makes the method
            // return false below.
            var otherSettings = other as Ls346Settings;

            bool CheckOptionCardInputSettings( Ls346Slot slot )
            {
                // Both dictionaries are indexed directly, relying on each holding all four slot
                // keys.
                var selectedCard = SelectedOptionCards[slot];
                var otherCard = otherSettings.SelectedOptionCards[slot];

                // Two empty slots count as equal; an empty slot against an occupied one does not,
                // and occupied slots defer to the card's Equals.
                if( selectedCard == null )
                {
                    return otherCard == null;
                }

                return selectedCard.Equals( otherCard );
            }

            if( otherSettings == null )
            {
                return false;
            }

            bool equals = base.Equals( other );

            // SequenceEqual is order-sensitive: the same inputs in a different order compare
            // unequal, and elements are matched with their own Equals.
            equals &= BaseInputSettings.SequenceEqual( otherSettings.BaseInputSettings );
            equals &= CheckOptionCardInputSettings( Ls346Slot.E );
            equals &= CheckOptionCardInputSettings( Ls346Slot.F );
            equals &= CheckOptionCardInputSettings( Ls346Slot.G );
            equals &= CheckOptionCardInputSettings( Ls346Slot.H );
            equals &= AvailableOutputSettings.SequenceEqual( otherSettings.AvailableOutputSettings );

            // Once a mismatch is found the simulator and curve comparisons are skipped; the result
            // is the same, since false combined with &= stays false.
            if (equals)
            {
                equals &= Ls346SimulatorSettings.Equals(otherSettings.Ls346SimulatorSettings);
            }

            if (equals)
            {
                equals &= UserCurves.Equals(otherSettings.UserCurves);
            }

            equals &= MathHelper.AreEqual( DefaultSettleBandInDegrees , otherSettings.DefaultSettleBandInDegrees );
            // The double defaults are compared through MathHelper.AreEqual rather than ==, while
            // the setters above use exact Equals.
            equals &= MathHelper.AreEqual( DefaultMinimumAssertionTimeInSeconds , otherSettings.DefaultMinimumAssertionTimeInSeconds );
            equals &= MathHelper.AreEqual( DefaultSettleTimeoutInSeconds , otherSettings.DefaultSettleTimeoutInSeconds );
            equals &= this.DefaultInputChannel == otherSettings.DefaultInputChannel;
            equals &= this.DefaultOutputChannel == otherSettings.DefaultOutputChannel;
            // All ten heater ranges are compared by index; an array with fewer than ten entries on
            // either side throws IndexOutOfRangeException.
            equals &= DefaultOutputHeaterRanges[ 0 ] == otherSettings.DefaultOutputHeaterRanges[ 0 ];
            equals &= DefaultOutputHeaterRanges[ 1 ] == otherSettings.DefaultOutputHeaterRanges[ 1 ];
            equals &= DefaultOutputHeaterRanges[ 2 ] == otherSettings.DefaultOutputHeaterRanges[ 2 ];
            equals &= DefaultOutputHeaterRanges[ 3 ] == otherSettings.DefaultOutputHeaterRanges[ 3 ];
            equals &= DefaultOutputHeaterRanges[ 4 ] == otherSettings.DefaultOutputHeaterRanges[ 4 ];
            equals &= DefaultOutputHeaterRanges[ 5 ] == otherSettings.DefaultOutputHeaterRanges[ 5 ];
            equals &= DefaultOutputHeaterRanges[ 6 ] == otherSettings.DefaultOutputHeaterRanges[ 6 ];
            equals &= DefaultOutputHeaterRanges[ 7 ] == otherSettings.DefaultOutputHeaterRanges[ 7 ];
            equals &= DefaultOutputHeaterRanges[ 8 ] == otherSettings.DefaultOutputHeaterRanges[ 8 ];
            equals &= DefaultOutputHeaterRanges[ 9 ] == otherSettings.DefaultOutputHeaterRanges[ 9 ];

            return equals;
        }

        /// <inheritdoc />
        public override int GetHashCode( )
        {
            // Only the base hash is used, so instances that differ only in Ls346-specific fields
            // hash alike, which keeps equal instances hashing equal.
            return base.GetHashCode( );
        }

        /// <inheritdoc />
        public override void ShowProperties( IRegionManager regionManager , DeviceSettings deviceSettings )
        {
            // Resolves the product from the Prism container; a null product throws
            // OperationFailedException before the logger is resolved or any view is requested.
            var product = ContainerLocator.Container.Resolve<IProduct>( );
            if( product == null )
            {
                throw new OperationFailedException( "Could not display 346 settings because \"product\" is null." );
            }

            var logger = ContainerLocator.Container.Resolve<ILoggerFacade>( );

            void ShowMeasureLinkProperties( )
            {
                logger.Log( "Show MeasureLINK settings for Ls346 driver" , Category.Info , Priority.None );
                var parameters = new NavigationParameters
                {
                    { "DeviceSettings" , deviceSettings }
                };

                // The deviceSettings argument, not this instance, is passed to the view as the
                // "DeviceSettings" navigation parameter.
                regionManager.RequestNavigate( "DeviceSettingsTabRegion" , "Ls346MeasureLinkSettingsView" , NavigationUtility.Callback , parameters );
            }

            void ShowColdSyncProperties( )
            {
                logger.Log( "Show ColdSync settings for Ls346 driver" , Category.Info , Priority.None );
                var parameters = new NavigationParameters
                {
                    { "DeviceSettings" , deviceSettings }
                };

                // The input view and then the output view are requested into the same region, both
                // carrying the same deviceSettings parameter.
                regionManager.RequestNavigate( "DeviceSettingsTabRegion" , nameof( Views.Ls346DriverInputSettingsView ) , NavigationUtility.Callback , parameters );
                regionManager.RequestNavigate( "DeviceSettingsTabRegion" , nameof( Views.Ls346OutputSettingsView ) , NavigationUtility.Callback , parameters );
            }

            // string.Equals here is an exact, case-sensitive comparison; every other name,
            // including a different casing of MeasureLINK, shows the ColdSync views, and a null
            // ApplicationName throws NullReferenceException.
            if( product.ApplicationName.Equals( MeasureLinkAppName ) )
            {
                ShowMeasureLinkProperties( );
            }
            else
            {
                ShowColdSyncProperties( );
            }
        }

        /// <inheritdoc />
        protected override DeviceSettings CreateNewSettings( )
        {
            // Returns an instance carrying the full constructor defaults: interfaces, simulator
            // replies, lists, slots and settle values.
            return new Ls346Settings( );
        }

        /// <inheritdoc />
        protected override ValidationResult Validate( )
        {
            // After deserialization the constructor has not run, so the validator is created here
            // on first use.
            if( validator == null )
            {
                validator = new Ls346SettingsValidator( );
            }

            return validator.Validate( this );
        }

        private void InitializeDefaultSettings( )
        {
            List<Ls346TemperatureInputSettings> CreateDefaultInputSettings()
            {
                // Relies on enum numeric order: every Ls346InputChannel below E1 is kept, then
                // None is removed, and each remaining channel gets one settings object.
                var channels = Enum.GetValues(typeof(Ls346InputChannel)).Cast<Ls346InputChannel>()
                    .Where(channel => channel < Ls346InputChannel.E1).ToList();

                channels.Remove(Ls346InputChannel.None);

                // Create a settings instance for each input channel
                var settingsList = new List<Ls346TemperatureInputSettings>(10);
                // The capacity of 10 is only an initial size hint; the list holds as many entries
                // as channels were selected.
                settingsList.AddRange(channels.Select(channel => new Ls346TemperatureInputSettings(channel)));
                return settingsList;
            }

            List<Ls346OutputSettings> CreateDefaultOutputSettings()
            {
                // One output settings object is made for each declared Ls346OutputChannel value,
                // in the value order returned by Enum.GetValues.
                var outputChannels = Enum.GetValues(typeof(Ls346OutputChannel)).Cast<Ls346OutputChannel>().ToList();

                var settings = new List<Ls346OutputSettings>(10);
                foreach (var outputChannel in outputChannels)
                {
                    settings.Add(new Ls346OutputSettings(outputChannel));
                }

                return settings;
            }

            // Simulator settings are created before the lists so that every DataMember reference
            // is non-null on a newly built instance.
            Ls346SimulatorSettings = new Ls346SimulatorSettings();

            BaseInputSettingsList = CreateDefaultInputSettings( );
            AvailableOutputSettingsList = CreateDefaultOutputSettings( );

            // All four slot keys start present with null meaning empty, which GetOptionCard
            // reports as None and SetOptionCard treats as having no current card.
            SelectedOptionCardsDictionary = new Dictionary<Ls346Slot , Ls346OptionCardBase>( )
                    {
                        { Ls346Slot.E , null },
                        { Ls346Slot.F , null },
                        { Ls346Slot.G , null },
                        { Ls346Slot.H , null }
                    };

            // Exactly ten entries, indexes 0 to 3 High, 4 to 7 LowOrOn and 8 to 9 High; Copy,
            // CopyFrom and Equals all assume this length of ten.
            DefaultOutputHeaterRanges = new[]
                                        {
                                            Ls346HeaterRange.High ,
                                            Ls346HeaterRange.High ,
                                            Ls346HeaterRange.High ,
                                            Ls346HeaterRange.High ,
                                            Ls346HeaterRange.LowOrOn ,
                                            Ls346HeaterRange.LowOrOn ,
                                            Ls346HeaterRange.LowOrOn ,
                                            Ls346HeaterRange.LowOrOn ,
                                            Ls346HeaterRange.High ,
                                            Ls346HeaterRange.High
                                        };
            // Set through the property setters, so each raises PropertyChanged because it differs
            // from the field's initial zero.
            DefaultSettleBandInDegrees = 0.01;
            DefaultMinimumAssertionTimeInSeconds = 3.0;
            DefaultSettleTimeoutInSeconds = 7200.0;
            // The default input is stored as channel A's description string, not as the enum value
            // itself.
            DefaultInputChannel = Ls346InputChannel.A.GetDescription( );
            DefaultOutputChannel = 1;
        }

        /// <summary>
        /// Builds the GPIB, serial and TCP/IP settings plus native wrappers for serial and TCP/IP,
        /// registers them, selects the simulator and fills in its canned replies.
        /// </summary>
        private void InitializeCommunicationInterfaces( )
        {
            CommunicationLoggerName = "Ls346CommunicationLogger";
            const int defaultBoard = 0;
            const int defaultGpibAddress = 12;
            const string defaultSerialPort = "ASRL2";
            const string defaultIpAddress = "192.168.0.12";
            const int defaultTcpIpPort = 7777;  
            // Byte 10 is the ASCII line feed, which is also how the simulated identification reply
            // ends.
            const byte defaultLineTermination = 10;
            const int baudRate = 921600;
            const short dataBits = 8;

            // GPIB settings get no termination character, and the user is kept from changing
            // termination settings.
            var gpibSettings = new GpibSettings
            {
                Board = defaultBoard ,
                Address = defaultGpibAddress ,
                DisableTerminationSettingsChanges = true ,
                RecoveryTimeInMilliseconds = 10 ,
                CommunicationLoggerName = CommunicationLoggerName
            };

            // default(SerialStopBitsMode) is that enum's zero-valued member; serial and
            // termination settings are locked against user changes.
            var serialSettings = new SerialSettings
            {
                Port = defaultSerialPort ,
                BaudRate = baudRate ,
                DataBits = dataBits ,
                StopBits = default( Ivi.Visa.SerialStopBitsMode ) ,
                Parity = Ivi.Visa.SerialParity.None ,
                TerminationCharacter = defaultLineTermination ,
                TerminationCharacterEnabled = true ,
                TimeoutInMilliseconds = 10000 ,
                DisableSerialSettingsChanges = true ,
                DisableTerminationSettingsChanges = true ,
                RecoveryTimeInMilliseconds = 10 ,
                CommunicationLoggerName = CommunicationLoggerName
            };

            var tcpIpSettings = new TcpipSocketSettings
            {
                Board = defaultBoard ,
                IpAddress = defaultIpAddress ,
                Port = defaultTcpIpPort ,
                TerminationCharacter = defaultLineTermination ,
                TerminationCharacterEnabled = true ,
                TimeoutInMilliseconds = 5000 ,
                DisableTerminationSettingsChanges = true ,
                RecoveryTimeInMilliseconds = 10 ,
                CommunicationLoggerName = CommunicationLoggerName
            };

            // The native wrappers are built from the same serial and TCP/IP settings objects that
            // are also registered on their own below.
            var nativeSerialSettings = new NativeSerialSettings( serialSettings );
            var nativeTcpIpSocketSettings = new NativeTcpipSocketSettings( tcpIpSettings );

            // Five interfaces are added in a fixed order: the two native wrappers first, then
            // serial, TCP/IP and GPIB.
            SupportedInterfaces.Add( nativeSerialSettings );
            SupportedInterfaces.Add( nativeTcpIpSocketSettings );
            SupportedInterfaces.Add( serialSettings );
            SupportedInterfaces.Add( tcpIpSettings );
            SupportedInterfaces.Add( gpibSettings );
            // The simulator is selected by name as the starting interface.
            CurrentInterface = "Simulator";

            // Set after CurrentInterface is assigned, so it applies to whatever settings
            // CurrentInterfaceSettings returns for the selected simulator.
            CurrentInterfaceSettings.RecoveryTimeInMilliseconds = 10;

            SetupSimulator( );
        }

        private void SetupSimulator( )
        {
            // The cast requires the first Interfaces entry to be SimulatorSettings and throws
            // InvalidCastException otherwise; the identification reply begins with the
            // InstrumentSignature set in the constructor, and the status queries all answer "0".
            var simulatorSettings = (SimulatorSettings) Interfaces[ 0 ];
            simulatorSettings.SimulatedCommands = new Dictionary<string , string>
                                                  {
                                                      { "*IDN?" , "LSCI,MODEL346,3460000/3000,1.0\n" } ,
                                                      { "*STB?" , "0" } ,
                                                      { "*ESR?" , "0" } ,
                                                      { "STAT:OPER:COND?" , "0" } ,
                                                      { "STAT:OPER:EVEN?" , "0" }
                                                  };
        }

        /// <summary>
        /// Example: slot E empty and None requested returns false; slot E holding a Scanner card
        /// and Scanner requested returns false; any other request puts a new instance from
        /// InitializeOptionCardClass in the slot, dropping the old card and its input settings.
        /// </summary>
        private bool SetOptionCard( Ls346Slot slot , Ls346OptionCard card )
        {
            var currentOptionCard = SelectedOptionCards[slot];
            if ( card == Ls346OptionCard.None && currentOptionCard == null )
            {
                return false;
            }

            if ( currentOptionCard != null && card == currentOptionCard.OptionCard )
            {
                return false;
            }

            SelectedOptionCardsDictionary[slot] = card.InitializeOptionCardClass( slot );
            // Reports a change of the whole card collection; the slot's OptionCardX notification
            // is left to the caller.
            RaisePropertyChanged( nameof( SelectedOptionCards ) );
            return true;
        }

        private Ls346OptionCard GetOptionCard( Ls346Slot slot )
        {
            // Indexes the dictionary directly, so a missing slot key throws KeyNotFoundException
            // instead of reading as None.
            var card = SelectedOptionCardsDictionary[slot];
            return card?.OptionCard ?? Ls346OptionCard.None;
        }

        /// <summary>
        /// DataContract deserialization does not run the constructor, so both lists are seeded
        /// empty before members are read; if the stream lacks them they stay empty instead of null.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing( StreamingContext context )
        {
            BaseInputSettingsList = new List<Ls346TemperatureInputSettings>( );
            AvailableOutputSettingsList = new List<Ls346OutputSettings>( );
        }

        /// <summary>
        /// Changes the live object while saving: any level sense or motor control card is reset to
        /// None through SetOptionCard, which raises a SelectedOptionCards notification, and the
        /// ToList snapshot prevents the InvalidOperationException a Dictionary throws when it is
        /// assigned into during enumeration.
        /// </summary>
        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            // Ensure that if the level sense or motor control card is shown, we are set to "do not use".
            foreach (var keyValuePair in SelectedOptionCardsDictionary
                         .ToList() // So that we enumerate a copy of the dictionary, not the dictionary itself.
                         .Where(keyValuePair => keyValuePair.Value != null)
                         .Where(keyValuePair => keyValuePair.Value.OptionCard == Ls346OptionCard.LevelSense
                                                || keyValuePair.Value.OptionCard == Ls346OptionCard.MotorControl))
            {
                // Don't call the set option card on the dictionary item because this 
                // function has that logic.
                SetOptionCard(keyValuePair.Key, Ls346OptionCard.None);
            }
        }
    }
}
