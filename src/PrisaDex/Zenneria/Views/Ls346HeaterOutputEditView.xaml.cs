/*
 * Code-behind that only loads its XAML and sets no DataContext itself.
 */
using System.Windows.Controls;

namespace PrisaDex.Zenneria.Views
{
  public partial class Ls346HeaterOutputEditView : UserControl
  {
    public Ls346HeaterOutputEditView()
    {
      this.InitializeComponent();
    }
  }
}
