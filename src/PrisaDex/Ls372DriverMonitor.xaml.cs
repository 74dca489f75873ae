/*
 * Builds the driver monitor control from its markup and makes the view model it is given the data
 * context for all of its bindings.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrisaDex
{
    /// <summary>
    /// Interaction logic for Ls372DriverMonitor.xaml
    /// </summary>
    public partial class Ls372DriverMonitor : UserControl
    {
        public Ls372DriverMonitor(Ls372DriverMonitorViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
