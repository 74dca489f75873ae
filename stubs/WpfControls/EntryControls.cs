// Stand-in for the host's WpfControls assembly (PrisaDex.WpfControls): the entry controls the XAML and code-behind use.
using System.Windows;
using System.Windows.Controls;

namespace PrisaDex.WpfControls
{
    public class TemperatureEntryUserControl : UserControl
    {
        public TemperatureEntryUserControl()
        {
            TemperatureTextBox = new TextBox();
            Content = TemperatureTextBox;
        }

        public TextBox TemperatureTextBox { get; }

        // The entered temperature (a PrisaDex.MLInfrastructure.Temperature; this assembly does not reference the host SDK's stand-ins), bound both ways.
        public static readonly DependencyProperty TemperatureProperty = DependencyProperty.Register(
            nameof(Temperature), typeof(object), typeof(TemperatureEntryUserControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public object Temperature
        {
            get => GetValue(TemperatureProperty);
            set => SetValue(TemperatureProperty, value);
        }
    }

    public class GenericUnitsEntryControl : UserControl
    {
        public GenericUnitsEntryControl()
        {
            TextBox = new TextBox();
            Content = TextBox;
        }

        public TextBox TextBox { get; }

        // The entered number, bound both ways.
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double), typeof(GenericUnitsEntryControl),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }
    }
}
