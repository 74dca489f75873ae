/*
 * Window bound to its view model. When PropertyChanged is raised for DialogResult, the value is
 * copied to Window.DialogResult, which in WPF closes a window opened with ShowDialog.
 */
using System.Windows;
using PrisaDex.Zenneria.ViewModels;

namespace PrisaDex.Zenneria.Views
{
  public partial class Ls346SettingsDialog : Window
  {
    public Ls346SettingsDialog(Ls346SettingsDialogViewModel viewModel)
    {
      this.InitializeComponent();
      this.DataContext = viewModel;
      viewModel.PropertyChanged += (sender, e) =>
      {
        if (e.PropertyName == nameof(viewModel.DialogResult))
          this.DialogResult = viewModel.DialogResult;
      };
    }
  }
}
