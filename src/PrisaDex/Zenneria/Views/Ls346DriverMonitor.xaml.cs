/*
 * Loads the XAML, then sets the injected monitor view model as DataContext for its bindings.
 */
using System.Windows.Controls;
using PrisaDex.Zenneria.ViewModels;

namespace PrisaDex.Zenneria.Views
{
  public partial class Ls346DriverMonitor : UserControl
  {
    public Ls346DriverMonitor(Ls346DriverMonitorViewModel viewModel)
    {
      this.InitializeComponent();
      this.DataContext = viewModel;
    }
  }
}
