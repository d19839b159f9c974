/*
 * Keeps an in-memory copy of the application's XML configuration and converts its sections to bean
 * objects and back. The constructor and refrescarBD load the document through Connection. Readers
 * work on that copy, and writers edit it and then save the whole document to
 * connection.pathFileXml. The FIRMA_USUARIO section is guarded by a stored hash in
 * FIRMA_USUARIO_SECURITY: the firma insert, update and delete methods recompute it, and
 * elCodigoDelMenuEsCorrecto compares it before getDatosToDataConfigurar hands the lists to
 * callers. The verificarExiste* methods add empty section nodes so that later reads and inserts
 * find a parent element, and errors are logged, with list readers mostly returning null and
 * writers also showing a MessageBox.
 */
namespace AppFirmaCYLARIA
{
    using System;
    using System.Reflection;
    using System.Windows;
    using System.Xml;
    using Model;
    using System.Collections.Generic;
    using LogUtil;
    using TslUtil;
    using CertUtil;
    using System.Windows.Controls;

    public class ServiceXml
    {
        /// <summary>
        /// Supplies the loaded XmlDocument and the file path pathFileXml that every save in this
        /// class writes to.
        /// </summary>
        Connection connection = new Connection();
        /// <summary>
        /// The single in-memory document shared by all methods here; nodes added by the
        /// verificarExiste list checks live only here until some later method calls Save, and
        /// refrescarBD replaces the whole object.
        /// </summary>
        XmlDocument doc = new XmlDocument();
        /// <summary>
        /// Logger named after this class's full type name, found by reflection; in this class the
        /// boolean passed to SetMensajeLog is true for error messages and false for step-by-step
        /// trace messages.
        /// </summary>
        public Log log = new Log(MethodBase.GetCurrentMethod().DeclaringType.ToString());

        public ServiceXml()
        {
            // Loads the document at construction, so a new instance starts from whatever
            // connectionXml returns at that moment.
            doc = connection.connectionXml();
        }

        //***** Refrescar basde de datos *********
        public void refrescarBD()
        {
            // Replaces the cached document with a fresh load; any in-memory change not yet saved,
            // such as a section node added by verificarExisteListaTsl, is discarded.
            doc = connection.connectionXml();
        }

        /********* readFirmaBeanXml() START **************/
        public FirmaBean readFirmaBeanXml(string ID)
        {
            // Returned as is when no FIRMA matches ID, so callers get a bean with default fields
            // rather than null; when several FIRMA entries share the ID, the last one wins because
            // the loop never stops early.
            FirmaBean firmaBean = new FirmaBean();

            // Searches the whole document and takes the first FIRMA_USUARIO element; with none,
            // elemList[0] is null, the cast yields null and the call throws
            // NullReferenceException, which this method does not catch.
            XmlNodeList elemList = doc.GetElementsByTagName("FIRMA_USUARIO");
            XmlNodeList nodelist = (elemList[0] as XmlElement).GetElementsByTagName("FIRMA");

            foreach (XmlElement node in nodelist)
            {
                // Stays 0: each GetElementsByTagName below returns every descendant with that name
                // under this FIRMA, and only the first one is used.
                int i = 0;

                // Lista de Elementos
                var xml_Id = node.GetElementsByTagName(ConstantesBean.XML_CONFIG_ID);
                var xml_Name = node.GetElementsByTagName(ConstantesBean.XML_CONFIG_NAME);
                var xml_NameMenuItems = node.GetElementsByTagName(ConstantesBean.XML_CONFIG_NAME_MENU_ITEMS);
                var xml_TipoFirma = node.GetElementsByTagName(ConstantesBean.XML_CONFIG_TIPO_FIRMA);
                var xml_IdRazon = node.GetElementsByTagName(ConstantesBean.XML_CONFIG_ID_RAZON);
                var xml_Razon = node.GetElementsByTagName(ConstantesBean.XML_CONFIG_RAZON);
                var xml_Imagen = node.GetElementsByTagName(ConstantesBean.XML_CONFIG_IMAGEN);
                var xml_PosFirma = node.GetElementsByTagName(ConstantesBean.XML_CONFIG_POS_FIRMA);
                var xml_PosFirmaDefX = node.GetElementsByTagName(ConstantesBean.XML_CONFIG_POS_FIRMA_DEF_X);
                var xml_PosFirmaDefY = node.GetElementsByTagName(ConstantesBean.XML_CONFIG_POS_FIRMA_DEF_Y);
                var xml_ByDefault = node.GetElementsByTagName(ConstantesBean.XML_CONFIG_BY_DEFAULT);
                var xml_FirmaVisible = node.GetElementsByTagName(ConstantesBean.XML_CONFIG_FIRMA_VISIBLE);
                var xml_PosicionDeFirma = node.GetElementsByTagName(ConstantesBean.XML_CONFIG_POSICION_FIRMA_DOCUMENTO);
                // Exact, case-sensitive string match against the first id descendant; a FIRMA
                // without one makes xml_Id[0] null and the InnerText access throws.
                if (ID == xml_Id[i].InnerText)
                {
                    firmaBean.Id = xml_Id[i].InnerText;
                    firmaBean.Name = xml_Name[i].InnerText;
                    firmaBean.NameMenuItem = xml_NameMenuItems[i].InnerText;
                    firmaBean.TipoFirma = xml_TipoFirma[i].InnerText;
                    firmaBean.IdRazon = xml_IdRazon[i].InnerText;
                    firmaBean.Razon = xml_Razon[i].InnerText;
                    firmaBean.ImagenEnString = xml_Imagen[i].InnerText;
                    firmaBean.PosFirma = xml_PosFirma[i].InnerText;
                    firmaBean.PosFirmaDefX = xml_PosFirmaDefX[i].InnerText;
                    firmaBean.PosFirmaDefY = xml_PosFirmaDefY[i].InnerText;
                    firmaBean.ByDefault = xml_ByDefault[i].InnerText;
                    // The document position is copied only when exactly one such element exists;
                    // with zero, or with two or more, the bean keeps its default value.
                    if (xml_PosicionDeFirma.Count == 1)
                    {
                        firmaBean.posicionNumeroFirmaDocumento = xml_PosicionDeFirma[i].InnerText;
                    }

                    // Entries without a visibility element count as visible: true.ToString() gives
                    // the text "True".
                    if (xml_FirmaVisible.Count != 0)
                    {
                        firmaBean.FirmaVisible = xml_FirmaVisible[i].InnerText;
                    }
                    else
                    {
                        firmaBean.FirmaVisible = true.ToString();
                    }



                }

            }
            return firmaBean;
        }

        /********* readFirmaBeanXml() FIN **************/

