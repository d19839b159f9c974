/*
 * Menu items that change the running WPF application's look through ThemeManager. Each item
 * carries a Name, brushes for display and a command that is built once on first read. Running the
 * command reads the current application style and replaces one half of it. AccentColorMenuData
 * keeps the current app theme and swaps in the accent named by Name. AppThemeMenuData overrides
 * that step to keep the current accent and swap in the app theme named by Name.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using AppFirmaCYLARIA.ViewModel;

namespace AppFirmaCYLARIA
{
    public class AccentColorMenuData
    {
        private ICommand changeAccentCommand;

        public string Name { get; set; }

        public Brush ColorBrush { get; set; }
        public Brush BorderColorBrush { get; set; }

        public ICommand ChangeAccentCommand
        {
            get
            {
                // The command is created on the first read and cached in changeAccentCommand, so
                // every binding shares one instance. It can always execute, and its parameter
                // reaches DoChangeTheme without being used there.
                return this.changeAccentCommand ?? (this.changeAccentCommand = new SimpleCommand
                {
                    CanExecuteDelegate = x => true,
                    ExecuteDelegate = x => this.DoChangeTheme(x)
                });
            }
        }

        protected virtual void DoChangeTheme(object sender)
        {
            Tuple<AppTheme, Accent> appTheme = ThemeManager.DetectAppStyle(System.Windows.Application.Current);
            Accent theme = ThemeManager.GetAccent(this.Name);
            ThemeManager.ChangeAppStyle(System.Windows.Application.Current,
                                        theme,
                                        appTheme.Item1);
        }


    }
    public class AppThemeMenuData : AccentColorMenuData
    {
        protected override void DoChangeTheme(object sender)
        {
            Tuple<AppTheme, Accent> appTheme = ThemeManager.DetectAppStyle(System.Windows.Application.Current);
            AppTheme theme = ThemeManager.GetAppTheme(this.Name);
            ThemeManager.ChangeAppStyle(System.Windows.Application.Current,
                                        appTheme.Item2,
                                        theme);
        }
    }
}
