/*
 * Holds an editable copy of a heater control setup: setpoint temperature, heater range, PID gain,
 * integral and derivative, and optional setpoint ramping. The values are read from an
 * Ls346ControlParameters, and the outcome is reported through DialogResult as true for Ok or false
 * for Cancel. Each validated setter routes through SetPropertyAndValidateAllProperties, which
 * reruns every FluentValidation rule against the whole view model and refreshes OkCommand, so Ok
 * is enabled only while HasErrors is false. When the user's preferred temperature digits change,
 * change notifications are raised for the digit count and the ramp rate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using FluentValidation;
using FluentValidation.Results;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Models;
using PrisaDex.Zenneria.Enums;
using MCSPlatformCommon.Interfaces;
using Prism.Commands;

namespace PrisaDex.Zenneria.ViewModels
{
    public class Ls346ChangeControlParametersDialogViewModelValidator :
        FluentValidator<Ls346ChangeControlParametersDialogViewModel>
    {
        public Ls346ChangeControlParametersDialogViewModelValidator()
        {
            // The ramp rule applies only while ramping is enabled, so a ramp rate of -1 passes
            // validation when EnableSetPointRamping is false and fails once it is switched on.
            When(vm => vm.EnableSetPointRamping, () =>
                     RuleFor(vm => vm.RampRateInDegreesPerMinute).Must(rampRate => rampRate >= 0)
                                                                 .WithMessage("Ramp rate must be greater than or equal to zero"));

            // In FluentValidation, NotEmpty fails when the value is null or equal to its type's
            // default value.
            RuleFor(vm => vm.SetPointTemperature)
                    .NotEmpty()
                    .WithMessage("Setpoint is a required value");

            // Zero passes the check, and a NaN gain fails because any comparison with NaN is
            // false.
            RuleFor(vm => vm.Gain).Must(gain => gain >= 0)
                                  .WithMessage("The PID gain parameter is greater than or equal to zero");

            RuleFor(vm => vm.Integral).Must(integral => integral >= 0)
                                      .WithMessage("The PID integral parameter is greater than or equal to zero");

            RuleFor(vm => vm.Derivative).Must(derivative => derivative >= 0)
                                        .WithMessage("The PID derivative parameter is greater than or equal to zero");
        }
    }

    public sealed class Ls346ChangeControlParametersDialogViewModel : ModelBase
    {
        #region Constructors

        private const string TitleText = "Temperature Control Parameters";

        private readonly Ls346ChangeControlParametersDialogViewModelValidator validator;

        private readonly string associatedInputTitle;

        private readonly IUserPreferences userPreferences;

        /// <summary>
        /// The parameters object is only read here; edits made in the dialog stay on this view
        /// model.
        /// </summary>
        public Ls346ChangeControlParametersDialogViewModel(string associatedInputTitle, IUserPreferences userPreferences, Ls346ControlParameters parameters)
        {
            this.associatedInputTitle = associatedInputTitle;
            AvailableHeaterRanges = new List<KeyValuePair<string, Enum>>
                                    {
                                        new KeyValuePair<string, Enum>("Off", Ls346HeaterRange.Off),
                                        new KeyValuePair<string, Enum>("High", Ls346HeaterRange.High),
                                        new KeyValuePair<string, Enum>("Low", Ls346HeaterRange.LowOrOn)
                                    };

            validator = new Ls346ChangeControlParametersDialogViewModelValidator();

            // These assignments run the validating setters before OkCommand exists, which is why
            // the setter helper uses a null-conditional call on OkCommand.
            SetPointTemperature = parameters.SetPointTemperature;
            SelectedHeaterRange = parameters.HeaterRange;
            Gain = parameters.Gain;
            Integral = parameters.Integral;
            Derivative = parameters.Derivative;
            EnableSetPointRamping = parameters.EnableSetPointRamping;
            RampRateInDegreesPerMinute = parameters.RampRateInDegreesPerMinute;

            // Validation runs once more after all fields are set, because a setter skips
            // validation when SetProperty reports no change, for example a Gain of 0 on a freshly
            // zeroed field.
            ValidateModel();
            
            // The commands are created after the first validation, so CanOk sees the initial error
            // state as soon as the view queries it.
            OkCommand = new DelegateCommand(Ok, CanOk);
            CancelCommand = new DelegateCommand(Cancel);

            this.userPreferences = userPreferences;
            Utilities.AddWeakPropertyChangedHandler(this.userPreferences, UserPreferences_PropertyChanged);
        }

        #endregion

        #region Properties

        public DelegateCommand OkCommand { get; }

        public DelegateCommand CancelCommand { get; }

        public string Title => "Temperature Control Parameters (" + associatedInputTitle + ")";

        public int PreferredTemperatureDigits => userPreferences.PreferredTemperatureDigits;

        public Temperature SetPointTemperature
        {
            get => setPointTemperature;
            set => SetPropertyAndValidateAllProperties(ref setPointTemperature, value);
        }

        public double Gain
        {
            get => gain;
            set => SetPropertyAndValidateAllProperties(ref gain, value);
        }

        public double Integral
        {
            get => integral;
            set => SetPropertyAndValidateAllProperties(ref integral, value);
        }

        public double Derivative
        {
            get => derivative;
            set => SetPropertyAndValidateAllProperties(ref derivative, value);
        }

        /// <summary>
        /// DialogResult stays null until Ok or Cancel sets it to true or false.
        /// </summary>
        public bool? DialogResult
        {
            get => dialogResult;
            set => SetProperty(ref dialogResult, value);
        }

        public List<KeyValuePair<string, Enum>> AvailableHeaterRanges { get; set; }

        /// <summary>
        /// This setter uses plain SetProperty, so a heater range change neither revalidates nor
        /// refreshes OkCommand.
        /// </summary>
        public Ls346HeaterRange SelectedHeaterRange
        {
            get => selectedHeaterRange;
            set => SetProperty(ref selectedHeaterRange, value);
        }

        /// <summary>
        /// This property revalidates the whole model because the ramp-rate rule depends on it:
        /// turning ramping on with a rate of -2 adds an error and disables Ok.
        /// </summary>
        public bool EnableSetPointRamping
        {
            get => enableSetPointRamping;
            set => SetPropertyAndValidateAllProperties(ref enableSetPointRamping, value);
        }

        public double RampRateInDegreesPerMinute
        {
            get => rampRateInDegreesPerMinute;
            set => SetPropertyAndValidateAllProperties(ref rampRateInDegreesPerMinute, value);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Supplies the validation result for the whole view model by running the validator built
        /// in the constructor against the current property values.
        /// </summary>
        protected override ValidationResult Validate()
        {
            return validator.Validate(this);
        }

        /// <summary>
        /// CallerMemberName fills propertyName with the calling property's name. The full model is
        /// validated rather than one property because the ramp rule couples two properties.
        /// </summary>
        private void SetPropertyAndValidateAllProperties<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (!SetProperty(ref storage, value, propertyName))
                return;

            ValidateModel();
            // Ok's enabled state depends on HasErrors, which the validation above may have
            // changed.
            OkCommand?.RaiseCanExecuteChanged();
        }

        private void Ok()
        {
            DialogResult = true;
        }

        private bool CanOk()
        {
            return !HasErrors;
        }
        
        private void Cancel()
        {
            DialogResult = false;
        }

        #endregion

        #region Fields

        private System.Nullable<bool> dialogResult;
        private Temperature setPointTemperature;
        private double gain;
        private double integral;
        private double derivative;
        private double rampRateInDegreesPerMinute;
        private bool enableSetPointRamping;
        private Ls346HeaterRange selectedHeaterRange;

        #endregion

        /// <summary>
        /// Only a PreferredTemperatureDigits change is forwarded; it also raises a change for
        /// RampRateInDegreesPerMinute so that value's binding is refreshed.
        /// </summary>
        private void UserPreferences_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(IUserPreferences.PreferredTemperatureDigits)))
            {
                RaisePropertyChanged(nameof(PreferredTemperatureDigits));
                RaisePropertyChanged(nameof(RampRateInDegreesPerMinute));
            }
        }
    }
}
