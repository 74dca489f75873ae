/*
 * Code-behind that only loads its XAML and sets no DataContext itself.
 */
using System.Windows.Controls;

namespace PrisaDex.Zenneria.Views
{
  public partial class Ls346VirtualOutputEditView : UserControl
  {
    public Ls346VirtualOutputEditView()
    {
      this.InitializeComponent();
    }
  }
}
