/*
 * Loads the XAML, then sets the given about view model as DataContext for its bindings.
 */
using System.Windows.Controls;
using PrisaDex.Zenneria.ViewModels;

namespace PrisaDex.Zenneria.Views
{
  public partial class Ls346InstrumentAboutView : UserControl
  {
    public Ls346InstrumentAboutView(Ls346InstrumentAboutViewModel viewModel)
    {
      this.InitializeComponent();
      this.DataContext = viewModel;
    }
  }
}