        /********* readFirmaXml() START **************/
        public List<FirmaBean> readFirmaXml()
        {
            // Each FIRMA becomes one bean in document order; any exception, such as a missing
            // child element, discards the partial list and the method returns null.
            List<FirmaBean> listfirma = new List<FirmaBean>();
            try
            {

                // Same lookup as in readFirmaBeanXml, but here a missing FIRMA_USUARIO is caught
                // below and turns the result into null.
                XmlNodeList elemList = doc.GetElementsByTagName("FIRMA_USUARIO");
                XmlNodeList nodelist = (elemList[0] as XmlElement).GetElementsByTagName("FIRMA");

                foreach (XmlElement node in nodelist)
                {
                    FirmaBean firmaBean = new FirmaBean();

                    int i = 0;

                    var xml_Id = node.GetElementsByTagName(ConstantesBean.XML_CONFIG_ID);
                    var xml_Name = node.GetElementsByTagName(ConstantesBean.XML_CONFIG_NAME);
                    var xml_NameMenuItems = node.GetElementsByTagName(ConstantesBean.XML_CONFIG_NAME_MENU_ITEMS);
                    var xml_TipoFirma = node.GetElementsByTagName(ConstantesBean.XML_CONFIG_TIPO_FIRMA);
                    var xml_IdRazon = node.GetElementsByTagName(ConstantesBean.XML_CONFIG_ID_RAZON);
                    var xml_Razon = node.GetElementsByTagName(ConstantesBean.XML_CONFIG_RAZON);
                    var xml_Imagen = node.GetElementsByTagName(ConstantesBean.XML_CONFIG_IMAGEN);
                    var xml_PosFirma = node.GetElementsByTagName(ConstantesBean.XML_CONFIG_POS_FIRMA);
                    var xml_PosFirmaDefX = node.GetElementsByTagName(ConstantesBean.XML_CONFIG_POS_FIRMA_DEF_X);
                    var xml_PosFirmaDefY = node.GetElementsByTagName(ConstantesBean.XML_CONFIG_POS_FIRMA_DEF_Y);
                    var xml_ByDefault = node.GetElementsByTagName(ConstantesBean.XML_CONFIG_BY_DEFAULT);
                    var xml_FirmaVisible = node.GetElementsByTagName(ConstantesBean.XML_CONFIG_FIRMA_VISIBLE);
                    var xml_posicionNumeroFirmaDocumento = node.GetElementsByTagName(ConstantesBean.XML_CONFIG_POSICION_FIRMA_DOCUMENTO);

                    // Every one of these children must exist in each FIRMA; indexing a missing one
                    // gives null and the InnerText access throws, aborting the whole read.
                    firmaBean.Id = xml_Id[i].InnerText;
                    firmaBean.Name = xml_Name[i].InnerText;
                    firmaBean.NameMenuItem = xml_NameMenuItems[i].InnerText;
                    firmaBean.TipoFirma = xml_TipoFirma[i].InnerText;
                    firmaBean.IdRazon = xml_IdRazon[i].InnerText;
                    firmaBean.Razon = xml_Razon[i].InnerText;
                    firmaBean.ImagenEnString = xml_Imagen[i].InnerText;
                    firmaBean.PosFirma = xml_PosFirma[i].InnerText;
                    firmaBean.PosFirmaDefX = xml_PosFirmaDefX[i].InnerText;
                    firmaBean.PosFirmaDefY = xml_PosFirmaDefY[i].InnerText;
                    firmaBean.ByDefault = xml_ByDefault[i].InnerText;
                    // Only a single position element is read, and its text passes through
                    // validarValorDePos, so numbers outside 0..100 and non-numeric text come back
                    // as the NO_VALUE constant.
                    if (xml_posicionNumeroFirmaDocumento.Count == 1)
                    {
                        firmaBean.posicionNumeroFirmaDocumento = validarValorDePos(xml_posicionNumeroFirmaDocumento[i].InnerText);
                    }
                    if (xml_FirmaVisible.Count != 0)
                    {
                        firmaBean.FirmaVisible = xml_FirmaVisible[i].InnerText;
                    }
                    else
                    {
                        firmaBean.FirmaVisible = true.ToString();
                    }
                    listfirma.Add(firmaBean);

                }
            }
            catch (Exception e)
            {
                // Null tells the caller the read failed; getDatosToDataConfigurar treats that null
                // as a fatal load error.
                log.SetMensajeLog("Error en readFirmaXml." + e.Message, true);
                listfirma = null;
            }
            return listfirma;
        }

        /// <summary>
        /// Keeps p only if it parses as an int from 0 to 100 inclusive. For example "57" is
        /// returned unchanged, "150" or "-1" fall through to the NO_VALUE constant, and "abc" or
        /// null make int.Parse throw, which the catch maps to the same constant.
        /// </summary>
        string validarValorDePos(string p)
        {
            try
            {
                int posicionNro = int.Parse(p);
                if(posicionNro >=0 && posicionNro <= 100)
                {
                    // Returns the original string, not the parsed number, so a value such as " 7
                    // ", which int.Parse accepts, keeps its spaces.
                    return p;
                }
                p = ConstantesBean.XML_CONFIG_POSICION_FIRMA_DOCUMENTO_NO_VALUE;
            }
            catch (Exception)
            {
                p = ConstantesBean.XML_CONFIG_POSICION_FIRMA_DOCUMENTO_NO_VALUE;
                return p;
            }
            return p;
        }

        /********* readFirmaXml() FIN **************/

        /********* insertFirmaToXml() START **************/
        public XmlNode insertFirmaToXml(FirmaBean firmaBean)
        {
            // Stays null only if building the node fails; if the append or save fails afterwards,
            // the built node is still returned.
            XmlNode newElem = null;
            try
            {
                newElem = ParseFirmaBeanToXmlNode(firmaBean);
                // Absolute path from the root; when FIRMA_USUARIO is missing, SelectSingleNode
                // returns null and the append throws, which the catch reports.
                doc.SelectSingleNode("/CONFIG_FIRMAONPE/FIRMA_USUARIO").AppendChild(newElem);
                doc.Save(connection.pathFileXml);

                // The hash refresh must come after the append so that it covers the new FIRMA; it
                // performs its own save as well.
                actualizarCodigoSeguridadMenu();
            }
            catch (Exception e)
            {
                // Errors are logged and shown to the user but not rethrown, so the caller only
                // sees the returned node.
                log.SetMensajeLog("Error al insertarFirmaXml:" + e.Message, true);
                MessageBox.Show(e.Message);
            }
            return newElem;
        }

