/*
 * Builds the two theming menu lists from ThemeManager when constructed. It makes one
 * AccentColorMenuData per accent, previewed with its AccentColorBrush, and one AppThemeMenuData
 * per app theme, filled with WhiteColorBrush and bordered with BlackColorBrush.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AppFirmaCYLARIA.ViewModel;


namespace AppFirmaCYLARIA
{
    public class Stylo
    {
        public List<AccentColorMenuData> AccentColors { get; set; }

        public List<AppThemeMenuData> AppThemes { get; set; }

        public Stylo()
        {
            // A resource that is not a Brush becomes a null brush through the as cast instead of
            // raising an exception.
            AccentColors = ThemeManager.Accents
                                .Select(a => new AccentColorMenuData() { Name = a.Name, ColorBrush = a.Resources["AccentColorBrush"] as System.Windows.Media.Brush })
                                .ToList();

            AppThemes = ThemeManager.AppThemes
                                .Select(a => new AppThemeMenuData() { Name = a.Name, BorderColorBrush = a.Resources["BlackColorBrush"] as System.Windows.Media.Brush, ColorBrush = a.Resources["WhiteColorBrush"] as System.Windows.Media.Brush })
                                .ToList();
        }
    }
}
