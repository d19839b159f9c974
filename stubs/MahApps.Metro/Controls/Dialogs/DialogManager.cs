// Stands in for MahApps.Metro's DialogManager (not served here): ShowMessageAsync asks the user in a
// plain modal window with the buttons the style and settings name, and returns the one chosen.
// Closing the window or pressing Escape answers Negative (Affirmative when that is the only button).
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    public static class DialogManager
    {
        public static Task<MessageDialogResult> ShowMessageAsync(this MetroWindow window, string title, string message, MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null)
        {
            if (settings == null)
            {
                settings = new MetroDialogSettings();
            }
            bool soloAfirmativo = style == MessageDialogStyle.Affirmative;
            MessageDialogResult resultado = soloAfirmativo ? MessageDialogResult.Affirmative : MessageDialogResult.Negative;

            Window dialogo = new Window();
            dialogo.Title = title;
            dialogo.SizeToContent = SizeToContent.WidthAndHeight;
            dialogo.ResizeMode = ResizeMode.NoResize;
            dialogo.ShowInTaskbar = false;
            dialogo.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            if (window != null && window.IsVisible)
            {
                dialogo.Owner = window;
                dialogo.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            StackPanel botones = new StackPanel();
            botones.Orientation = Orientation.Horizontal;
            botones.HorizontalAlignment = HorizontalAlignment.Right;

            Button afirmativo = agregarBoton(botones, dialogo, settings.AffirmativeButtonText, () => resultado = MessageDialogResult.Affirmative);
            afirmativo.IsDefault = true;
            afirmativo.IsCancel = soloAfirmativo;
            if (!soloAfirmativo)
            {
                agregarBoton(botones, dialogo, settings.NegativeButtonText, () => resultado = MessageDialogResult.Negative).IsCancel = true;
                agregarBoton(botones, dialogo, settings.FirstAuxiliaryButtonText, () => resultado = MessageDialogResult.FirstAuxiliary);
            }

            StackPanel cuerpo = new StackPanel();
            cuerpo.Margin = new Thickness(15);
            cuerpo.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 420, Margin = new Thickness(0, 0, 0, 15) });
            cuerpo.Children.Add(botones);
            dialogo.Content = cuerpo;

            // ShowDialog blocks here until the user answers, so the returned task has already
            // finished. In MahApps.Metro the dialog is drawn inside the window, and its task
            // completes later, without blocking the caller.
            dialogo.ShowDialog();
            return Task.FromResult(resultado);
        }

        private static Button agregarBoton(StackPanel botones, Window dialogo, string texto, System.Action elegir)
        {
            Button boton = new Button { Content = texto, MinWidth = 80, Margin = new Thickness(5, 0, 0, 0) };
            boton.Click += (s, e) => { elegir(); dialogo.Close(); };
            botones.Children.Add(boton);
            return boton;
        }
    }
}
