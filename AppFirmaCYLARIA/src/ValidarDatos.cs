/*
 * Turns a signature profile (FirmaBean) and the run's parameters (EjecutaParam) into the
 * DatosFirmaBean that describes one signing job: copied text fields, a signature kind in
 * IdTipoFirma, a position and page where given, the signature image and the output PDF path. The
 * kind is chosen in two passes. The first pass goes by the requested mode in inTipo, which also
 * picks the bracketed tag added to the output file name. The second pass goes by the profile's own
 * TipoFirma and overrides the first for every profile kind except FIRMA_NUM. validaBeanXml throws
 * FirmaException on a mode/profile mismatch, while validaBeanXml2 records it and still builds the
 * rest; both may change the objects passed in.
 */
using CertUtil;
using System;
using System.Windows;
using System.IO;

namespace AppFirmaCYLARIA
{
   internal class ValidarDatos
    {

        /// <summary>
        /// Logger named after this class's type.
        /// </summary>
        public LogUtil.Log log = new LogUtil.Log(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString());
        ConvertirImagen convertirImagen = new ConvertirImagen();
        /// <summary>
        /// Supplies the default signature image when the profile's image file can't be loaded from
        /// disk.
        /// </summary>
        LeerImagen leerImagen = new LeerImagen();
        /// <summary>
        /// Provides userFolderPathImage, the folder prefix joined to the profile's image file name.
        /// </summary>
        ServiceUtils serviceUtil = new ServiceUtils();