        /// <summary>
        /// Builds a detached FIRMA element owned by doc, so it can be appended to doc without
        /// ImportNode; its thirteen children come in a fixed order with the id element first.
        /// </summary>
        private XmlNode ParseFirmaBeanToXmlNode(FirmaBean firmaBean)
        {
            try
            {
                var childNode = doc.CreateNode(XmlNodeType.Element, "FIRMA", null);
                log.SetMensajeLog("Insertando Nodos", false);
                
                XmlNode id = doc.CreateElement(ConstantesBean.XML_CONFIG_ID); id.InnerText = firmaBean.Id;
                XmlNode name = doc.CreateElement(ConstantesBean.XML_CONFIG_NAME); name.InnerText = firmaBean.Name;
                XmlNode nameMenuItems = doc.CreateElement(ConstantesBean.XML_CONFIG_NAME_MENU_ITEMS); nameMenuItems.InnerText = firmaBean.NameMenuItem;
                XmlNode tipoFirma = doc.CreateElement(ConstantesBean.XML_CONFIG_TIPO_FIRMA); tipoFirma.InnerText = firmaBean.TipoFirma;
                XmlNode idRazon = doc.CreateElement(ConstantesBean.XML_CONFIG_ID_RAZON); idRazon.InnerText = firmaBean.IdRazon;
                XmlNode razon = doc.CreateElement(ConstantesBean.XML_CONFIG_RAZON); razon.InnerText = firmaBean.Razon;
                XmlNode imagen = doc.CreateElement(ConstantesBean.XML_CONFIG_IMAGEN); imagen.InnerText = firmaBean.ImagenEnString;
                XmlNode posFirma = doc.CreateElement(ConstantesBean.XML_CONFIG_POS_FIRMA); posFirma.InnerText = firmaBean.PosFirma;
                XmlNode posFirmaDefX = doc.CreateElement(ConstantesBean.XML_CONFIG_POS_FIRMA_DEF_X); posFirmaDefX.InnerText = firmaBean.PosFirmaDefX;
                XmlNode posFirmaDefY = doc.CreateElement(ConstantesBean.XML_CONFIG_POS_FIRMA_DEF_Y); posFirmaDefY.InnerText = firmaBean.PosFirmaDefY;
                XmlNode byDefault = doc.CreateElement(ConstantesBean.XML_CONFIG_BY_DEFAULT); byDefault.InnerText = firmaBean.ByDefault;
                XmlNode firmaVisible = doc.CreateElement(ConstantesBean.XML_CONFIG_FIRMA_VISIBLE); firmaVisible.InnerText = firmaBean.FirmaVisible;
                XmlNode posDocu = doc.CreateElement(ConstantesBean.XML_CONFIG_POSICION_FIRMA_DOCUMENTO); posDocu.InnerText = firmaBean.posicionNumeroFirmaDocumento;

                // The order of these appends is the element order written to the file; id must
                // stay first because deleteFirmaXml compares FirstChild text with the id.
                childNode.AppendChild(id);
                childNode.AppendChild(name);
                childNode.AppendChild(nameMenuItems);
                childNode.AppendChild(tipoFirma);
                childNode.AppendChild(idRazon);
                childNode.AppendChild(razon);
                childNode.AppendChild(imagen);
                childNode.AppendChild(posFirma);
                childNode.AppendChild(posFirmaDefX);
                childNode.AppendChild(posFirmaDefY);
                childNode.AppendChild(byDefault);
                childNode.AppendChild(firmaVisible);
                childNode.AppendChild(posDocu);

                return childNode;
            }
            catch (Exception e)
            {
                // Logs and then throws a new Exception carrying only the message text, so callers
                // such as insertFirmaToXml do not receive the original exception type or stack
                // trace.
                log.SetMensajeLog("Error al parsear ParseFirmaBeanToXmlNode. " + e.Message, true);
                throw new Exception("Error al parsear ParseFirmaBeanToXmlNode. " + e.Message);
            }
        }

        /// <summary>
        /// Reads each field from the first child element with the given literal name; a missing
        /// child makes SelectSingleNode return null, the InnerText access throws, and the error is
        /// logged and rethrown with a prefixed message.
        /// </summary>
        private FirmaBean ParseXmlNodeToFirmaBean(XmlNode node)
        {
            FirmaBean firmaBean = new FirmaBean();
            try
            {
                firmaBean.Id = node.SelectSingleNode("id").InnerText;
                firmaBean.Name = node.SelectSingleNode("name").InnerText;
                firmaBean.NameMenuItem = node.SelectSingleNode("name_menuItems").InnerText;
                firmaBean.TipoFirma = node.SelectSingleNode("tipo_firma").InnerText;
                firmaBean.IdRazon = node.SelectSingleNode("id_razon").InnerText;
                firmaBean.Razon = node.SelectSingleNode("razon").InnerText;
                firmaBean.ImagenEnString = node.SelectSingleNode("imagen").InnerText;
                firmaBean.PosFirma = node.SelectSingleNode("pos_firma").InnerText;
                firmaBean.PosFirmaDefX = node.SelectSingleNode("pos_firma_def_x").InnerText;
                firmaBean.PosFirmaDefY = node.SelectSingleNode("pos_firma_def_y").InnerText;
                firmaBean.ByDefault = node.SelectSingleNode("by_default").InnerText;
                firmaBean.FirmaVisible = node.SelectSingleNode("firma_visible").InnerText;

            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error al parsear ParseXmlNodeToFirmaBean " + e.Message, true);
                throw new Exception("Error al parsear ParseXmlNodeToFirmaBean. " + e.Message);
            }
            return firmaBean;
        }


        /********* insertFirmaToXml() FIN **************/

        /********* updateFirmaXml() START **************/
        public void updateFirmaXml(FirmaBean firmaBean)
        {
            try
            {
                string id = firmaBean.Id;
                // Finds the FIRMA whose id child matches and swaps only its children for those of
                // a freshly built node, so the FIRMA element keeps its place in the list. The id
                // goes in without quotes, so for a numeric id such as 3 the predicate compares the
                // id text numerically with 3; when nothing matches, the null result throws and the
                // catch reports it.
                doc.SelectSingleNode("CONFIG_FIRMAONPE/FIRMA_USUARIO/FIRMA[id=" + id + "]").InnerXml = ParseFirmaBeanToXmlNode(firmaBean).InnerXml;
                doc.Save(connection.pathFileXml);

                // Refreshes the stored hash after the change so that elCodigoDelMenuEsCorrecto
                // keeps passing for edits made through this class.
                actualizarCodigoSeguridadMenu();
            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error updateFirmaXml. " + e.Message ,true);
                MessageBox.Show(e.Message);
            }


        }

        /********* updateFirmaXml() FIN **************/

        /*****************************************CODIGO DE SEGURIDAD */
        public bool elCodigoDelMenuEsCorrecto()
        {
            bool elCodigoDelMenuEsCorrecto = false;
            string firmaScurityXml = getFirmaUsuarioXml();
            // Hashes the current trimmed FIRMA_USUARIO markup and compares the result, ordinally
            // and case-sensitively, with the text stored in FIRMA_USUARIO_SECURITY; the two stay
            // equal as long as every change to the firmas goes through a method here that
            // refreshes the hash.
            string codigoEnString = ServiceMD5.CalculateMD5Hash(firmaScurityXml);
            string usuarioFirmaSeguridad = getFirmaUsuarioSecurity();
            if (string.Equals(codigoEnString, usuarioFirmaSeguridad))
            {
                elCodigoDelMenuEsCorrecto = true;
            }
            else
            {
                elCodigoDelMenuEsCorrecto = false;
            }
            return elCodigoDelMenuEsCorrecto;
        }


