/*
 * Builds the input settings control from its markup; it sets no data context of its own, so its
 * bindings use whatever context its host gives it.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrisaDex
{
    /// <summary>
    /// Interaction logic for Ls372InputSettingsView.xaml
    /// </summary>
    public partial class Ls372InputSettingsView : UserControl
    {
        public Ls372InputSettingsView()
        {
            InitializeComponent();
        }
    }
}
