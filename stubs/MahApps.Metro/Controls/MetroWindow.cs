// Stands in for MahApps.Metro's MetroWindow (not served here): a plain WPF Window whose template
// (Themes/Generic.xaml) shows RightWindowCommands in a strip above the content and lays Flyouts
// over it. ShowMinButton and ShowMaxRestoreButton are only stored.
using System.Windows;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty FlyoutsProperty = DependencyProperty.Register(
            "Flyouts", typeof(FlyoutsControl), typeof(MetroWindow), new PropertyMetadata(null, OnHijoLogicoChanged));

        public static readonly DependencyProperty RightWindowCommandsProperty = DependencyProperty.Register(
            "RightWindowCommands", typeof(WindowCommands), typeof(MetroWindow), new PropertyMetadata(null, OnHijoLogicoChanged));

        public static readonly DependencyProperty ShowMinButtonProperty = DependencyProperty.Register(
            "ShowMinButton", typeof(bool), typeof(MetroWindow), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowMaxRestoreButtonProperty = DependencyProperty.Register(
            "ShowMaxRestoreButton", typeof(bool), typeof(MetroWindow), new PropertyMetadata(true));

        static MetroWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MetroWindow), new FrameworkPropertyMetadata(typeof(MetroWindow)));
        }

        public FlyoutsControl Flyouts
        {
            get { return (FlyoutsControl)GetValue(FlyoutsProperty); }
            set { SetValue(FlyoutsProperty, value); }
        }

        public WindowCommands RightWindowCommands
        {
            get { return (WindowCommands)GetValue(RightWindowCommandsProperty); }
            set { SetValue(RightWindowCommandsProperty, value); }
        }

        public bool ShowMinButton
        {
            get { return (bool)GetValue(ShowMinButtonProperty); }
            set { SetValue(ShowMinButtonProperty, value); }
        }

        public bool ShowMaxRestoreButton
        {
            get { return (bool)GetValue(ShowMaxRestoreButtonProperty); }
            set { SetValue(ShowMaxRestoreButtonProperty, value); }
        }

        // The flyouts and the commands are children of the window, so they inherit its DataContext
        // and find its resources.
        private static void OnHijoLogicoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MetroWindow ventana = (MetroWindow)d;
            if (e.OldValue != null)
            {
                ventana.RemoveLogicalChild(e.OldValue);
            }
            if (e.NewValue != null)
            {
                ventana.AddLogicalChild(e.NewValue);
            }
        }
    }
}
