/*
 * Displays one TslXml. It becomes the DataContext for the XAML bindings, and its URL and subject
 * fill two labels on load. Certificates open in the system certificate dialog, either for a
 * selected list entry or, through btnCertificate, for certSubject.
 */
using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Interop;
using System.Windows.Controls;
using TslUtil;

namespace AppFirmaCYLARIA
{
    /// <summary>
    /// Lógica de interacción para WpfTsl.xaml
    /// </summary>
    public partial class WpfTsl : MetroWindow
    {
        TslXml tslXml { get; set; }
        public ServiceApp serviceApp = new ServiceApp();

        public WpfTsl(TslXml ptslXml)
        {            
            tslXml = ptslXml;
            // DataContext is assigned before InitializeComponent so bindings read tslXml as the
            // elements are created.
            DataContext = tslXml;
            InitializeComponent();
        }
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lblUrlTsl.Content = tslXml.UrlTsl;
            lblSubject.Content = tslXml.Subject;
            // The button is enabled only when both the URL and certSubject are non-null, so
            // btnCertificate_Click always has a certificate to show.
            if(lblUrlTsl.Content != null && tslXml.certSubject != null)
            {
                btnCertificate.IsEnabled = true;
            }
            else
            {
                btnCertificate.IsEnabled = false;
            }
        }

        private void lbxTslStruct_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 after the selection is cleared, including by
            // btnCertificate_Click, and then no dialog opens.
            if(lbxTslStruct.SelectedIndex != -1)
            {
                TslStruct certTsl = (TslStruct)lbxTslStruct.SelectedItem;
                if (certTsl.ServiceCert != null)
                {
                    IntPtr winHandle = new WindowInteropHelper(this).Handle;
                    X509Certificate2UI.DisplayCertificate(certTsl.ServiceCert, winHandle);
                }
            }                       
        }

        private void btnCertificate_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the selection lets the same list entry be chosen again and raise
            // SelectionChanged.
            lbxTslStruct.SelectedIndex = -1;
            IntPtr winHandle = new WindowInteropHelper(this).Handle;
            X509Certificate2UI.DisplayCertificate(tslXml.certSubject, winHandle);
        }

        private void btnSalir_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
