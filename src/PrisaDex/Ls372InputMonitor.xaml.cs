/*
 * Code-behind that binds the monitor view to its view model and forwards Refresh to it. Releasing
 * the mouse over the monitor runs ChangeControlParametersCommand, but only when the view model
 * reports an associated output; otherwise the click is ignored.
 */
using System.Windows.Input;


namespace PrisaDex
{
    public partial class Ls372InputMonitor
    {
        private readonly Ls372InputMonitorViewModel viewModel;


        //
        // Constructors
        //

        public Ls372InputMonitor(Ls372InputMonitorViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            this.viewModel = viewModel;
        }


        //
        // Public Methods
        //

        public void Refresh()
        {
            viewModel.Refresh();
        }


        //
        // Internal Methods
        //

        private void InputMonitor_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (viewModel.HasAssociatedOutput == false) return;

            viewModel.ChangeControlParametersCommand.Execute();
        }
    }
}