        /// <summary>
        /// Recomputes the hash over FIRMA_USUARIO's trimmed inner XML, stores it in
        /// FIRMA_USUARIO_SECURITY under the root, creating that element on first use, and saves. It
        /// must run after the FIRMA_USUARIO change is already in doc, or the stored value would
        /// describe the old content.
        /// </summary>
        private void actualizarCodigoSeguridadMenu()
        {
            try
            {
                // Calculamos el codigo de seguridad pora almacenarlo.
                string firmaScurityXml = getFirmaUsuarioXml();

                string codigoEnString = ServiceMD5.CalculateMD5Hash(firmaScurityXml);

                XmlNode firmaScurity = doc.SelectSingleNode("CONFIG_FIRMAONPE/FIRMA_USUARIO_SECURITY");
                if (firmaScurity == null)
                {
                    XmlNode newCERT = doc.CreateNode(System.Xml.XmlNodeType.Element, "FIRMA_USUARIO_SECURITY", null);
                    newCERT.InnerText = codigoEnString;
                    // Appended directly under the root, beside FIRMA_USUARIO rather than inside
                    // it, so storing the hash does not change the markup being hashed.
                    doc.DocumentElement.AppendChild(newCERT);
                }
                else
                {
                    firmaScurity.InnerText = codigoEnString;

                }
                doc.Save(connection.pathFileXml);

            }
            catch (Exception e)
            {
                // Failure is logged and shown but not rethrown, so callers such as
                // insertFirmaToXml carry on as if the refresh succeeded.
                log.SetMensajeLog("Error al actualizar el codigo de seguridad del menu" + e.Message,true);
                MessageBox.Show("Error al actualizar el codigo de seguridad del menu");
            }

        }

        /****************************************ADMIN */


        public void actualizarFirmaAdminClave(string clave)
        {
            try
            {
                // Stores the hash of the key, not the key itself, in FIRMA_ADMIN_CLAVE, creating
                // the element under the root on first use; getFirmaAdminClave later returns this
                // stored hash.
                string firmasecurityadminclave = ServiceMD5.CalculateMD5Hash(clave);
                XmlNode firmaadminclave = doc.SelectSingleNode("CONFIG_FIRMAONPE/FIRMA_ADMIN_CLAVE");
                if (firmaadminclave == null)
                {
                    XmlNode newCERT = doc.CreateNode(System.Xml.XmlNodeType.Element, "FIRMA_ADMIN_CLAVE", null);
                    newCERT.InnerText = firmasecurityadminclave;
                    doc.DocumentElement.AppendChild(newCERT);
                }
                else
                {
                    firmaadminclave.InnerText = firmasecurityadminclave;

                }
                doc.Save(connection.pathFileXml);

            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error al actualizar la contraseña" + e.Message,true);
                MessageBox.Show("Error al actualizar la contraseña");
            }
        }

        // Insertamos el nodo general tsl
        private void insertaNodoListaTsl()
        {
            try
            {
                // Adds LISTA_TSL under the root only when it is absent.
                XmlNode listaTsl = doc.SelectSingleNode("CONFIG_FIRMAONPE/LISTA_TSL");
                if (listaTsl == null)
                {
                    XmlNode nuevoNodo = doc.CreateNode(System.Xml.XmlNodeType.Element, "LISTA_TSL", null);
                    doc.DocumentElement.AppendChild(nuevoNodo);

                }
                // Saves even when the list already existed, unlike verificarExisteListaTsl, which
                // changes only the in-memory document.
                doc.Save(connection.pathFileXml);

            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error al actualizar la lista TSL del menu" + e.Message,true);
                MessageBox.Show("Error al actualizar la lista TSL del menu");
            }
        }



        public string getFirmaUsuarioXml()
        { 
            string Firma_Usuario_Xml = null;

            try
            {

                // Trims the outer whitespace of FIRMA_USUARIO's inner markup; this exact string is
                // the input of the integrity hash, and a missing element gives null through the
                // caught NullReferenceException.
                Firma_Usuario_Xml = doc.SelectSingleNode("CONFIG_FIRMAONPE/FIRMA_USUARIO").InnerXml.Trim();

            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error al obtener el codigo de seguridad:" + e.Message,true);
                Firma_Usuario_Xml = null;
            }
            return Firma_Usuario_Xml;
        }

        public string getFirmaUsuarioSecurity()
        {
            string Firma_usuario_security = null;

            try
            {
                // Stored hash text, trimmed; null if FIRMA_USUARIO_SECURITY has not been created
                // yet.
                Firma_usuario_security = doc.SelectSingleNode("CONFIG_FIRMAONPE/FIRMA_USUARIO_SECURITY").InnerText.Trim();

            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error al obtener el codigo de seguridad:" + e.Message,true);
                Firma_usuario_security = null;
            }
            return Firma_usuario_security;
        }




        public string getFirmaAdminClave()
        {
            string Firma_admin_clave = null;

            try
            {
                // Returns the stored hash of the admin key, trimmed, or null when the element is
                // absent.
                Firma_admin_clave = doc.SelectSingleNode("CONFIG_FIRMAONPE/FIRMA_ADMIN_CLAVE").InnerText.Trim();
            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error al obtener el codigo de seguridad:" + e.Message,true);
                Firma_admin_clave = null;
            }
            return Firma_admin_clave;
        }


        public string getVisibleFirmaMasiva()
        {

            string visivilidad_Firma_Masiva = null;

            try
            {
                // Null both when VISIBLE_FIRMA_MASIVA is missing and on any other error;
                // verificarExisteVisibleFirmaMasiva treats null as missing.
                visivilidad_Firma_Masiva = doc.SelectSingleNode("CONFIG_FIRMAONPE/VISIBLE_FIRMA_MASIVA").InnerText.Trim();
            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error al obtener el estado visible de firma masiva:" + e.Message,true);
                visivilidad_Firma_Masiva = null;
            }
            return visivilidad_Firma_Masiva;
        }

        public string getMensajeFirmaMasiva()
        {

            string mensaje_firma_masiva = null;

            try
            {
                // Trimmed text of MENSAJE_FIRMA_MASIVA, or null when it is absent; nothing in this
                // class creates that element.
                mensaje_firma_masiva = doc.SelectSingleNode("CONFIG_FIRMAONPE/MENSAJE_FIRMA_MASIVA").InnerText.Trim();
            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error al obtener el mensaje de firma masiva:" + e.Message,true);
                mensaje_firma_masiva = null;
            }
            return mensaje_firma_masiva;
        }

        public string getFirmaTodasLaspaginas()
        {

            string resultado_firma_todas = null;

            try
            {
                // Same pattern for FIRMA_TODAS_LAS_PAGINAS; the value is returned as text and is
                // not parsed.
                resultado_firma_todas = doc.SelectSingleNode("CONFIG_FIRMAONPE/FIRMA_TODAS_LAS_PAGINAS").InnerText.Trim();
            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error al obtener el estado de firma en todas las páginas:" + e.Message,true);
                resultado_firma_todas = null;
            }
            return resultado_firma_todas;
        }


        /********* deleteFirmaXml() START **************/

