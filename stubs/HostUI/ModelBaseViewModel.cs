// Stand-in for the host SDK (PrisaDex.MLInfrastructure.ViewModels, .MvvmUI, .Prism): the view-model base that wraps a model,
// written from this repo's callers. The model's validation errors are forwarded for real (HasErrors, DisplayErrors, GetErrors, ErrorsChanged).
using System.Collections;
using System.ComponentModel;
using FluentValidation.Results;
using PrisaDex.MLInfrastructure.Models;
using Prism.Mvvm;

namespace PrisaDex.MLInfrastructure.ViewModels
{
    /// <summary>A view model over one <see cref="ModelBase"/>: exposes it as <see cref="Model"/> and forwards its errors.</summary>
    public abstract class ModelBaseViewModel<T> : BindableBase, INotifyDataErrorInfo where T : ModelBase
    {
        private T model;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public T Model
        {
            get => model;
            set
            {
                if (ReferenceEquals(model, value))
                {
                    return;
                }

                if (model != null)
                {
                    model.ErrorsChanged -= Model_ErrorsChanged;
                    model.PropertyChanged -= Model_ErrorPropertyChanged;
                }

                model = value;

                if (model != null)
                {
                    model.ErrorsChanged += Model_ErrorsChanged;
                    model.PropertyChanged += Model_ErrorPropertyChanged;
                }

                HandleSetModel();
                RaisePropertyChanged(nameof(Model));
                RaisePropertyChanged(nameof(HasErrors));
                RaisePropertyChanged(nameof(DisplayErrors));
            }
        }

        public bool HasErrors => model != null && model.HasErrors;

        /// <summary>The model's failures of its last validation.</summary>
        public IReadOnlyList<ValidationFailure> DisplayErrors => model?.DisplayErrors ?? Array.Empty<ValidationFailure>();

        public IEnumerable GetErrors(string propertyName)
        {
            return model?.GetErrors(propertyName) ?? Array.Empty<string>();
        }

        /// <summary>Called after <see cref="Model"/> has been replaced.</summary>
        protected virtual void HandleSetModel()
        {
        }

        private void Model_ErrorsChanged(object sender, DataErrorsChangedEventArgs e)
        {
            ErrorsChanged?.Invoke(this, e);
        }

        private void Model_ErrorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ModelBase.HasErrors) || e.PropertyName == nameof(ModelBase.DisplayErrors))
            {
                RaisePropertyChanged(e.PropertyName);
            }
        }
    }
}

// The callers import these namespaces without naming a type from them; one empty type each keeps the namespace in existence.
namespace PrisaDex.MLInfrastructure.MvvmUI
{
    public static class NamespaceAnchor
    {
    }
}

namespace PrisaDex.MLInfrastructure.Prism
{
    public static class NamespaceAnchor
    {
    }
}
