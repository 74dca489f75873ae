/*
 * WPF code-behind for the LS-372 settings view: the view-model constructor builds the XAML tree
 * and then binds the model, and the wheel handler scrolls the content by the raw wheel delta.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PrisaDex.MLInfrastructure.Interfaces;
using Prism.Ioc;

namespace PrisaDex
{
    /// <summary>
    /// Interaction logic for Ls372SettingsView.xaml
    /// </summary>
    public partial class Ls372SettingsView
    {
        public Ls372SettingsView(Ls372SettingsViewModel viewModel) : this()
        {
            DataContext = viewModel;
        }

        public Ls372SettingsView()
        {
            InitializeComponent();
        }

        private void ScrollViewer_PreviewMouseWheel(Object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = (ScrollViewer) sender;
            // Marking the event handled keeps the wheel input from also scrolling other elements.
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
            e.Handled = true;
        }
    }
}
