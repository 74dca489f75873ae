using System.Windows.Controls;

namespace PrisaDex.Zenneria.OptionCards.Views
{
    /// <summary>
    /// Interaction logic for Ls346TemperatureInputDisplayView.xaml
    /// </summary>
    public partial class Ls346TemperatureInputDisplayView : UserControl
    {
        /// <summary>Standard Constructor </summary>
        public Ls346TemperatureInputDisplayView()
        {
            // Builds the elements declared in the XAML; without it this view shows nothing.
            InitializeComponent();
        }
    }
}
