/*
 * Loads the XAML, then sets the given option card ribbon settings view model as DataContext for
 * its bindings.
 */
using System.Windows.Controls;
using PrisaDex.Zenneria.ViewModels;

namespace PrisaDex.Zenneria.Views
{
  public partial class Ls346OptionCardRibbonSettingsView : UserControl
  {
    public Ls346OptionCardRibbonSettingsView(Ls346OptionCardRibbonSettingsViewModel viewModel)
    {
      this.InitializeComponent();
      this.DataContext = viewModel;
    }
  }
}
