// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls), which is not served here: the grid the XAML and behaviors use,
// mapped to Telerik's XAML namespace.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows.Controls
{
    public class RadGridView : Control
    {
    }
}
