// Stands in for MahApps.Metro's WindowCommands (not served here): the buttons of
// MetroWindow.RightWindowCommands, in a row (Themes/Generic.xaml).
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class WindowCommands : ItemsControl
    {
        static WindowCommands()
        {
            FrameworkElementFactory fila = new FrameworkElementFactory(typeof(StackPanel));
            fila.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanelProperty.OverrideMetadata(typeof(WindowCommands), new FrameworkPropertyMetadata(new ItemsPanelTemplate(fila)));
        }
    }
}