        public void deleteFirmaXml(FirmaBean firmaBean)
        {
            XmlNode Nodo = null;
            try
            {
                log.SetMensajeLog("Obtenemos el nodo raiz del documento.", false);
                XmlElement root = doc.DocumentElement;

                log.SetMensajeLog("Obtenemos la lista de todas las Firmas.", false);
                // A relative path evaluated from the document node, so it selects the FIRMA
                // children of FIRMA_USUARIO under a root named CONFIG_FIRMAONPE.
                XmlNodeList nodes = doc.SelectNodes("CONFIG_FIRMAONPE/FIRMA_USUARIO/FIRMA");
                foreach (XmlNode item in nodes)
                {
                    log.SetMensajeLog("Determinamos el nodo a modificar por medio del id firma.", false);
                    // Matches on the first child's text, which is the id only while FIRMA elements
                    // keep the order built by ParseFirmaBeanToXmlNode.
                    if (item.FirstChild.InnerText == firmaBean.Id.ToString())
                    {
                        log.SetMensajeLog("Nodo a eliminar.", false);
                        Nodo = item;
                        log.SetMensajeLog("Borrar un nodo.", false);
                        root.SelectSingleNode("/CONFIG_FIRMAONPE/FIRMA_USUARIO").RemoveChild(Nodo);
                        // Stops after the first match, so only one FIRMA with that id is removed
                        // and the loop does not continue over a list that has just changed.
                        break;
                    }
                }

                // Saves and refreshes the hash even when no FIRMA matched, in which case the
                // content itself is unchanged.
                doc.Save(connection.pathFileXml);

                actualizarCodigoSeguridadMenu();
            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error al deleteFirmaXml:" + e.Message,true);
                MessageBox.Show(e.Message);
            }
        }

        /********* deleteFirmaXml() FIN **************/


        //***************** FIRMAS  *****************//

        /********* readMotivoXml() START **************/

        public List<MotivoBean> readMotivoXml()
        {
            List<MotivoBean> listMotivos = new List<MotivoBean>();
            try
            {

                // Takes the first LISTA_MOTIVO anywhere in the document; its absence, or any
                // MOTIVO lacking id or nombre, throws, and the catch turns the result into null.
                XmlNodeList elemList = doc.GetElementsByTagName("LISTA_MOTIVO");
                XmlNodeList nodelist = (elemList[0] as XmlElement).GetElementsByTagName("MOTIVO");

                foreach (XmlElement node in nodelist)
                {
                    MotivoBean motivoBean = new MotivoBean();

                    int i = 0;

                    var xml_id = node.GetElementsByTagName("id");
                    var xml_Name = node.GetElementsByTagName("nombre");

                    motivoBean.Id = xml_id[i].InnerText;
                    motivoBean.Nombre = xml_Name[i].InnerText;
                    listMotivos.Add(motivoBean);
                }
            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error al readMotivoXml:" + e.Message,true);
                listMotivos = null;
            }
            return listMotivos;
        }


        /********* readMotivoXml() FIN **************/

        //***************** FIRMAS  *****************//

        /********* readTslXml() START **************/
        //***************** FIRMAS  *****************//
        public void verificarExisteListaTsl()
        {
            // Adds an empty LISTA_TSL under the root in memory only; no Save follows, so the file
            // changes only when a later write saves the document.
            XmlNode listaTsl = doc.SelectSingleNode("CONFIG_FIRMAONPE/LISTA_TSL");
            if (listaTsl == null)
            {
                XmlNode nuevoNodo = doc.CreateNode(System.Xml.XmlNodeType.Element, "LISTA_TSL", null);
                doc.DocumentElement.AppendChild(nuevoNodo);
            }
        }

        public void verificarExisteListaCrl()
        {
            // Same in-memory step for LISTA_CRL, used by readCrlXml before it indexes elemList[0].
            XmlNode listaCrl = doc.SelectSingleNode("CONFIG_FIRMAONPE/LISTA_CRL");
            if (listaCrl == null)
            {
                XmlNode nuevoNodo = doc.CreateNode(System.Xml.XmlNodeType.Element, "LISTA_CRL", null);
                doc.DocumentElement.AppendChild(nuevoNodo);
            }
        }

        // ***************** FIRMAS  *****************//
        public void verificarExisteListaTsa()
        {
            // Same step for TSA_SERVER, whose entries are TSM elements.
            XmlNode listaTsa = doc.SelectSingleNode("CONFIG_FIRMAONPE/TSA_SERVER");
            if (listaTsa == null)
            {
                XmlNode nuevoNodo = doc.CreateNode(System.Xml.XmlNodeType.Element, "TSA_SERVER", null);
                doc.DocumentElement.AppendChild(nuevoNodo);
            }
        }

        // ***************** FIRMA MASIVA  *****************//
        public void verificarExisteVisibleFirmaMasiva()
        {
            //Optenemos el estado de firma masiva
            string estadoFirmaMasiva = getVisibleFirmaMasiva();
            // A missing or unreadable state is replaced by a new VISIBLE_FIRMA_MASIVA holding
            // "False", and unlike the list checks this one saves the file at once.
            if (estadoFirmaMasiva == null)
            {
                XmlNode visibleFirmaMasiva = doc.CreateNode(System.Xml.XmlNodeType.Element, "VISIBLE_FIRMA_MASIVA", null);
                visibleFirmaMasiva.InnerText = System.Convert.ToString(false);
                doc.DocumentElement.AppendChild(visibleFirmaMasiva);
                doc.Save(connection.pathFileXml);
            }
        }

        public List<TslBean> readTslXml()
        {
            List<TslBean> listTsl = new List<TslBean>();
            try
            {
                // Ensures that LISTA_TSL exists so that elemList[0] below is not null for a
                // missing section.
                verificarExisteListaTsl();
                XmlNodeList elemList = doc.GetElementsByTagName("LISTA_TSL");
                XmlNodeList nodelist = (elemList[0] as XmlElement).GetElementsByTagName("TSL");

                foreach (XmlElement node in nodelist)
                {
                    TslBean tslBean = new TslBean();

                    int i = 0;

                    var xml_id = node.GetElementsByTagName("ID");
                    var xml_nombre = node.GetElementsByTagName("CACHE");

                    // The first ID and CACHE of each TSL fill Id and Nombre, the same pairing
                    // ParseTslBeanToXmlNode uses when writing.
                    tslBean.Id = xml_id[i].InnerText;
                    tslBean.Nombre = xml_nombre[i].InnerText;


                    listTsl.Add(tslBean);

                }
            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error en readTslXml" + e.Message ,true);
                listTsl = null;
            }

            return listTsl;
        }

        public List<CrlBean> readCrlXml()
        {
            List<CrlBean> listCrl = new List<CrlBean>();
            try
            {
                // Unlike the other list readers, a failure here is only logged, so listCrl is
                // returned as built so far, possibly empty, instead of null.
                verificarExisteListaCrl();
                XmlNodeList elemList = doc.GetElementsByTagName("LISTA_CRL");
                XmlNodeList nodelist = (elemList[0] as XmlElement).GetElementsByTagName("CRL");

                foreach (XmlElement node in nodelist)
                {
                    CrlBean crlBean = new CrlBean();

                    int i = 0;

                    var xml_id = node.GetElementsByTagName("ID");
                    var xml_principal = node.GetElementsByTagName("PRINCIPAL");
                    var xml_cache = node.GetElementsByTagName("CACHE");

                    crlBean.Id = xml_id[i].InnerText;
                    // PRINCIPAL maps to Nombre1 and CACHE to Nombre2, the same pairing
                    // ParseCrlBeanToXmlNode uses when writing.
                    crlBean.Nombre1 = xml_principal[i].InnerText;
                    crlBean.Nombre2 = xml_cache[i].InnerText;

                    listCrl.Add(crlBean);

                }
            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error readCrlXml." + e.Message ,true);

            }

            return listCrl;
        }

