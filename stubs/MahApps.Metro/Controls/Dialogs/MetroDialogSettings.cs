// Stands in for MahApps.Metro's message dialog settings, styles and results (not served here): the
// button texts, which buttons a message dialog shows, and which one the user chose.
namespace MahApps.Metro.Controls.Dialogs
{
    public class MetroDialogSettings
    {
        public MetroDialogSettings()
        {
            AffirmativeButtonText = "OK";
            NegativeButtonText = "Cancel";
            FirstAuxiliaryButtonText = "Cancel";
        }

        public string AffirmativeButtonText { get; set; }

        public string NegativeButtonText { get; set; }

        public string FirstAuxiliaryButtonText { get; set; }
    }

    public enum MessageDialogStyle
    {
        Affirmative,
        AffirmativeAndNegativeAndSingleAuxiliary
    }

    public enum MessageDialogResult
    {
        Negative,
        Affirmative,
        FirstAuxiliary
    }
}
