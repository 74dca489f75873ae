using System;
using System.ComponentModel;
using System.Windows;
using PrisaDex.Enums;
using PrisaDex.MLInfrastructure;


namespace PrisaDex
{
    public partial class Ls372ChangeControlParametersDialog
    {
        //
        // Constructor
        //

        public Ls372ChangeControlParametersDialog(Ls372ChangeControlParametersDialogViewModel viewModel)
        {
            // DataContext is set after InitializeComponent, so the XAML bindings resolve against
            // the view model.
            InitializeComponent();
            DataContext = viewModel;
            // Listening here lets the view model close the dialog without holding a reference to
            // the window.
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        
        //
        // Internal methods.
        //

        private void Ls372ChangeControlParametersDialog_OnActivated(object sender, EventArgs e)
        {
            // Set the default focus to set point value portion of the temperature entry user control.
            SetPointTemperature.TemperatureTextBox.Focus();
        }

        /// <summary>
        /// Selecting all text on focus means typing replaces the whole value rather than inserting
        /// into it.
        /// </summary>
        private void SetPointTemperature_OnGotFocus(object sender, RoutedEventArgs e)
        {
            SetPointTemperature.TemperatureTextBox.SelectAll();
        }

        private void RampRate_OnGotFocus(object sender, RoutedEventArgs e)
        {
            RampRate.TemperatureTextBox.SelectAll();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // OK and Cancel set the view model's DialogResult: it closes the dialog with that result.
            if (e.PropertyName == nameof(Ls372ChangeControlParametersDialogViewModel.DialogResult))
            {
                DialogResult = ((Ls372ChangeControlParametersDialogViewModel)sender).DialogResult;
            }
        }
    }
}
