/*
 * Editor for the list of TSL names kept in an XML store through ServiceXml. The list is read into
 * dc.ListTsl and bound to the dgTsl grid, new rows start as blank placeholders, and saving
 * rewrites the store from the grid rows with fresh sequential Ids. Deleting removes the selected
 * row's Id from the store, after which the list is reread and rebound. The single tslBean field
 * serves as the record for every insert and delete call. After a row is added, New and Delete stay
 * disabled until a save.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MahApps.Metro.Controls.Dialogs;

namespace AppFirmaCYLARIA.View
{
    /// <summary>
    /// Lógica de interacción para Tsl.xaml
    /// </summary>
    public partial class Tsl : UserControl
    {
        MetroDialogSettings mySettings = new MetroDialogSettings()
        {
            AffirmativeButtonText = "Aceptar",
            NegativeButtonText = "Cancelar"
        };
        DataConfigurar dc = new DataConfigurar();
        ServiceXml serviceXml = new ServiceXml();
         TslBean tslBean = new TslBean();
        public Tsl()
        {
            InitializeComponent();
            // The grid shows the store's contents from construction on; dc.ListTsl is the list
            // that new rows are appended to.
            dc.ListTsl = serviceXml.readTslXml();
            refrescarDataTsl();
        }

        private void btnNuevo_Tsl_Click(object sender, RoutedEventArgs e)
        {
            int nroTsl = dgTsl.Items.Count;
            agregarItemNuevo();
            // nroTsl was the count before agregarItemNuevo appended the blank row, so it is the index of
            // the new row.
            dgTsl.SelectedIndex = nroTsl;
            MessageBox.Show("index: " + nroTsl);
            dgTsl.CurrentCell = new DataGridCellInfo(dgTsl.Items[nroTsl], dgTsl.Columns[0]);
            dgTsl.BeginEdit();

            // Both stay off until saveTsl turns them back on, so New cannot add a second blank row
            // before a save.
            btnNuevo_Tsl.IsEnabled = false;
            btnEliminar_Tsl.IsEnabled = false;
        }

        public void agregarItemNuevo()
        {
            // ItemsSource is cleared first because WPF does not allow changing Items while a
            // source is bound. Rebinding then shows the list with the blank row (Id "nuevoItemID",
            // empty Nombre) at the end.
            dgTsl.ItemsSource = null;
            dgTsl.Items.Clear();
            TslBean itemTsl = new TslBean();
            itemTsl.Id = "nuevoItemID";
            itemTsl.Nombre = "";
            dc.ListTsl.Add(itemTsl);
            dgTsl.ItemsSource = dc.ListTsl;
        }

        public void refrescarDataTsl()
        {
            dgTsl.ItemsSource = null;
            dgTsl.Items.Clear();
            dgTsl.ItemsSource = dc.ListTsl;
        }

        private void btnGuardar_Tsl_Click(object sender, RoutedEventArgs e)
        {
            saveTsl();
        }

        public void saveTsl()
        {
            int sequenceId = 0;
            // The row being typed is committed to its TslBean first, and the file is reread, so what
            // other screens saved since this one loaded is kept.
            dgTsl.CommitEdit(DataGridEditingUnit.Row, true);
            serviceXml.refrescarBD();
            serviceXml.verificarExisteListaTsl();
            serviceXml.deleteTslXml(tslBean);
            // Rows whose Nombre is empty are skipped, and the rest are inserted in grid order with
            // Ids 1, 2, 3 and so on. For example, rows "A", "" and "B" are stored as 1 "A" and 2
            // "B", and the placeholder Id is never written.
            foreach (TslBean item in dgTsl.Items.SourceCollection)
            {
                if (item.Nombre == "")
                {
                    dgTsl.ItemsSource = null;
                    dgTsl.Items.Remove(item.Nombre);
                }
                else
                {
                    sequenceId++;
                    tslBean.Id = sequenceId.ToString();
                    tslBean.Nombre = item.Nombre;
                    serviceXml.insertTslToXml(tslBean);
                }
            }
            MessageBox.Show("Guardado correctamente", "Information", MessageBoxButton.OK, MessageBoxImage.Asterisk);


            // After the reread, the grid shows only what was stored, with the new numeric Ids.
            dc.ListTsl = serviceXml.readTslXml();
            dgTsl.ItemsSource = dc.ListTsl;

            btnNuevo_Tsl.IsEnabled = true;
            btnEliminar_Tsl.IsEnabled = true;
        }

        /// <summary>
        /// Returns true as soon as any grid row has an empty Nombre and false when none does. If
        /// reading the rows throws, the message is shown and false is returned.
        /// </summary>
        public bool validacionFormatoTsl()
        {
            try
            {
                bool tslVacio = false;
                foreach (TslBean item in dgTsl.Items.SourceCollection)
                {
                    if (item.Nombre == "")
                    {
                        return true;
                    }
                }
                return tslVacio;
            }
            catch (Exception e) { MessageBox.Show(e.Message); return false; }
        }

        /// <summary>
        /// Searches the store rather than the grid, using an exact, case-sensitive comparison on
        /// Nombre. An error is shown and reported as not found.
        /// </summary>
        public bool existeTslItems(string mItems)
        {
            try
            {
                bool itemsEncontrado = false;
                List<TslBean> lista = serviceXml.readTslXml();
                foreach (TslBean item in lista)
                {
                    if (mItems == item.Nombre)
                    {
                        return true;
                    }
                }
                return itemsEncontrado;
            }
            catch (Exception e) { MessageBox.Show(e.Message); return false; }
        }

        /// <summary>
        /// Finds the largest stored Id as an int. An empty list gives 0, a null Id counts as 0, and
        /// an Id that is not a whole number makes Convert.ToInt32 throw out of this method.
        /// </summary>
        public int getMayorIdTsl()
        {
            int mayorId = 0;
            List<TslBean> lista = serviceXml.readTslXml();
            foreach (TslBean item in lista)
            {
                int valor_int = Convert.ToInt32(item.Id);
                if (valor_int > mayorId)
                {
                    mayorId = valor_int;
                }
            }
            return mayorId;
        }

        private void btnEliminar_Tsl_Click(object sender, RoutedEventArgs e)
        {
            int nro = 0;
            int selectTsl = dgTsl.SelectedIndex;
            // The Id is the selected row's own, as last read from the file; with no selection the
            // index is -1 and nro becomes 0.
            nro = (Convert.ToInt32(selectTsl.ToString()) + 1);
            tslBean.Id = (dgTsl.SelectedItem as TslBean)?.Id;
            MessageBox.Show("index: " + nro + "Id: " + tslBean.Id);

            // The store is refreshed before the delete. Whether or not anything was deleted, the
            // list is reread and rebound below.
            if (nro != 0)
            {
                serviceXml.refrescarBD();
                serviceXml.deleteIdTslXml(tslBean);
                MessageBox.Show("Tsl Eliminado", "Information", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                MessageBox.Show("Para eliminar, debe seleccionar TSL", "Information", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            dc.ListTsl = serviceXml.readTslXml();
            refrescarDataTsl();
        }

       
    }
}
