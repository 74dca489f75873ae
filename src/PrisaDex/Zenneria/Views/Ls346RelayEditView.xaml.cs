/*
 * Code-behind that loads the relay edit XAML and sets the supplied relay view model as
 * DataContext, so its bindings resolve against it.
 */
namespace PrisaDex.Zenneria.Views
{
    using System.Windows.Controls;

    using PrisaDex.Zenneria.ViewModels;

    /// <summary>
    /// Interaction logic for Ls346RelayEditView.xaml
    /// </summary>
    public partial class Ls346RelayEditView : UserControl
    {
        public Ls346RelayEditView(Ls346RelayViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
