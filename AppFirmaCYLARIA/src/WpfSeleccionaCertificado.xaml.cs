/*
 * Dialog that leaves one certificate in certSelected. The certificate comes either from the
 * collection passed to the constructor, shown as CertificadoBean items, or from a .pfx or .p12
 * file opened with a password on any tab but the first. The list is built when the window first
 * renders, and beans are numbered from 1 so that ID − 1 indexes the collection. Aceptar, a
 * double-click and Enter all go through retornarCert, which picks the source from the selected
 * tab. The imported certificate is taken only after a successful import. Cancel, Escape and Alt+F4
 * set certSelected to null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using LogUtil;
using MahApps.Metro.Controls;

namespace AppFirmaCYLARIA
{
    /// <summary>
    /// Lógica de interacción para WpfSeleccionaCertificado.xaml
    /// </summary>
    public partial class WpfSeleccionaCertificado : MetroWindow
    {
        public ServiceParceX509ToCertBean serviceParceX509ToCertBean { set; get; }
        public X509Certificate2Collection x509Certificate2Collection { set; get; }
        public List<CertificadoBean> listCertificadoBean { set; get; }
        /// <summary>
        /// Set just before the window closes; null when the dialog was cancelled or nothing was
        /// chosen.
        /// </summary>
        public X509Certificate2 certSelected { set; get; }
        /// <summary>
        /// Created once and then overwritten by each successful import.
        /// </summary>
        private X509Certificate2 certImportado { set; get; }
        /// <summary>
        /// Recomputed from the tab index each time it is consulted.
        /// </summary>
        public bool tabImportarCert { set; get; }
        /// <summary>
        /// True only while the file at pathImportCert was imported with the current password.
        /// </summary>
        public bool importarCertEsado { set; get; }
        public string pathImportCert { set; get; }

        public WpfSeleccionaCertificado(X509Certificate2Collection x509CertCollection)
        {
            serviceParceX509ToCertBean = new ServiceParceX509ToCertBean();
            x509Certificate2Collection = x509CertCollection;
            InitializeComponent();
        }

        private void inicia()
        {
            // Both flags start cleared, so nothing counts as imported until a file is opened and
            // its password checked.
            tabImportarCert = false;
            importarCertEsado = false;

            if (existenCertificados())
            {
                listCertificadoBean = new List<CertificadoBean>();
                CertificadoBean certificadoBean;
                X509Certificate2 cert;
                int i = 1;

                // Beans follow the collection's enumeration order with IDs 1, 2, 3…, so the third
                // certificate gets ID 3 and maps back to index 2.
                foreach (X509Certificate2 itemOrder in x509Certificate2Collection)
                {
                    cert = itemOrder;
                    certificadoBean = new CertificadoBean();
                    certificadoBean = serviceParceX509ToCertBean.ParseX509Certificate2ToCertificadoBean(cert);
                    certificadoBean.ID = i;

                    listCertificadoBean.Add(certificadoBean);
                    i++;
                }

                verCertificados();
            }
            else
            {
                serviceApp.verMensaje("No existen certificados instalados.", this, "Error", TipoAlerta.Error);
            }
        }

        private void verCertificados()
        {
            lbListCert.ItemsSource = listCertificadoBean;
            // Preselecting the first item lets Aceptar or Enter work without a click.
            if (listCertificadoBean.Count >= 1)
            {
                lbListCert.SelectedIndex = 0;
            }
        }

        //Metodo que verfica si existen certificados para usar igual
        private bool existenCertificados()
        {
            bool valor = false;
            if (x509Certificate2Collection.Count >= 1)
            {
                valor = true;
            }
            else
            {
                valor = false;
            }
            return valor;
        }

        private void Button_Click_Aceptar(object sender, RoutedEventArgs e)
        {
            retornarCert();
        }

        private void setTabImportCert()
        {
            int index = tabControlCert.SelectedIndex;
            // Index 0 is the installed-certificates tab; any other index counts as the import tab.
            tabImportarCert = index == 0 ? false : true;
        }

        public void retornarCert()
        {
            setTabImportCert();
            if (tabImportarCert)
            {
                // A file chosen but not yet imported, or one whose password failed, leaves the
                // flag false, so the dialog stays open.
                if (importarCertEsado)
                {
                    certSelected = certImportado;
                    this.Close();
                }
                else
                {
                    serviceApp.verMensaje("No se pudo importar certificado.", this, "Error", TipoAlerta.Error);
                }
            }
            else if (lbListCert.SelectedIndex >= 0)
            {
                seleccionarCert();
                this.Close();
            }
            else if (lbListCert.Items.Count == 0)
            {
                serviceApp.verMensaje("No se encuentran certificados instalados.", this, "Error", TipoAlerta.Error);
            }
            else if (lbListCert.SelectedIndex < 0)
            {
                serviceApp.verMensaje("Debe seleccionar un certificado.", this, "Error", TipoAlerta.Error);
            }
        }

        private void seleccionarCert()
        {
            int indexSel = lbListCert.SelectedIndex;
            int i = 0;

            // Walks the collection to the selected position; with index 2 it stops on the third
            // certificate.
            foreach (X509Certificate2 cert in x509Certificate2Collection)
            {
                if (i == indexSel)
                {
                    certSelected = cert;
                    break;
                }
                i++;
            }
        }

        private void Button_Click_Cancelar(object sender, RoutedEventArgs e)
        {
            certSelected = null;
            this.Close();
        }

        private void Button_Click_AbrirArchivoCertificado(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Archivos de certificado|*.pfx;*.p12|All files (*.*)|*.*";
            var result = openFileDialog.ShowDialog();
            // Compares the name of the DialogResult value, so only OK proceeds and a cancelled
            // dialog changes nothing.
            if (result.ToString() == "OK")
            {
                pathImportCert = openFileDialog.FileName;
                // A new file must be imported before Aceptar takes it.
                importarCertEsado = false;
                lbFilePathCert.Text = pathImportCert;
                lbFilePathCert.Visibility = Visibility.Visible;
                // The password box is enabled only after a file is chosen, and Enter in it
                // triggers the import.
                iPass.IsEnabled = true;
                iPass.Focus();
            }
        }

        private void Button_Click_VerInfoCert(object sender, RoutedEventArgs e)
        {
            // Without an existing file there is nothing to import, so the error goes through the
            // modal message and the status label is left as it was.
            if (!File.Exists(pathImportCert))
            {
                serviceApp.verMensaje("No importó un certificado.", this, "Error", TipoAlerta.Error);
                return;
            }
            importarCertificado();
        }

        /// <summary>
        /// Reuses an existing certImportado instance and overwrites its contents with the file;
        /// certSelected takes it only when Aceptar closes the dialog. On a wrong password or
        /// unreadable file, both importarCertEsado and the return value become false.
        /// </summary>
        bool importarFileCert(bool verError = true)
        {
            bool flat = false;

            if (File.Exists(pathImportCert))
            {
                if (certImportado == null)
                {
                    certImportado = new X509Certificate2();
                }
                try
                {
                    certImportado.Import(pathImportCert, iPass.Password, X509KeyStorageFlags.DefaultKeySet);
                    flat = true;
                    importarCertEsado = true;
                }
                catch (Exception e)
                {
                    if (verError)
                    {
                        // The callers in this class use the default, so a failed import shows its
                        // exception text in red in lbError.
                        mostrarMensaje(e.Message);
                    }
                    flat = false;
                    importarCertEsado = false;
                }
            }
            else
            {
                flat = false;
                importarCertEsado = false;
            }
            return flat;
        }

        void setCertImporInfoToView()
        {
            // Requires certImportado to hold a successfully imported certificate.
            verPanelFirmaImport(true);
            // Fills the detail labels from the same parser that builds the list items.
            CertificadoBean cert = serviceParceX509ToCertBean.ParseX509Certificate2ToCertificadoBean(certImportado);
            lbCNissuer.Text = cert.CN;
            lbIssuer.Text = cert.issuer;
            lbFeValido.Text = cert.validez;
        }

        void verPanelFirmaImport(bool accion)
        {
            if (accion)
            {
                panelInfoCert.Visibility = Visibility.Visible;
            }
            else
            {
                panelInfoCert.Visibility = Visibility.Hidden;
            }
        }

        private void iPass_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                importarCertificado();
            }
        }

        void importarCertificado()
        {
            if (importarFileCert())
            {
                // Clears any selection in panelInfoCert before the new certificate's details are
                // shown.
                panelInfoCert.SelectedIndex = -1;
                setCertImporInfoToView();
                // Moves focus to Aceptar after a good password, and the green message confirms it.
                btnAceptar.Focus();
                mostrarMensaje("Contraseña correcta.", false);
            }
            else
            {
                // Hides details left over from an earlier import so they cannot be mistaken for
                // the current file.
                verPanelFirmaImport(false);
            }
        }

        void mostrarMensaje(string m, bool esError = true)
        {
            if (esError)
            {
                // Errors are shown in red and confirmations in green, both in the same label with
                // surrounding whitespace trimmed.
                lbError.Foreground = System.Windows.Media.Brushes.Red;
                lbError.Text = m.Trim();
                
            }
            else
            {
                lbError.Foreground = System.Windows.Media.Brushes.Green;
                lbError.Text = m.Trim();
            }
        }

        private void Button_Click_FirmarCert(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the row's bean, so its ID minus one picks the collection
            // entry: ID 1 gives index 0. An ID below 1 leaves certSelected null.
            var dataContext = ((System.Windows.Controls.Button)sender).DataContext;
            CertificadoBean c = (CertificadoBean)dataContext;
            X509Certificate2 certificadoFirma = null;
            if (c.ID >= 1)
            {
                certificadoFirma = x509Certificate2Collection[c.ID - 1];
            }
            certSelected = certificadoFirma;
            this.Close();
        }

        private void lbListCert_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            retornarCert();
        }

        /// <summary>
        /// Arrow keys wrap around. Down on the last item goes to index 0, and Up on the first goes
        /// to the last. The list moves on its own while it has the focus, so they act only when it
        /// has not. Enter is ignored when there are no certificates.
        /// </summary>
        private void mainWindow_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Worked case with 4 items, where the last index is 3: Down on index 3 goes to 0, Down
            // with nothing selected (−1) goes to 0, and Up with nothing selected does nothing.
            setTabImportCert();
            if (!tabImportarCert)
            {
                if (Key.Return == e.Key && existenCertificados())
                {
                    retornarCert();
                }
                if (Key.Down == e.Key && !lbListCert.IsKeyboardFocusWithin)
                {
                    var listSize = lbListCert.Items.Count - 1;
                    var index = lbListCert.SelectedIndex;
                    if (index < listSize)
                    {
                        index++;
                        lbListCert.SelectedIndex = index;
                    }
                    else if (index == listSize)
                    {
                        lbListCert.SelectedIndex = 0;
                    }
                }
                if (Key.Up == e.Key && !lbListCert.IsKeyboardFocusWithin)
                {
                    var listSize = lbListCert.Items.Count - 1;
                    var index = lbListCert.SelectedIndex;
                    if (index > 0)
                    {
                        index--;
                        lbListCert.SelectedIndex = index;
                    }
                    else if (index == 0)
                    {
                        lbListCert.SelectedIndex = listSize;
                    }
                }
            }
            // Escape cancels from either tab.
            if (Key.Escape == e.Key)
            {
                certSelected = null;
                this.Close();
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this is ready for every message
        /// the dialog shows.
        /// </summary>
        public ServiceApp serviceApp = new ServiceApp();

        private void mainWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // With Alt held, F4 arrives as a system key, so e.SystemKey is checked instead of
            // e.Key. Clearing certSelected makes the system close return no certificate.
            if (System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.F4)
            {
                certSelected = null;
            }
        }

        //this event it will trigger when the windows will render
        private void mainWindow_ContentRendered(object sender, EventArgs e)
        {
            // ContentRendered fires after the first render, so the list and any "no certificates"
            // message appear over a visible window.
            inicia();
        }
    }
}