        public List<TsaBean> readTsaXml()
        {
            List<TsaBean> listTsa = new List<TsaBean>();
            try
            {
                verificarExisteListaTsa();
                XmlNodeList elemList = doc.GetElementsByTagName("TSA_SERVER");
                // Entries under TSA_SERVER are TSM elements, and each one is read for its first
                // ID, URL, USER and PASSWORD.
                XmlNodeList nodelist = (elemList[0] as XmlElement).GetElementsByTagName("TSM");

                foreach (XmlElement node in nodelist)
                {
                    TsaBean tsaBean = new TsaBean();

                    int i = 0;

                    var xml_id = node.GetElementsByTagName("ID");
                    var xml_url = node.GetElementsByTagName("URL");
                    var xml_user = node.GetElementsByTagName("USER");
                    var xml_password = node.GetElementsByTagName("PASSWORD");

                    tsaBean.Id = xml_id[i].InnerText;
                    tsaBean.Url = xml_url[i].InnerText;
                    tsaBean.User = xml_user[i].InnerText;
                    tsaBean.Password = xml_password[i].InnerText;

                    listTsa.Add(tsaBean);

                }
            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error readTsaXml" + e.Message,true);
                listTsa = null;
            }

            return listTsa;
        }

        public EstadoFirmaMasivaBean readVisibleFirmaMasivaXml()
        {
            EstadoFirmaMasivaBean estadoFirmaMasivaBean = new EstadoFirmaMasivaBean();

            try
            {
                // May append and save a default "False" state first, so reading this value can
                // modify the file.
                verificarExisteVisibleFirmaMasiva();
                XmlNodeList elemList = doc.GetElementsByTagName("VISIBLE_FIRMA_MASIVA");
                // The check above normally leaves one element in place; the else branch keeps
                // "False" as the fallback if the search still finds none.
                if (elemList.Count != 0)
                {
                    estadoFirmaMasivaBean.Estado = elemList[0].InnerText;
                }
                else
                {
                    estadoFirmaMasivaBean.Estado = false.ToString();
                }

            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error readVisibleFirmaMasivaXml" + e.Message,true);
                estadoFirmaMasivaBean = null;
            }

            return estadoFirmaMasivaBean;
        }

        /********* insertTslToXml() START **************/

        public XmlNode insertTslToXml(TslBean tslBean)
        {
            XmlNode newElem = null;
            try
            {
                newElem = ParseTslBeanToXmlNode(tslBean);
                // Needs LISTA_TSL under the root; if the loaded file lacks it and no readTslXml
                // call has added it to this document, the null parent throws and the error is
                // shown.
                doc.SelectSingleNode("/CONFIG_FIRMAONPE/LISTA_TSL").AppendChild(newElem);
                // No hash refresh here: the integrity hash covers FIRMA_USUARIO only, so TSL, CRL
                // and TSA changes do not affect elCodigoDelMenuEsCorrecto.
                doc.Save(connection.pathFileXml);
            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error al insertarTslXml:" + e.Message ,true);
                MessageBox.Show(e.Message);
            }

            return newElem;
        }

        /********* updateTslToXml() START **************/

        public void updateTslToXml(TslBean tslBean)
        {
            try
            {
                string id = tslBean.Id;
                // Same child-swap update as updateFirmaXml, keyed on the ID child of each TSL; the
                // unquoted id makes a numeric id compare numerically.
                doc.SelectSingleNode("CONFIG_FIRMAONPE/LISTA_TSL/TSL[ID=" + id + "]").InnerXml = ParseTslBeanToXmlNode(tslBean).InnerXml;
                doc.Save(connection.pathFileXml);
            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error updateTslXml. " + e.Message ,true);
                MessageBox.Show(e.Message);
            }

        }

        /********* updateTslToXml() FIN **************/
        private XmlNode ParseTslBeanToXmlNode(TslBean tslBean)
        {
            XmlNode childNode = null;
            try
            {
                // Builds a detached TSL element with ID first and CACHE second; deleteIdTslXml
                // relies on ID being the first child.
                childNode = doc.CreateNode(System.Xml.XmlNodeType.Element, "TSL", null);
                log.SetMensajeLog("Insertando Nodos", false);
                XmlNode id = doc.CreateElement("ID"); id.InnerText = tslBean.Id;
                XmlNode cache = doc.CreateElement("CACHE"); cache.InnerText = tslBean.Nombre;

                childNode.AppendChild(id);
                childNode.AppendChild(cache);
            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error al parsear ParseTslBeanToXmlNode. " + e.Message ,true);
                throw new Exception("Error al parsear ParseTslBeanToXmlNode. " + e.Message);
            }
            return childNode;
        }



        /********* insertCrlToXml() START **************/
        public XmlNode insertCrlToXml(CrlBean crlBean)
        {
            XmlNode newElem = null;
            try
            {
                newElem = ParseCrlBeanToXmlNode(crlBean);
                // Needs LISTA_CRL under the root, which readCrlXml adds in memory when it is
                // missing.
                doc.SelectSingleNode("/CONFIG_FIRMAONPE/LISTA_CRL").AppendChild(newElem);
                doc.Save(connection.pathFileXml);
            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error al insertarCrlXml:" + e.Message ,true);
                MessageBox.Show(e.Message);
            }

            return newElem;
        }

        /********* updateCrlToXml() START **************/
        public void updateCrlToXml(CrlBean crlBean)
        {
            try
            {
                string id = crlBean.Id;
                // Replaces the children of the CRL whose ID matches and leaves the CRL element
                // itself in place.
                doc.SelectSingleNode("CONFIG_FIRMAONPE/LISTA_CRL/CRL[ID=" + id + "]").InnerXml = ParseCrlBeanToXmlNode(crlBean).InnerXml;
                doc.Save(connection.pathFileXml);
            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error updateTslXml. " + e.Message,true);
                MessageBox.Show(e.Message);
            }
        }



        private XmlNode ParseCrlBeanToXmlNode(CrlBean crlBean)
        {
            XmlNode childNode = null;
            try
            {
                // CRL element with the children ID, PRINCIPAL and CACHE in that order; ID must
                // stay first for deleteIdCrlXml.
                childNode = doc.CreateNode(System.Xml.XmlNodeType.Element, "CRL", null);
                log.SetMensajeLog("Insertando Nodos", false);
                XmlNode id = doc.CreateElement("ID"); id.InnerText = crlBean.Id;
                XmlNode principal = doc.CreateElement("PRINCIPAL"); principal.InnerText = crlBean.Nombre1;
                XmlNode cache = doc.CreateElement("CACHE"); cache.InnerText = crlBean.Nombre2;

                childNode.AppendChild(id);
                childNode.AppendChild(principal);
                childNode.AppendChild(cache);
            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error al parsear ParseCrlBeanToXmlNode. " + e.Message ,true);
                throw new Exception("Error al parsear ParseCrlBeanToXmlNode. " + e.Message);
            }
            return childNode;
        }

