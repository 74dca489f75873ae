using System.Windows.Controls;

namespace PrisaDex.Zenneria.OptionCards.Views
{
    /// <summary>
    /// Interaction logic for Ls346TemperatureInputView.xaml
    /// </summary>
    public partial class Ls346TemperatureInputView : UserControl
    {
        /// <summary>Standard Constructor </summary>
        public Ls346TemperatureInputView()
        {
            // Creates the content declared in XAML; without it the control stays empty.
            InitializeComponent();
        }
    }
}
