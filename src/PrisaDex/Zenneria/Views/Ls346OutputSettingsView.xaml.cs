/*
 * Loads the output settings markup and binds the given view model as its DataContext.
 */
using System.Windows.Controls;
using PrisaDex.Zenneria.ViewModels;

namespace PrisaDex.Zenneria.Views
{
  public partial class Ls346OutputSettingsView : UserControl
  {
    public Ls346OutputSettingsView(Ls346OutputSettingsViewModel vm)
    {
      this.InitializeComponent();
      this.DataContext = vm;
    }
  }
}