        /********* insertTsaToXml() START **************/
        public XmlNode insertTsaToXml(TsaBean tsaBean)
        {
            XmlNode newElem = null;
            try
            {
                newElem = ParseTsaBeanToXmlNode(tsaBean);
                // Needs TSA_SERVER under the root, which readTsaXml adds in memory when it is
                // missing.
                doc.SelectSingleNode("/CONFIG_FIRMAONPE/TSA_SERVER").AppendChild(newElem);
                doc.Save(connection.pathFileXml);
            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error al insertarTsaXml:" + e.Message ,true);
                MessageBox.Show(e.Message);
            }

            return newElem;
        }

        public void updateTsaToXml(TsaBean tsaBean)
        {
            try
            {
                string id = tsaBean.Id;
                // Matches the TSM by its ID under TSA_SERVER and replaces its children in place.
                doc.SelectSingleNode("CONFIG_FIRMAONPE/TSA_SERVER/TSM[ID=" + id + "]").InnerXml = ParseTsaBeanToXmlNode(tsaBean).InnerXml;
                doc.Save(connection.pathFileXml);
            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error updateTsaXml. " + e.Message,true);
                MessageBox.Show(e.Message);
            }
        }


        private XmlNode ParseTsaBeanToXmlNode(TsaBean tsaBean)
        {
            XmlNode childNode = null;
            try
            {
                // TSM element with the children ID, URL, USER and PASSWORD; ID comes first for
                // deleteIdTsaXml.
                childNode = doc.CreateNode(System.Xml.XmlNodeType.Element, "TSM", null);
                log.SetMensajeLog("Insertando Nodos", false);
                XmlNode id = doc.CreateElement("ID"); id.InnerText = tsaBean.Id;
                XmlNode url = doc.CreateElement("URL"); url.InnerText = tsaBean.Url;
                XmlNode usuario = doc.CreateElement("USER"); usuario.InnerText = tsaBean.User;
                XmlNode password = doc.CreateElement("PASSWORD"); password.InnerText = tsaBean.Password;

                childNode.AppendChild(id);
                childNode.AppendChild(url);
                childNode.AppendChild(usuario);
                childNode.AppendChild(password);

            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error al parsear ParseTsaBeanToXmlNode. " + e.Message ,true);
                throw new Exception("Error al parsear ParseTsaBeanToXmlNode. " + e.Message);
            }
            return childNode;
        }

        public void deleteIdTslXml(TslBean tslBean)
        {
            XmlNode Nodo;
            try
            {
                log.SetMensajeLog("Obtenemos el nodo raiz del documento.", false);
                XmlElement root = doc.DocumentElement;

                log.SetMensajeLog("Obtenemos la lista de todas las Firmas.", false);
                XmlNodeList nodes = doc.SelectNodes("CONFIG_FIRMAONPE/LISTA_TSL/TSL");
                foreach (XmlNode item in nodes)
                {
                    log.SetMensajeLog("Determinamos el nodo a modificar por medio del id firma.", false);
                    // Compares each TSL's first child text with the bean's Id and removes every
                    // match, since the loop has no break; the file is saved whether or not
                    // anything matched.
                    if (item.FirstChild.InnerText == tslBean.Id.ToString())
                    {
                        log.SetMensajeLog("Nodo a eliminar.", false);
                        Nodo = item;
                        log.SetMensajeLog("Borrar un nodo.", false);
                        root.SelectSingleNode("/CONFIG_FIRMAONPE/LISTA_TSL").RemoveChild(Nodo);

                    }
                }
                doc.Save(connection.pathFileXml);
            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error al delelteIdTslXml:" + e.Message ,true);
                MessageBox.Show(e.Message);
            }
        }

        public void deleteTslXml(TslBean tslBean)
        {
            XmlNode Nodo;
            try
            {
                log.SetMensajeLog("Obtenemos el nodo raiz del documento.", false);
                XmlElement root = doc.DocumentElement;

                log.SetMensajeLog("Obtenemos la lista de todas las Firmas.", false);
                XmlNodeList nodes = doc.SelectNodes("CONFIG_FIRMAONPE/LISTA_TSL/TSL");
                // Removes each TSL under LISTA_TSL in turn, leaving the list element itself in
                // place and empty before the save.
                foreach (XmlNode item in nodes)
                {

                    log.SetMensajeLog("Nodo a eliminar.", false);
                    Nodo = item;
                    log.SetMensajeLog("Borrar un nodo.", false);
                    root.SelectSingleNode("/CONFIG_FIRMAONPE/LISTA_TSL").RemoveChild(Nodo);
                }
                doc.Save(connection.pathFileXml);
            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error al deleteTslXml:" + e.Message ,true);
                MessageBox.Show(e.Message);
            }
        }

        public void deleteIdCrlXml(CrlBean crlBean)
        {
            XmlNode Nodo;
            try
            {
                log.SetMensajeLog("Obtenemos el nodo raiz del documento.", false);
                XmlElement root = doc.DocumentElement;

                log.SetMensajeLog("Obtenemos la lista de todas las Firmas.", false);
                XmlNodeList nodes = doc.SelectNodes("CONFIG_FIRMAONPE/LISTA_CRL/CRL");
                foreach (XmlNode item in nodes)
                {
                    log.SetMensajeLog("Determinamos el nodo a modificar por medio del id firma.", false);
                    // Same id match as deleteIdTslXml, here for CRL entries; every entry with that
                    // ID is removed.
                    if (item.FirstChild.InnerText == crlBean.Id.ToString())
                    {
                        log.SetMensajeLog("Nodo a eliminar.", false);
                        Nodo = item;
                        log.SetMensajeLog("Borrar un nodo.", false);
                        root.SelectSingleNode("/CONFIG_FIRMAONPE/LISTA_CRL").RemoveChild(Nodo);

                    }
                }
                doc.Save(connection.pathFileXml);
            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error al delteIdCrlXml:" + e.Message ,true);
                MessageBox.Show(e.Message);
            }

        }

        public void deleteCrlXml(CrlBean crlBean)
        {
            XmlNode Nodo;
            try
            {
                log.SetMensajeLog("Obtenemos el nodo raiz del documento.", false);
                XmlElement root = doc.DocumentElement;

                log.SetMensajeLog("Obtenemos la lista de todas las Firmas.", false);
                XmlNodeList nodes = doc.SelectNodes("CONFIG_FIRMAONPE/LISTA_CRL/CRL");
                // Removes each CRL child, leaving LISTA_CRL present but empty.
                foreach (XmlNode item in nodes)
                {

                    log.SetMensajeLog("Nodo a eliminar.", false);
                    Nodo = item;
                    log.SetMensajeLog("Borrar un nodo.", false);
                    root.SelectSingleNode("/CONFIG_FIRMAONPE/LISTA_CRL").RemoveChild(Nodo);

                }
                doc.Save(connection.pathFileXml);
            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error al deleteCrlXml:" + e.Message ,true);
                MessageBox.Show(e.Message);
            }

        }

