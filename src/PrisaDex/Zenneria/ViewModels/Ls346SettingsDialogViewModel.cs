/*
 * Hosts any UserControl in a generic OK/Cancel dialog with a fixed title and size. OK and Cancel
 * only set DialogResult, which raises a change notification. Whether OK can execute follows the
 * errors of the hosted view's DataContext when it implements INotifyDataErrorInfo.
 */
namespace PrisaDex.Zenneria.ViewModels
{
	using System.ComponentModel;
	using System.Windows.Controls;

	using MLInfrastructure.Models;

	using Prism.Commands;

	public class Ls346SettingsDialogViewModel : ModelBase
    {
        private bool? dialogResult;

        public Ls346SettingsDialogViewModel(UserControl view, string dialogTitle, double dialogHeight, double dialogWidth)
        {
            View = view;
            Title = dialogTitle;
            OkCommand = new DelegateCommand(Ok, CanOk);
            CancelCommand = new DelegateCommand(Cancel);
            DialogWidth = dialogWidth;
            DialogHeight = dialogHeight;

            // The DataContext is read once, here, so it must be set on the view before this
            // constructor runs; a DataContext assigned later is never subscribed.
            if (EmbeddedViewModel != null)
            {
                // Each time the hosted view model's errors change, OK's availability is
                // re-evaluated.
                EmbeddedViewModel.ErrorsChanged += (sender, args) => { OkCommand.RaiseCanExecuteChanged(); };
            }
        }

        public string Title { get; }

        public UserControl View { get; }

        public DelegateCommand OkCommand { get; }

        public DelegateCommand CancelCommand { get; }

        public bool? DialogResult
        {
            get { return dialogResult; }
            set { SetProperty(ref dialogResult, value); }
        }

        public double DialogWidth { get; }

        public double DialogHeight { get; }

        private INotifyDataErrorInfo EmbeddedViewModel => View.DataContext as INotifyDataErrorInfo;

        protected override FluentValidation.Results.ValidationResult Validate()
        {
            // Returns a result with no failures.
            return new FluentValidation.Results.ValidationResult();
        }

        /// <summary>
        /// The lifted ! yields null when there is no hosted error source, and ?? then falls back to
        /// this object's own HasErrors. Otherwise OK is enabled exactly when the hosted view model
        /// has no errors.
        /// </summary>
        private bool CanOk() => !EmbeddedViewModel?.HasErrors ?? !HasErrors;

        private void Ok() => DialogResult = true; 

        private void Cancel() => DialogResult = false; 
    }
}
