/*
 * Loads the XAML first, then sets the given input settings view model as DataContext so the
 * bindings resolve against it.
 */
using System.Windows.Controls;
using PrisaDex.Zenneria.ViewModels;

namespace PrisaDex.Zenneria.Views
{
  public partial class Ls346DriverInputSettingsView : UserControl
  {
    public Ls346DriverInputSettingsView(Ls346DriverInputSettingsViewModel viewModel)
    {
      this.InitializeComponent();
      this.DataContext = viewModel;
    }
  }
}
