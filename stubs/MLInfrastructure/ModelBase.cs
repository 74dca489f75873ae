// Stand-in for the host SDK (PrisaDex.MLInfrastructure.Models.ModelBase): a bindable model validated through FluentValidation,
// written from this repo's callers.
using System.Collections;
using System.ComponentModel;
using FluentValidation.Results;
using Prism.Mvvm;

namespace PrisaDex.MLInfrastructure.Models
{
    // A data contract, so that the [DataMember]s of the models that derive from it are read and written (the serializers run
    // no constructor or initializer: the state below is made on first use).
    [System.Runtime.Serialization.DataContract]
    public abstract class ModelBase : BindableBase, INotifyDataErrorInfo
    {
        private Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>();
        private List<ModelBase> childModels;
        private IReadOnlyList<ValidationFailure> displayErrors = new List<ValidationFailure>();

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public virtual bool HasErrors => Errors.Count > 0 || ChildModels.Any(child => child.HasErrors);

        /// <summary>Models validated with this one, whose errors count as this one's.</summary>
        protected List<ModelBase> ChildModels => childModels ??= new List<ModelBase>();

        private Dictionary<string, List<string>> Errors => errors ??= new Dictionary<string, List<string>>();

        /// <summary>The failures of the last validation, in the validator's order.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public IReadOnlyList<ValidationFailure> DisplayErrors
        {
            get => displayErrors ??= new List<ValidationFailure>();
            private set => displayErrors = value;
        }

        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return Errors.Values.SelectMany(messages => messages).ToList();
            }

            return Errors.TryGetValue(propertyName, out var messages) ? messages : new List<string>();
        }

        /// <summary>Runs <see cref="Validate"/> and publishes its failures per property.</summary>
        public void ValidateModel()
        {
            foreach (var child in ChildModels)
            {
                child.ValidateModel();
            }

            var result = Validate() ?? new ValidationResult();
            var newErrors = result.Errors
                .GroupBy(failure => failure.PropertyName ?? string.Empty)
                .ToDictionary(group => group.Key, group => group.Select(failure => failure.ErrorMessage).ToList());
            var changed = Errors.Keys.Union(newErrors.Keys).ToList();
            var hadErrors = HasErrors;
            errors = newErrors;
            DisplayErrors = result.Errors.ToList();
            foreach (var propertyName in changed)
            {
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            }

            if (hadErrors != HasErrors || changed.Count > 0)
            {
                RaisePropertyChanged(nameof(HasErrors));
                RaisePropertyChanged(nameof(DisplayErrors));
            }
        }

        protected abstract ValidationResult Validate();
    }
}
