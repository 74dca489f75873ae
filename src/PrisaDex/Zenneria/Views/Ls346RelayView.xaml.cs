namespace PrisaDex.Zenneria.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for Ls346RelayView.xaml
    /// </summary>
    public partial class Ls346RelayView : UserControl
    {
        /// <summary>
        /// Only loads the XAML. No data context is assigned here.
        /// </summary>
        public Ls346RelayView()
        {
            InitializeComponent();
        }
    }
}
