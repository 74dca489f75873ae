/*
 * Shows one input's monitor and passes Refresh through to the view model. A mouse release runs the
 * change-control-parameters command only when the input has an associated output.
 */
using System.Windows.Controls;
using System.Windows.Input;
using PrisaDex.Zenneria.ViewModels;

namespace PrisaDex.Zenneria.Views
{
  public partial class Ls346InputMonitor : UserControl
  {
    private readonly Ls346InputMonitorViewModel viewModel;

    public Ls346InputMonitor(Ls346InputMonitorViewModel viewModel)
    {
      this.InitializeComponent();
      this.DataContext = viewModel;
      this.viewModel = viewModel;
    }

    public void Refresh()
    {
      this.viewModel.Refresh();
    }

    private void InputMonitor_OnMouseUp(object sender, MouseButtonEventArgs e)
    {
      if (!this.viewModel.HasAssociatedOutput)
        return;
      this.viewModel.ChangeControlParametersCommand.Execute();
    }
  }
}
