// Stand-in for the host SDK (PrisaDex.MLInfrastructure.Models.ModelBase): a bindable model validated through FluentValidation,
// written from this repo's callers.
using System.Collections;
using System.ComponentModel;
using FluentValidation.Results;
using Prism.Mvvm;

namespace PrisaDex.MLInfrastructure.Models
{
    public abstract class ModelBase : BindableBase, INotifyDataErrorInfo
    {
        private Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>();

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public virtual bool HasErrors => errors.Count > 0;

        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return errors.Values.SelectMany(messages => messages).ToList();
            }

            return errors.TryGetValue(propertyName, out var messages) ? messages : new List<string>();
        }

        /// <summary>Runs <see cref="Validate"/> and publishes its failures per property.</summary>
        public void ValidateModel()
        {
            var result = Validate() ?? new ValidationResult();
            var newErrors = result.Errors
                .GroupBy(failure => failure.PropertyName ?? string.Empty)
                .ToDictionary(group => group.Key, group => group.Select(failure => failure.ErrorMessage).ToList());
            var changed = errors.Keys.Union(newErrors.Keys).ToList();
            var hadErrors = HasErrors;
            errors = newErrors;
            foreach (var propertyName in changed)
            {
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            }

            if (hadErrors != HasErrors || changed.Count > 0)
            {
                RaisePropertyChanged(nameof(HasErrors));
            }
        }

        protected abstract ValidationResult Validate();
    }
}
