/*
 * Code-behind that only loads the heater group display XAML and adds no logic of its own.
 */
namespace PrisaDex.Zenneria.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for Ls346HeaterGroupDisplayView.xaml
    /// </summary>
    public partial class Ls346HeaterGroupDisplayView : UserControl
    {
        public Ls346HeaterGroupDisplayView()
        {
            InitializeComponent();
        }
    }
}