        /// <summary>
        /// Throws FirmaException, always with the same message, when inTipo is 1, 2 or 4 but the
        /// profile kind doesn't belong to that mode. firmarCarpeta switches the output from a file
        /// beside the source to a file in a parallel folder.
        /// </summary>
        public DatosFirmaBean validaBeanXml(FirmaBean firmaBean, EjecutaParam firmaParam, bool firmarCarpeta = false)
        {
            DatosFirmaBean datFirmaBean = new DatosFirmaBean();
            {
                // Tag inserted before .pdf in the output name. It stays [F] unless a mode below
                // changes it, and folder signing forces it back to [F].
                string tipoFirmaB = "[F]";
                datFirmaBean.IdFirma = firmaBean.Id;
                datFirmaBean.Motivo = firmaBean.Razon;
                // Copied before the mode 1 branch may clear firmaBean.PosFirma, so the result
                // keeps the profile's position even in that case.
                datFirmaBean.IdPosicionFirma = firmaBean.PosFirma;
                datFirmaBean.Visible = Convert.ToBoolean(firmaBean.FirmaVisible);
                // Default style; only the numbered case below switches it to
                // GraphicAndDescriptionAndNumber.
                datFirmaBean.Tipo = TipoFirmaEstilo.GraphicAndDescription;
                datFirmaBean.NombreCampoFirma = "FirmaDigital";
                datFirmaBean.pdfOrigen = firmaParam.rutaPdf;
                datFirmaBean.Cargo = firmaParam.cargo;
                datFirmaBean.margenSuperior = firmaParam.margenSuperior;
                /*adicionales de firma*/
                datFirmaBean.Area = firmaBean.Area;
                datFirmaBean.Telefono = firmaBean.Telefono;
                datFirmaBean.Anexo = firmaBean.Anexo;
                datFirmaBean.Url = firmaBean.Url;
            
                // A missing mode is written back into the caller's firmaParam as 0, which falls
                // through to the final else: plain signature, tag [F].
                if (firmaParam.inTipo == null)
                {
                    firmaParam.inTipo = "0";
                }
                // Mode 1 accepts only FIRMA_NUM profiles. With a document number it builds a
                // numbered signature whose FechaDoc joins place and date, e.g. deLugar "Sede" and
                // fechaDoc "D" give "Sede, D".
                if (firmaParam.inTipo == "1")
                {
                    tipoFirmaB = "[NF]";
                    if (firmaBean.TipoFirma == "FIRMA_NUM")
                    {
                        if (firmaParam.numeroDoc != null)
                        {
                            datFirmaBean.Lugar = firmaParam.deLugar;
                            datFirmaBean.NumeroDoc = firmaParam.numeroDoc;
                            datFirmaBean.FechaDoc = firmaParam.deLugar + ", " + firmaParam.fechaDoc;
                            datFirmaBean.IdTipoFirma = "FIRMA_NUM";
                            datFirmaBean.Tipo = TipoFirmaEstilo.GraphicAndDescriptionAndNumber;
                            // inNumerar N keeps the document data but downgrades to a basic
                            // unnumbered signature and clears the caller's PosFirma. Since
                            // FIRMA_NUM skips the second pass, this choice stands.
                            if (firmaParam.inNumerar == "N")
                            {
                                datFirmaBean.Tipo = TipoFirmaEstilo.GraphicAndDescription;
                                datFirmaBean.IdTipoFirma = "FIRMA_BASICO";
                                firmaBean.PosFirma = null;
                            }
                        }
                        else
                        {
                            // Without a document number the mode falls back to a basic signature
                            // and the plain [F] tag.
                            datFirmaBean.IdTipoFirma = "FIRMA_BASICO";
                            tipoFirmaB = "[F]";
                        }
                    }
                    else
                    {
                        throw new FirmaException("Opción no válida para Firmar Documento.");
                    }

                }
                else if (firmaParam.inTipo == "2")
                {
                    // Mode 2 accepts only VB_FIRMA. With no PosFirma, or an empty PosFirmaDefX, it
                    // becomes VB_DIN with the separate field name VistoDigital; the second pass
                    // applies the same rule again.
                    tipoFirmaB = "[VF]";
                    if (firmaBean.TipoFirma == "VB_FIRMA")
                    {
                        datFirmaBean.IdTipoFirma = firmaBean.TipoFirma;
                        if ((firmaBean.PosFirma == null) || (firmaBean.PosFirmaDefX == ""))
                        {
                            datFirmaBean.IdTipoFirma = "VB_DIN";
                            datFirmaBean.NombreCampoFirma = "VistoDigital";
                          
                        }
                    }
                    else 
                    {
                        throw new FirmaException("Opción no válida para Firmar Documento.");
                    }
                }
                else if (firmaParam.inTipo == "3")
                {
                    // Mode 3 rejects nothing. It sets the [AF] tag and, for a FIRMA_NUM profile
                    // (which the second pass skips), the basic kind; any other profile gets its
                    // kind from the second pass.
                    tipoFirmaB = "[AF]";
                    datFirmaBean.NombreCampoFirma = "FirmaDigital";
                    if (firmaBean.TipoFirma == "FIRMA_NUM")
                    {
                        datFirmaBean.IdTipoFirma = "FIRMA_BASICO";
                    }
                    
                }
                else if (firmaParam.inTipo == "4")
                {
                    // Mode 4 accepts only FIRMA_REC, but the second pass may still turn it into
                    // FIRMA_POS when a position is set.
                    tipoFirmaB = "[RF]";  
                    if (firmaBean.TipoFirma == "FIRMA_REC")
                    {
                        datFirmaBean.IdTipoFirma = "FIRMA_REC";
                    }
                    else
                    {
                        throw new FirmaException("Opción no válida para Firmar Documento.");
                    }

                }
                else
                { 
                    // Modes other than 1 to 4, including a null mode turned into 0, sign as basic
                    // unless the second pass decides otherwise.
                    tipoFirmaB = "[F]";
                    datFirmaBean.IdTipoFirma = "FIRMA_BASICO"; 
                }

                /*firmabean*/
                if (!(firmaBean.TipoFirma == "FIRMA_NUM")) //no corresponde número doc
                {
                    // The second pass overrides whatever the mode chose. For example, mode 4 with
                    // a FIRMA_REC profile, a PosFirma and PosFirmaDefX "120" ends as FIRMA_POS,
                    // while the tag stays [RF].
                    if (firmaBean.TipoFirma == "FIRMA_BASICO")
                    {
                        datFirmaBean.IdTipoFirma = firmaBean.TipoFirma;
                        // A position counts unless PosFirma is null or PosFirmaDefX is empty text.
                        // A null PosFirmaDefX with PosFirma set compares unequal to "" and so
                        // gives FIRMA_POS.
                        if ((firmaBean.PosFirma == null) || (firmaBean.PosFirmaDefX == ""))
                        {
                            datFirmaBean.IdTipoFirma = "FIRMA_BASICO";
                        }
                        else
                        {
                            datFirmaBean.IdTipoFirma = "FIRMA_POS";
                        }
                    }
                    else if (firmaBean.TipoFirma == "VB_FIRMA")
                    {
                        datFirmaBean.IdTipoFirma = firmaBean.TipoFirma;
                        if ((firmaBean.PosFirma == null) || (firmaBean.PosFirmaDefX == ""))
                        {
                            datFirmaBean.IdTipoFirma = "VB_DIN";
                            datFirmaBean.NombreCampoFirma = "VistoDigital";
                        }
                    }
                    else if (firmaBean.TipoFirma == "FIRMA_AVA")
                    {
                        // The AVA kinds need a page number above 0; with npag 0 or negative they
                        // fall back to a basic signature with no position. With npag 3, pfx 100
                        // and pfy 200, the box is PosicionBean(100, 200, 100, 200) on page 3.
                        if (firmaParam.npag <= 0)
                        {
                            datFirmaBean.IdTipoFirma = "FIRMA_BASICO";
                        }
                        else
                        {
                            datFirmaBean.PosicionXY = new PosicionBean(firmaParam.pfx, firmaParam.pfy, firmaParam.pfx, firmaParam.pfy);
                            datFirmaBean.PageFirma = firmaParam.npag;
                            datFirmaBean.IdTipoFirma = "FIRMA_AVA";
                        }
                    }
                    else if (firmaBean.TipoFirma == "VB_AVA")
                    {
                        // Same page rule as FIRMA_AVA, ending as VB_AVA when npag is positive.
                        if (firmaParam.npag <= 0)
                        {
                            datFirmaBean.IdTipoFirma = "FIRMA_BASICO";
                        }
                        else 
                        {
                            datFirmaBean.PosicionXY = new PosicionBean(firmaParam.pfx, firmaParam.pfy, firmaParam.pfx, firmaParam.pfy);
                            datFirmaBean.PageFirma = firmaParam.npag;
                            datFirmaBean.IdTipoFirma = "VB_AVA";
                        }
                    }
                    else if (firmaBean.TipoFirma == "FIRMA_REC")
                    {
                        // FIRMA_REC with a position becomes FIRMA_POS, just as FIRMA_BASICO does.
                        datFirmaBean.IdTipoFirma = firmaBean.TipoFirma;
                        if ((firmaBean.PosFirma == null) || (firmaBean.PosFirmaDefX == ""))
                        {
                            datFirmaBean.IdTipoFirma = "FIRMA_REC";
                            
                        }
                        else
                        {
                            datFirmaBean.IdTipoFirma = "FIRMA_POS";
                        }
                    }
                    else
                    {
                        // Any other profile kind, including a null TipoFirma, is signed as a basic
                        // signature.
                        datFirmaBean.IdTipoFirma = "FIRMA_BASICO";
                    }
                }

                // Plain concatenation with no separator added. With an empty ImagenEnString the
                // path is the folder itself; File.Exists returns false for a folder, so the
                // default image is used.
                var fileGraphicFirma = this.serviceUtil.userFolderPathImage + firmaBean.ImagenEnString;
                var imagenFirma = getImagen(fileGraphicFirma);
                datFirmaBean.ImagenFirma = imagenFirma;

                /*funcionalidad*/
                if (firmarCarpeta)
                {
                    // Folder signing always uses [F] and targets a sibling folder named after the
                    // source folder, so C:\docs\a.pdf becomes C:\docs[F]\a[F].pdf. Only the path
                    // is built here.
                    tipoFirmaB = "[F]";
                    FileInfo fi = new FileInfo(firmaParam.rutaPdf);
                    string directoryName = fi.DirectoryName;
                    // Drops the last four characters, which for a name ending in .pdf is the
                    // extension. A name shorter than four characters makes Substring throw
                    // ArgumentOutOfRangeException.
                    string nameFilePdf = fi.Name.Substring(0, fi.Name.Length- 4);
                    string carpOutput = directoryName + tipoFirmaB;
                    string nuevaRuta = carpOutput + "\\" + nameFilePdf + tipoFirmaB + ".pdf";
                    datFirmaBean.pdfFirma = nuevaRuta;
                }
                else
                {
                    // Single-file mode writes beside the source, so C:\docs\a.pdf in mode 2
                    // becomes C:\docs\a[VF].pdf.
                    var pathNuevoPdf = (firmaParam.rutaPdf.Substring(0, firmaParam.rutaPdf.Length - 4) + tipoFirmaB) + ".pdf";
                    datFirmaBean.pdfFirma = pathNuevoPdf;  
                }
               
                return datFirmaBean;
            }
        }

