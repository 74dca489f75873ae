/*
 * Code-behind that only loads the heater group edit XAML and adds no logic of its own.
 */
namespace PrisaDex.Zenneria.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for Ls346HeaterGroupEditView.xaml
    /// </summary>
    public partial class Ls346HeaterGroupEditView : UserControl
    {
        public Ls346HeaterGroupEditView()
        {
            InitializeComponent();
        }
    }
}
