/*
 * Binds the control-parameter view model to the window and copies its DialogResult onto the window
 * whenever that property changes. In WPF, setting DialogResult closes a window that was shown as a
 * dialog.
 */
using System;
using System.Windows;
using PrisaDex.Zenneria.ViewModels;

namespace PrisaDex.Zenneria.Views
{
  public partial class Ls346ChangeControlParametersDialog : Window
  {
    public Ls346ChangeControlParametersDialog(Ls346ChangeControlParametersDialogViewModel viewModel)
    {
      this.InitializeComponent();
      this.DataContext = viewModel;
      viewModel.PropertyChanged += (sender, e) =>
      {
        if (e.PropertyName == nameof(viewModel.DialogResult))
          this.DialogResult = viewModel.DialogResult;
      };
    }

    /// <summary>
    /// Each GotFocus handler selects the whole text of its field, so typing replaces the value.
    /// </summary>
    private void Gain_OnGotFocus(object sender, RoutedEventArgs e)
    {
      this.Gain.TextBox.SelectAll();
    }

    private void Integral_OnGotFocus(object sender, RoutedEventArgs e)
    {
      this.Integral.TextBox.SelectAll();
    }

    private void Derivative_OnGotFocus(object sender, RoutedEventArgs e)
    {
      this.Derivative.TextBox.SelectAll();
    }

    private void RampRate_OnGotFocus(object sender, RoutedEventArgs e)
    {
      this.RampRate.TextBox.SelectAll();
    }

    private void SetPointTemperature_OnGotFocus(object sender, RoutedEventArgs e)
    {
      this.SetPointTemperature.TemperatureTextBox.SelectAll();
    }

    /// <summary>
    /// Every activation moves focus to the set-point field.
    /// </summary>
    private void Window_Activated(object sender, EventArgs e)
    {
      this.SetPointTemperature.TemperatureTextBox.Focus();
    }
  }
}