        /// <summary>
        /// Same mapping, image lookup and output path as validaBeanXml, but a mode/profile mismatch
        /// sets estadoValidacion to false with the message instead of throwing. Callers must
        /// therefore check estadoValidacion, because a DatosFirmaBean is returned either way.
        /// </summary>
        public DatosFirmaBean validaBeanXml2(FirmaBean firmaBean, EjecutaParam firmaParam, bool firmarCarpeta = false)
        {
            DatosFirmaBean datFirmaBean = new DatosFirmaBean();
            {
                // Starts as valid; only the three mismatch branches below set it to false, and
                // nothing later resets it.
                datFirmaBean.estadoValidacion = true;
                datFirmaBean.mensajeValidacion = "";
                string tipoFirmaB = "[F]";
                datFirmaBean.IdFirma = firmaBean.Id;
                datFirmaBean.Motivo = firmaBean.Razon;
                datFirmaBean.IdPosicionFirma = firmaBean.PosFirma;
                datFirmaBean.Visible = Convert.ToBoolean(firmaBean.FirmaVisible);
                datFirmaBean.Tipo = TipoFirmaEstilo.GraphicAndDescription;
                datFirmaBean.NombreCampoFirma = "FirmaDigital";
                datFirmaBean.pdfOrigen = firmaParam.rutaPdf;
                datFirmaBean.Cargo = firmaParam.cargo;
                datFirmaBean.margenSuperior = firmaParam.margenSuperior;
                /*adicionales de firma*/
                datFirmaBean.Area = firmaBean.Area;
                datFirmaBean.Telefono = firmaBean.Telefono;
                datFirmaBean.Anexo = firmaBean.Anexo;
                datFirmaBean.Url = firmaBean.Url;

                if (firmaParam.inTipo == null)
                {
                    firmaParam.inTipo = "0";
                }
                if (firmaParam.inTipo == "1")
                {
                    tipoFirmaB = "[NF]";
                    if (firmaBean.TipoFirma == "FIRMA_NUM")
                    {
                        if (firmaParam.numeroDoc != null)
                        {
                            datFirmaBean.Lugar = firmaParam.deLugar;
                            datFirmaBean.NumeroDoc = firmaParam.numeroDoc;
                            datFirmaBean.FechaDoc = firmaParam.deLugar + ", " + firmaParam.fechaDoc;
                            datFirmaBean.IdTipoFirma = "FIRMA_NUM";
                            datFirmaBean.Tipo = TipoFirmaEstilo.GraphicAndDescriptionAndNumber;
                            if (firmaParam.inNumerar == "N")
                            {
                                datFirmaBean.Tipo = TipoFirmaEstilo.GraphicAndDescription;
                                datFirmaBean.IdTipoFirma = "FIRMA_BASICO";
                                firmaBean.PosFirma = null;
                            }
                        }
                        else
                        {
                            datFirmaBean.IdTipoFirma = "FIRMA_BASICO";
                            tipoFirmaB = "[F]";
                        }
                    }
                    else
                    {
                        // The mismatch is recorded and processing continues with the [NF] tag. The
                        // profile isn't FIRMA_NUM here, so the second pass still sets IdTipoFirma.
                        datFirmaBean.estadoValidacion = false;
                        datFirmaBean.mensajeValidacion = "Opción no válida para Firmar Documento.";
                    }

                }
                else if (firmaParam.inTipo == "2")
                {
                    tipoFirmaB = "[VF]";
                    if (firmaBean.TipoFirma == "VB_FIRMA")
                    {
                        datFirmaBean.IdTipoFirma = firmaBean.TipoFirma;
                        if ((firmaBean.PosFirma == null) || (firmaBean.PosFirmaDefX == ""))
                        {
                            datFirmaBean.IdTipoFirma = "VB_DIN";
                            datFirmaBean.NombreCampoFirma = "VistoDigital";
                        }
                    }
                    else
                    {
                        // If a FIRMA_NUM profile arrives with mode 2 or mode 4, the second pass is
                        // also skipped, so this method never assigns IdTipoFirma for it.
                        datFirmaBean.estadoValidacion = false;
                        datFirmaBean.mensajeValidacion = "Opción no válida para Firmar Documento.";
                    }
                }
                else if (firmaParam.inTipo == "3")
                {
                    tipoFirmaB = "[AF]";
                    datFirmaBean.NombreCampoFirma = "FirmaDigital";
                    if (firmaBean.TipoFirma == "FIRMA_NUM")
                    {
                        datFirmaBean.IdTipoFirma = "FIRMA_BASICO";
                    }
                }
                else if (firmaParam.inTipo == "4")
                {
                    tipoFirmaB = "[RF]";
                    if (firmaBean.TipoFirma == "FIRMA_REC")
                    {
                        datFirmaBean.IdTipoFirma = "FIRMA_REC";
                    }
                    else
                    {
                        datFirmaBean.estadoValidacion = false;
                        datFirmaBean.mensajeValidacion = "Opción no válida para Firmar Documento.";
                    }

                }
                else
                {
                    tipoFirmaB = "[F]";
                    datFirmaBean.IdTipoFirma = "FIRMA_BASICO";
                }

                /*firmabean*/
                if (!(firmaBean.TipoFirma == "FIRMA_NUM")) //no corresponde número doc
                {
                    if (firmaBean.TipoFirma == "FIRMA_BASICO")
                    {
                        datFirmaBean.IdTipoFirma = firmaBean.TipoFirma;
                        if ((firmaBean.PosFirma == null) || (firmaBean.PosFirmaDefX == ""))
                        {
                            datFirmaBean.IdTipoFirma = "FIRMA_BASICO";
                        }
                        else
                        {
                            datFirmaBean.IdTipoFirma = "FIRMA_POS";
                        }
                    }
                    else if (firmaBean.TipoFirma == "VB_FIRMA")
                    {
                        datFirmaBean.IdTipoFirma = firmaBean.TipoFirma;
                        if ((firmaBean.PosFirma == null) || (firmaBean.PosFirmaDefX == ""))
                        {
                            datFirmaBean.IdTipoFirma = "VB_DIN";
                            datFirmaBean.NombreCampoFirma = "VistoDigital";
                        }
                    }
                    else if (firmaBean.TipoFirma == "FIRMA_AVA")
                    {
                        if (firmaParam.npag <= 0)
                        {
                            datFirmaBean.IdTipoFirma = "FIRMA_BASICO";
                        }
                        else
                        {
                            datFirmaBean.PosicionXY = new PosicionBean(firmaParam.pfx, firmaParam.pfy, firmaParam.pfx, firmaParam.pfy);
                            datFirmaBean.PageFirma = firmaParam.npag;
                            datFirmaBean.IdTipoFirma = "FIRMA_AVA";
                        }
                    }
                    else if (firmaBean.TipoFirma == "VB_AVA")
                    {
                        if (firmaParam.npag <= 0)
                        {
                            datFirmaBean.IdTipoFirma = "FIRMA_BASICO";
                        }
                        else
                        {
                            datFirmaBean.PosicionXY = new PosicionBean(firmaParam.pfx, firmaParam.pfy, firmaParam.pfx, firmaParam.pfy);
                            datFirmaBean.PageFirma = firmaParam.npag;
                            datFirmaBean.IdTipoFirma = "VB_AVA";
                        }
                    }
                    else if (firmaBean.TipoFirma == "FIRMA_REC")
                    {
                        datFirmaBean.IdTipoFirma = firmaBean.TipoFirma;
                        if ((firmaBean.PosFirma == null) || (firmaBean.PosFirmaDefX == ""))
                        {
                            datFirmaBean.IdTipoFirma = "FIRMA_REC";

                        }
                        else
                        {
                            datFirmaBean.IdTipoFirma = "FIRMA_POS";
                        }
                    }
                    else
                    {
                        datFirmaBean.IdTipoFirma = "FIRMA_BASICO";
                    }
                }

                var fileGraphicFirma = this.serviceUtil.userFolderPathImage + firmaBean.ImagenEnString;
                var imagenFirma = getImagen(fileGraphicFirma);
                datFirmaBean.ImagenFirma = imagenFirma;

                /*funcionalidad*/
                if (firmarCarpeta)
                {
                    tipoFirmaB = "[F]";
                    FileInfo fi = new FileInfo(firmaParam.rutaPdf);
                    string directoryName = fi.DirectoryName;
                    string nameFilePdf = fi.Name.Substring(0, fi.Name.Length - 4);
                    string carpOutput = directoryName + tipoFirmaB;
                    string nuevaRuta = carpOutput + "\\" + nameFilePdf + tipoFirmaB + ".pdf";
                    datFirmaBean.pdfFirma = nuevaRuta;
                }
                else
                {
                    var pathNuevoPdf = (firmaParam.rutaPdf.Substring(0, firmaParam.rutaPdf.Length - 4) + tipoFirmaB) + ".pdf";
                    datFirmaBean.pdfFirma = pathNuevoPdf;
                }

                return datFirmaBean;
            }
        }

        #region metodos

        /// <summary>
        /// Loads the signature image from disk when the path is non-empty and the file exists;
        /// otherwise it asks LeerImagen for its default. A null path also gets the default, since
        /// File.Exists returns false for null. A Bitmap built from a file path keeps that file open
        /// until the Bitmap is disposed.
        /// </summary>
        private System.Drawing.Image getImagen(string rutaImagen)
        {
            System.Drawing.Image ImgConvertida;
            if ((rutaImagen != "") && (File.Exists(rutaImagen)))
            {
                ImgConvertida = new System.Drawing.Bitmap(rutaImagen);
            }
            else
            { ImgConvertida = leerImagen.getFirmaDefault(); }
            return ImgConvertida;
        }

        #endregion _metodos


    }
}