        public void deleteIdTsaXml(TsaBean tsaBean)
        {
            XmlNode Nodo;
            try
            {
                log.SetMensajeLog("Obtenemos el nodo raiz del documento.", false);
                XmlElement root = doc.DocumentElement;

                log.SetMensajeLog("Obtenemos la lista de todas las Firmas.", false);
                XmlNodeList nodes = doc.SelectNodes("CONFIG_FIRMAONPE/TSA_SERVER/TSM");
                foreach (XmlNode item in nodes)
                {
                    log.SetMensajeLog("Determinamos el nodo a modificar por medio del id firma.", false);
                    // Same id match for TSM entries under TSA_SERVER; every entry with that ID is
                    // removed.
                    if (item.FirstChild.InnerText == tsaBean.Id.ToString())
                    {
                        log.SetMensajeLog("Nodo a eliminar.", false);
                        Nodo = item;
                        log.SetMensajeLog("Borrar un nodo.", false);
                        root.SelectSingleNode("/CONFIG_FIRMAONPE/TSA_SERVER").RemoveChild(Nodo);
                    }
                }
                doc.Save(connection.pathFileXml);
            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error al delteIdTsaXml:" + e.Message ,true);
                MessageBox.Show(e.Message);
            }
        }

        public void deleteTsaXml(TsaBean tsaBean)
        {
            XmlNode Nodo;
            try
            {
                log.SetMensajeLog("Obtenemos el nodo raiz del documento.", false);
                XmlElement root = doc.DocumentElement;

                log.SetMensajeLog("Obtenemos la lista de todas las Firmas.", false);
                XmlNodeList nodes = doc.SelectNodes("CONFIG_FIRMAONPE/TSA_SERVER/TSM");
                // Removes each TSM child, leaving TSA_SERVER present but empty.
                foreach (XmlNode item in nodes)
                {

                    log.SetMensajeLog("Nodo a eliminar.", false);
                    Nodo = item;
                    log.SetMensajeLog("Borrar un nodo.", false);
                    root.SelectSingleNode("/CONFIG_FIRMAONPE/TSA_SERVER").RemoveChild(Nodo);

                }
                doc.Save(connection.pathFileXml);
            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error al delteTsaXml:" + e.Message ,true);
                MessageBox.Show(e.Message);
            }
        }

        /********* deleteTslXml() FIN **************/


        /**PROVISIONAL SOLUCION, SERVICIOS DE UN SOLO USO **/

        public List<TipoFirmaBean> getTipoFirma()
        {
            // A fixed list of six signature types built in code rather than read from the XML.
            var lista = new List<TipoFirmaBean>
                { 
                    new TipoFirmaBean
                    {
                        Id = "FIRMA_NUM",
                        Name = "Numero y Firma Documento",
                    },
                    new TipoFirmaBean
                    {
                        Id = "FIRMA_BASICO",
                        Name = "Firma Documento"
                    },

                    new TipoFirmaBean
                    {
                        Id = "VB_FIRMA",
                        Name = "V° B° Documento",
                    },

                    new TipoFirmaBean
                    {
                        Id = "FIRMA_AVA",
                        Name = "Firma Avanzada",
                    },

                    new TipoFirmaBean
                    {
                        Id = "VB_AVA",
                        Name = "V° B° Avanzado",
                    },
                    
                    new TipoFirmaBean
                    {
                        Id = "FIRMA_REC",
                        Name = "Firma Recepción",
                    }
                };

            
            int i = 0;
            // Numbers the entries 1 to 6 in list order through the captured counter: FIRMA_NUM
            // gets 1 and FIRMA_REC gets 6, so inserting or moving an entry renumbers every entry
            // after it.
            lista.ForEach(x => x.TipFirmaId = ++i);

            return lista;

        }

        public List<UbicacionBean> getUbicacion()
        {
            // Two fixed location options with names only; no id is set.
            return new List<UbicacionBean>{ 
                new UbicacionBean{Name = "Primera Página"},
                new UbicacionBean{Name = "Página Actual"},
            };
        }

        public DataConfigurar getDatosToDataConfigurar()
        {
            DataConfigurar dataConfigurar = new DataConfigurar();
            try
            {
                dataConfigurar.TipoFirma = getTipoFirma();
                dataConfigurar.Ubicacion = getUbicacion();
                // The integrity check runs before any firma is read, so a FIRMA_USUARIO whose hash
                // no longer matches stops the whole load with an exception.
                if (!elCodigoDelMenuEsCorrecto())
                {
                    throw new Exception("Error alguien modifico el menu del usuario de manera externa. Comuniquese con soporte técnico.");
                }
                dataConfigurar.ListFirmaBean = readFirmaXml();
                // Firmas and motivos are required: a null from either reader aborts the load.
                if (dataConfigurar.ListFirmaBean == null)
                {
                    log.SetMensajeLog("Error en cargar el menu xml. getDatosToDataConfigurar.", true);
                    throw new Exception("Error en cargar el menu xml. getDatosToDataConfigurar.");
                }
                dataConfigurar.ListMotivoBean = readMotivoXml();
                if (dataConfigurar.ListMotivoBean == null)
                {
                    log.SetMensajeLog("Error en cargar el menu xml. getDatosToDataConfigurar.", true);
                    throw new Exception("Error en cargar el menu xml. getDatosToDataConfigurar.");
                }

                // The TSL, CRL and TSA lists and the bulk-signing values are not checked, so these
                // properties can be null; these readers may also add missing sections to doc and,
                // for VISIBLE_FIRMA_MASIVA, save the file.
                dataConfigurar.ListTsl = readTslXml();

                dataConfigurar.ListCrl = readCrlXml();

                dataConfigurar.ListTsa = readTsaXml();

                dataConfigurar.EstadoFirmaMasiva = readVisibleFirmaMasivaXml();

                dataConfigurar.mensajeFirmaMasiva = getMensajeFirmaMasiva();

                dataConfigurar.estadoFirmaTodasLasPaginas = getFirmaTodasLaspaginas();

            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error en DataConfigurar." + e.Message,true);
                // Every failure, including the ones thrown above, is logged and rethrown with a
                // further "Error en DataConfigurar." prefix on the message, and the original
                // exception is not attached.
                throw new Exception("Error en DataConfigurar." + e.Message);
            }

            return dataConfigurar;
        }


        /******** estiloXml() INICIO *****/

        public List<EstiloBean> readEstiloXml()
        {
            List<EstiloBean> listEstilo = new List<EstiloBean>();
            try
            {

                // Same pattern for LISTA_ESTILO: each ESTILO gives its first id, color and codigo,
                // and a missing section or child makes the result null.
                XmlNodeList elemList = doc.GetElementsByTagName("LISTA_ESTILO");
                XmlNodeList nodelist = (elemList[0] as XmlElement).GetElementsByTagName("ESTILO");

                foreach (XmlElement node in nodelist)
                {
                    EstiloBean estiloBean = new EstiloBean();

                    int i = 0;

                    var xml_id = node.GetElementsByTagName("id");
                    var xml_color = node.GetElementsByTagName("color");
                    var xml_codigo = node.GetElementsByTagName("codigo");

                    estiloBean.Id = xml_id[i].InnerText;
                    estiloBean.Color = xml_color[i].InnerText;
                    estiloBean.Codigo = xml_codigo[i].InnerText;



                    listEstilo.Add(estiloBean);

                }
            }
            catch (Exception e)
            {
                log.SetMensajeLog("error en readEstiloXml: " + e.Message ,true);
                listEstilo = null;
            }

            return listEstilo;
        }
        /******** estiloXml() FIN *****/
    }
}
