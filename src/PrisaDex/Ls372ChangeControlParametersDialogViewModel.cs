/*
 * Backs the control-parameter dialog with editable copies of the setpoint temperature, ramping
 * flag and ramp rate taken from an Ls372ControlParameters. Every setter that changes a value
 * revalidates through the FluentValidation validator and asks OkCommand to re-query CanOk, so OK
 * is enabled only while HasErrors is false. OK and Cancel only set DialogResult; the dialog's
 * code-behind listens for that property change and closes itself with the value.
 */
using System.Linq.Expressions;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Models;
using Prism.Commands;

namespace PrisaDex
{
    public class Ls372ChangeControlParametersDialogViewModel : ModelBase
    {
        private const string TitleText = "Temperature Control Parameters";

        
        //
        // Member Variables
        //

        private readonly Ls372ChangeControlParametersDialogViewModelValidator validator;
        private readonly string associatedInputTitle;
        private bool? dialogResult;
        

        //
        // Constructor
        //

        public Ls372ChangeControlParametersDialogViewModel(string associatedInputTitle, Ls372ControlParameters parameters)
        {
            this.associatedInputTitle = associatedInputTitle;

            // Must exist before InitializeValues, because the property setters it calls run
            // ValidateModel, which validates through this field.
            validator = new Ls372ChangeControlParametersDialogViewModelValidator();

            InitializeValues(parameters);

            // The commands are created after initialization, so OkCommand is still null while the
            // initial values are assigned; the setters' null-conditional calls rely on that.
            OkCommand = new DelegateCommand(Ok, CanOk);
            CancelCommand = new DelegateCommand(Cancel);
        }


        //
        // Public Commands
        //

        public DelegateCommand OkCommand { get; }
        public DelegateCommand CancelCommand { get; }


        //
        // Public Interface
        //

        public string Title => $"{TitleText} ({associatedInputTitle})";

        /// <summary>
        /// Setting this raises PropertyChanged, which the dialog turns into its own DialogResult;
        /// true means OK and false means Cancel.
        /// </summary>
        public bool? DialogResult
        {
            get => dialogResult;
            set => SetProperty(ref dialogResult, value);
        }


        //
        // Manual "smart" properties
        //

        private Temperature setpointTemperature ;
        public Temperature SetpointTemperature
        {
            get => setpointTemperature;
            set
            {
                // Revalidation and the OK refresh run only when SetProperty reports a changed
                // value.
                if (SetProperty(ref setpointTemperature, value))
                {
                    ValidateModel();
                    OkCommand?.RaiseCanExecuteChanged();
                }
            }
        }

        private bool setpointRampingEnabled;
        public bool SetpointRampingEnabled
        {
            get => setpointRampingEnabled;
            set
            {
                if (SetProperty(ref setpointRampingEnabled, value))
                {
                    ValidateModel();
                    OkCommand?.RaiseCanExecuteChanged();
                }
            }
        }

        private Temperature setpointRampRateInKPerMinute;
        public Temperature SetpointRampRateInKPerMinute
        {
            get => setpointRampRateInKPerMinute;
            set
            {
                if (SetProperty(ref setpointRampRateInKPerMinute, value))
                {
                    ValidateModel();
                    OkCommand?.RaiseCanExecuteChanged();
                }
            }
        }


        //
        // Overridden methods
        //

        protected override FluentValidation.Results.ValidationResult Validate()
        {
            return validator.Validate(this);
        }


        //
        // Internal methods
        //

        private void InitializeValues(Ls372ControlParameters parameters)
        {
            SetpointTemperature = parameters.SetpointTemperature;
            SetpointRampingEnabled = parameters.SetpointRampingEnabled;
            SetpointRampRateInKPerMinute = parameters.SetpointRampRateInKPerMinute;

            // Runs once more after all three assignments, since a setter given a value equal to
            // the current one skips validation.
            ValidateModel();
        }

        private void Ok()
        {
            DialogResult = true;
        }

        private bool CanOk()
        {
            return HasErrors == false;
        }

        private void Cancel()
        {
            DialogResult = false;
        }
    }
}
