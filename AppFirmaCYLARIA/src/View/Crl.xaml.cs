/*
 * Lets the user edit the CRL list. CrlBean entries are loaded through ServiceXml into dc.ListCrl
 * and bound to dgCrl, and the user can add a blank row, save, or delete the selected row. Saving
 * rewrites the stored list from the grid. Save and delete both end by rebinding the grid to a list
 * freshly read from XML. Adding a row disables New and Delete until a save re-enables them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Serialization;

namespace AppFirmaCYLARIA.View
{
    /// <summary>
    /// Lógica de interacción para Crls.xaml 
    /// </summary>
    public partial class Crl : System.Windows.Controls.UserControl
    {
        private ServiceXml serviceXml = new ServiceXml();
        private DataConfigurar dc = new DataConfigurar();


        public Crl()
        {
            this.InitializeComponent();
            dc.ListCrl = serviceXml.readCrlXml();
            refrescarDataCrl();
        }

        private void btnNuevo_Crl_Click(object sender, RoutedEventArgs e)
        {
            // The count before adding equals the index of the row about to be appended; with 3
            // rows the new one is at index 3.
            int ultimoIndex = dgCrl.Items.Count;
            agregarItemNuevo();
            dgCrl.SelectedIndex = ultimoIndex;
            System.Windows.MessageBox.Show("index: " + ultimoIndex);
            dgCrl.CurrentCell = new DataGridCellInfo(dgCrl.Items[ultimoIndex], dgCrl.Columns[0]);
            dgCrl.BeginEdit();
            btnNuevo_Crl.IsEnabled = false;
            btnEliminar_Crl.IsEnabled = false;
        }

        public void agregarItemNuevo()
        {
            // ItemsSource is cleared before Items.Clear because WPF throws if Items is modified
            // while a source is bound. The list is then rebound so the grid shows the added item.
            dgCrl.ItemsSource = null;
            dgCrl.Items.Clear();
            CrlBean itemCrl = new CrlBean();
            // Placeholder Id only; saving renumbers every row, so this value is not kept.
            itemCrl.Id = "nuevoItemID";
            itemCrl.Nombre1 = "";
            itemCrl.Nombre2 = "";

            dc.ListCrl.Add(itemCrl);
            dgCrl.ItemsSource = dc.ListCrl;
        }
        public void refrescarDataCrl()
        {
            dgCrl.ItemsSource = null;
            dgCrl.Items.Clear();
            dgCrl.ItemsSource = dc.ListCrl;
        }

        private void btnGuardar_Crl_Click(object sender, RoutedEventArgs e)
        {
            saveCrl();
        }

        /// <summary>
        /// Commits the row being edited, then writes the non-blank rows back with Ids renumbered
        /// from 1 in grid order. For example, rows (A, B), (empty, empty), (C, empty) are stored as
        /// Ids 1 and 2. One itemCrl object is reused for every insert.
        /// </summary>
        public void saveCrl()
        {
            int contadorNroItems = 0;
            CrlBean itemCrl = new CrlBean();
            dgCrl.CommitEdit(DataGridEditingUnit.Row, true);
            serviceXml.refrescarBD();
            serviceXml.verificarExisteListaCrl();
            serviceXml.deleteCrlXml(itemCrl);
            foreach (CrlBean crl in this.dgCrl.Items.SourceCollection)
            {
                // A row with both names empty is not written, so it disappears after the reload
                // below.
                if ((crl.Nombre1 == "") && (crl.Nombre2 == ""))
                {
                    dgCrl.ItemsSource = null;
                    this.dgCrl.Items.Remove(crl.Nombre1);
                    this.dgCrl.Items.Remove(crl.Nombre2);
                }
                else
                {
                    contadorNroItems = contadorNroItems + 1;
                    itemCrl.Id = contadorNroItems.ToString();
                    itemCrl.Nombre1 = crl.Nombre1;
                    itemCrl.Nombre2 = crl.Nombre2;
                    serviceXml.insertCrlToXml(itemCrl);
                }
            }
            System.Windows.MessageBox.Show("Guardado correctamente", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            dc.ListCrl = serviceXml.readCrlXml();
            dgCrl.ItemsSource = dc.ListCrl;
            btnNuevo_Crl.IsEnabled = true;
            btnEliminar_Crl.IsEnabled = true;
        }

        public bool existeCrlItems(string mItems)
        {
            try
            {
                bool existe = false;
                // Reads the stored list again rather than the grid, and compares only Nombre1,
                // using exact case-sensitive equality.
                List<CrlBean> listItemsNuevos = serviceXml.readCrlXml();
                foreach (CrlBean itemsObject in listItemsNuevos)
                {
                    if (mItems == itemsObject.Nombre1)
                    {
                        return true;
                    }
                }
                return existe;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                return false;
            }
        }

        private void btnEliminar_Crl_Click(object sender, RoutedEventArgs e)
        {
            CrlBean itemCrl = new CrlBean();
            // SelectedIndex is -1 when nothing is selected, so adding 1 makes 0 mean no selection.
            int selectedIndex = Convert.ToInt32((this.dgCrl.SelectedIndex.ToString())) + 1;
            // The Id comes from the selected row; the as-cast gives null when that row isn't a
            // CrlBean.
            itemCrl.Id = (this.dgCrl.SelectedItem as CrlBean)?.Id;
            System.Windows.MessageBox.Show(itemCrl.Id);
            if (selectedIndex != 0)
            {
                serviceXml.refrescarBD();
                serviceXml.deleteIdCrlXml(itemCrl);
                System.Windows.MessageBox.Show("Crl Eliminado", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                System.Windows.MessageBox.Show("Debe seleccionar CRL", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            dc.ListCrl = serviceXml.readCrlXml();
            refrescarDataCrl();
        }
    }
}
