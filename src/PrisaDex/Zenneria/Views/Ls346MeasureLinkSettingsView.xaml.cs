/*
 * Loads the markup and binds the supplied settings view model as the DataContext.
 */
using System.Windows.Controls;
using PrisaDex.Zenneria.ViewModels;

namespace PrisaDex.Zenneria.Views
{
  public partial class Ls346MeasureLinkSettingsView : UserControl
  {
    public Ls346MeasureLinkSettingsView(Ls346MeasureLinkSettingsViewModel viewModel)
    {
      this.InitializeComponent();
      this.DataContext = viewModel;
    }
  }
}
