/*
 * WPF view for the Ls372 configuration step, bound to the given view model, that scrolls its
 * ScrollViewer itself on the mouse wheel.
 */
using System.Windows.Controls;
using System.Windows.Input;
using PrisaDex.MeasurementSteps.ViewModels;

namespace PrisaDex.MeasurementSteps.Views {
    public partial class Ls372ConfigurationNodeView : UserControl {
        public Ls372ConfigurationNodeView(Ls372ConfigurationNodeViewModel vm) {
            InitializeComponent();
            DataContext = vm;
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            var scrollViewer = (ScrollViewer)sender;
            // A positive delta of 120 lowers the offset by 120, scrolling up; marking the preview
            // event handled keeps inner controls from taking the wheel.
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
            e.Handled = true;
        }
    }
}
