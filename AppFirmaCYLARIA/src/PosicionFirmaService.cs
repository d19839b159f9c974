/*
 * Computes where a signature box or a VB stamp box goes on a PDF page and returns it as a
 * PosicionBean of four coordinates in PDF user space, where y grows upward from the page bottom.
 * getPosicion and getPosicion2 switch on the signature type id. Depending on the type, the box
 * comes from fixed offsets from the page edges, a stored position read through ServiceXml, a cell
 * of a 3-column by 8-row grid, or the existing VistoDigitalN form fields, with the new stamp
 * placed after the last one. getPosicion2 also takes page numbers, so VB_DIN and the advanced
 * types can move a position from a reference page onto the page being stamped. Each configuration
 * read builds a new ServiceXml, so the calls share no state apart from the log.
 */
using AppFirmaCYLARIA.Model;
using LogUtil;
using System;
using System.IO;
using System.Reflection;

namespace AppFirmaCYLARIA
{
    class PosicionFirmaService
    {
        /// <summary>
        /// Logger named with this class's full type name, which reflection reads inside the field
        /// initializer; getPosicionVBDinamico2 writes page numbers and rotations to it.
        /// </summary>
        public Log log = new Log(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString());

        /// <summary>
        /// Returns the box for datosBean.IdTipoFirma on page datosBean.PageFirma, or null when the
        /// type matches no case. Most signature boxes are 155 wide by 35 tall and VB boxes 85 by
        /// 75. In most cases the second and fourth coordinates are the upper and lower y of the
        /// box.
        /// </summary>
        public PosicionBean getPosicion(DatosFirmaBean datosBean, iTextSharp.text.pdf.PdfReader objReader)
        {
            PosicionBean posicionBean = null;
            // GetPageSizeWithRotation swaps width and height on pages rotated by 90 or 270
            // degrees, so the edge offsets below follow the page as it is displayed.
            iTextSharp.text.Rectangle size = objReader.GetPageSizeWithRotation(datosBean.PageFirma);

            switch (datosBean.IdTipoFirma)
            {
                case "FIRMA_NUM":

                    ServiceXml serviceXmlNumero = new ServiceXml();
                    FirmaBean firmaBeanNumero = serviceXmlNumero.readFirmaBeanXml(datosBean.IdFirma);

                    // The stored number replaces the default unless it equals the NO_VALUE marker.
                    // A null stored value throws from Equals, and a non-numeric one throws
                    // FormatException from Int32.Parse.
                    int pos_detecto_numero = AppFirmaCYLARIA.Model.ConstantesBean.POSICION_DEFECTO_FIRMA_DOCUMENTO;
                    if (!firmaBeanNumero.posicionNumeroFirmaDocumento.Equals(AppFirmaCYLARIA.Model.ConstantesBean.XML_CONFIG_POSICION_FIRMA_DOCUMENTO_NO_VALUE))
                    {
                        pos_detecto_numero = Int32.Parse(firmaBeanNumero.posicionNumeroFirmaDocumento);
                    }

                    int cantPixelesCaja = 21;

                    int margenDerecho = 15;
                    // The box spans x 85 to Width - 27, with its top pos_detecto_numero +
                    // margenSuperior below the top edge and its bottom 161 + margenSuperior below
                    // it; on a 595 by 842 page with offset 50 and margin 0 that is x 85 to 568 and
                    // y 792 down to 681.
                    posicionBean = new PosicionBean(100 - margenDerecho, size.Height - pos_detecto_numero - datosBean.margenSuperior, size.Width - 12 - margenDerecho, size.Height - 140 - datosBean.margenSuperior - cantPixelesCaja);
                    break;

                case "FIRMA_SIN_NUM":

                    ServiceXml serviceXmlSinNumero = new ServiceXml();
                    FirmaBean firmaBeanSinNumero = serviceXmlSinNumero.readFirmaBeanXml(datosBean.IdFirma);

                    firmaBeanSinNumero.posicionNumeroFirmaDocumento.Equals(AppFirmaCYLARIA.Model.ConstantesBean.XML_CONFIG_POSICION_FIRMA_DOCUMENTO_NO_VALUE);

                    int margenDerechoSinNumero = 15;
                    // A fixed 155 by 35 box sits 15 units in from the right edge and 12 below the
                    // top, shifted down by margenSuperior; on a 595 by 842 page with margin 0 that
                    // is x 420 to 575 and y 830 to 795.
                    posicionBean = new PosicionBean(size.Width - 160 - margenDerechoSinNumero, size.Height - 12 - datosBean.margenSuperior, size.Width - 5 - margenDerechoSinNumero, size.Height - 47 - datosBean.margenSuperior);
                    break;

                case "FIRMA_BASICO":

                    ServiceXml serviceXmlBasico = new ServiceXml();
                    FirmaBean firmaBeanBasico = serviceXmlBasico.readFirmaBeanXml(datosBean.IdFirma);

                    // Same stored-offset rule as FIRMA_NUM; here the offset moves the whole box
                    // down from the top.
                    int pos_detecto_firma_basico = AppFirmaCYLARIA.Model.ConstantesBean.POSICION_DEFECTO_FIRMA_DOCUMENTO;
                    if (!firmaBeanBasico.posicionNumeroFirmaDocumento.Equals(AppFirmaCYLARIA.Model.ConstantesBean.XML_CONFIG_POSICION_FIRMA_DOCUMENTO_NO_VALUE))
                    {
                        pos_detecto_firma_basico = Int32.Parse(firmaBeanBasico.posicionNumeroFirmaDocumento);
                    }

                    int margenDerechoFBasico = 20;

                    // On a 595 by 842 page with offset 50 and margin 0 this gives x 415 to 570 and
                    // y 780 to 745.
                    posicionBean = new PosicionBean(size.Width - 160 - margenDerechoFBasico, size.Height - pos_detecto_firma_basico - 12 - datosBean.margenSuperior, size.Width - 5 - margenDerechoFBasico, size.Height - pos_detecto_firma_basico - 47 - datosBean.margenSuperior);

                    break;

                case "FIRMA_POS":

                    // 1 - Valores obtenidos de la posicion predefinida

                    Tuple<int, int> posPredefinida = getPosicionPredefinida(datosBean.IdFirma);

                    // getPosicionPredefinida returns -1 when the stored X or Y fails to parse, so
                    // only a stored X of 0 or more uses the saved spot; otherwise the grid cell
                    // named by IdPosicionFirma is used. A saved X 100 and Y 200 on an 842-high
                    // page gives x 100 to 255 and y 642 to 607.
                    if (posPredefinida.Item1 > -1)
                    {
                        // The saved Y is measured from the top, so it is flipped against the page
                        // height.
                        posicionBean = new PosicionBean(posPredefinida.Item1,
                        size.Height - posPredefinida.Item2,
                        posPredefinida.Item1 + 155,
                        size.Height - posPredefinida.Item2 - 35);
                    }
                    else
                    {
                        posicionBean = getPosicionFirma(datosBean.IdPosicionFirma, size);
                    }

                    break;
                case "VB_DIN":

                    // Scans the VistoDigitalN fields to place the next stamp and writes the page
                    // it lands on back into datosBean.PageFirma for the caller; size above still
                    // refers to the page that was passed in.
                    posicionBean = getPosicionVBDinamico(objReader);
                    datosBean.PageFirma = posicionBean.nuPage;
                    break;

                case "VB_FIRMA":

                    // 1 - Valores obtenidos de la posicion predefinida

                    Tuple<int, int> posPredefinidaVB = getPosicionPredefinida(datosBean.IdFirma);

                    // Same rule as FIRMA_POS with the 85 by 75 box; a saved X 100 and Y 200 on an
                    // 842-high page gives x 100 to 185 and y 642 to 567.
                    if (posPredefinidaVB.Item1 > -1)
                    {
                        posicionBean = new PosicionBean(posPredefinidaVB.Item1,
                        size.Height - posPredefinidaVB.Item2,
                        posPredefinidaVB.Item1 + 85,
                        size.Height - posPredefinidaVB.Item2 - 75);
                    }
                    else
                    {
                        posicionBean = getPosicionVB(datosBean.IdPosicionFirma, size);
                    }

                    break;

                case "FIRMA_AVA":

                    // PosicionXY is used as given; its lly is read as a distance down from the top
                    // edge and flipped against the page height.
                    posicionBean = new PosicionBean(datosBean.PosicionXY.llx, size.Height - datosBean.PosicionXY.lly, datosBean.PosicionXY.llx + 155, size.Height - datosBean.PosicionXY.lly - 35);

                    break;
                case "VB_AVA":

                    posicionBean = new PosicionBean(datosBean.PosicionXY.llx, size.Height - datosBean.PosicionXY.lly, datosBean.PosicionXY.llx + 85, size.Height - datosBean.PosicionXY.lly - 75);

                    break;

                case "FIRMA_REC":

                    int margenAreaFirma = 20;
                    // Box 85 wide and 83 tall, 20 in from the left edge; on an 842-high page with
                    // margin 0 it spans x 20 to 105 and y 830 to 747.
                    posicionBean = new PosicionBean(margenAreaFirma, size.Height - 12 - datosBean.margenSuperior, 85 + margenAreaFirma, size.Height - 95 - datosBean.margenSuperior);

                    break;

            }



            // Null when IdTipoFirma matched no case.
            return posicionBean;
        }

        /// <summary>
        /// Same cases as getPosicion except VB_DIN, FIRMA_AVA and VB_AVA, which use the extra
        /// pages. paginaActual is the page being stamped, and paginaReferencia is the page whose
        /// size the advanced positions were given against. paginaReferencia is also passed to
        /// getPosicionVBDinamico2 as the page of the last VB stamp. paginaRefenciaAlturaVB supplies
        /// the height that bounds the stacking.
        /// </summary>
        public PosicionBean getPosicion2(DatosFirmaBean datosBean, iTextSharp.text.pdf.PdfReader objReader, int paginaActual, int paginaRefenciaAlturaVB, int paginaReferencia)
        {
            PosicionBean posicionBean = null;
            iTextSharp.text.Rectangle size = objReader.GetPageSizeWithRotation(datosBean.PageFirma);
            switch (datosBean.IdTipoFirma)
            {
                case "FIRMA_NUM":

                    ServiceXml serviceXmlNumero = new ServiceXml();
                    FirmaBean firmaBeanNumero = serviceXmlNumero.readFirmaBeanXml(datosBean.IdFirma);

                    int pos_detecto_numero = AppFirmaCYLARIA.Model.ConstantesBean.POSICION_DEFECTO_FIRMA_DOCUMENTO;
                    if (!firmaBeanNumero.posicionNumeroFirmaDocumento.Equals(AppFirmaCYLARIA.Model.ConstantesBean.XML_CONFIG_POSICION_FIRMA_DOCUMENTO_NO_VALUE))
                    {
                        pos_detecto_numero = Int32.Parse(firmaBeanNumero.posicionNumeroFirmaDocumento);
                    }

                    int cantPixelesCaja = 21;

                    int margenDerecho = 15;
                    posicionBean = new PosicionBean(100 - margenDerecho, size.Height - pos_detecto_numero - datosBean.margenSuperior, size.Width - 12 - margenDerecho, size.Height - 140 - datosBean.margenSuperior - cantPixelesCaja);
                    break;

                case "FIRMA_SIN_NUM":

                    ServiceXml serviceXmlSinNumero = new ServiceXml();
                    FirmaBean firmaBeanSinNumero = serviceXmlSinNumero.readFirmaBeanXml(datosBean.IdFirma);

                    firmaBeanSinNumero.posicionNumeroFirmaDocumento.Equals(AppFirmaCYLARIA.Model.ConstantesBean.XML_CONFIG_POSICION_FIRMA_DOCUMENTO_NO_VALUE);

                    int margenDerechoSinNumero = 15;
                    posicionBean = new PosicionBean(size.Width - 160 - margenDerechoSinNumero, size.Height - 12 - datosBean.margenSuperior, size.Width - 5 - margenDerechoSinNumero, size.Height - 47 - datosBean.margenSuperior);
                    break;

                case "FIRMA_BASICO":

                    ServiceXml serviceXmlBasico = new ServiceXml();
                    FirmaBean firmaBeanBasico = serviceXmlBasico.readFirmaBeanXml(datosBean.IdFirma);

                    int pos_detecto_firma_basico = AppFirmaCYLARIA.Model.ConstantesBean.POSICION_DEFECTO_FIRMA_DOCUMENTO;
                    if (!firmaBeanBasico.posicionNumeroFirmaDocumento.Equals(AppFirmaCYLARIA.Model.ConstantesBean.XML_CONFIG_POSICION_FIRMA_DOCUMENTO_NO_VALUE))
                    {
                        pos_detecto_firma_basico = Int32.Parse(firmaBeanBasico.posicionNumeroFirmaDocumento);
                    }

                    int margenDerechoFBasico = 20;

                    posicionBean = new PosicionBean(size.Width - 160 - margenDerechoFBasico, size.Height - pos_detecto_firma_basico - 12 - datosBean.margenSuperior, size.Width - 5 - margenDerechoFBasico, size.Height - pos_detecto_firma_basico - 47 - datosBean.margenSuperior);

                    break;

                case "FIRMA_POS":

                    // 1 - Valores obtenidos de la posicion predefinida

                    Tuple<int, int> posPredefinida = getPosicionPredefinida(datosBean.IdFirma);

                    if (posPredefinida.Item1 > -1)
                    {
                        posicionBean = new PosicionBean(posPredefinida.Item1,
                        size.Height - posPredefinida.Item2,
                        posPredefinida.Item1 + 155,
                        size.Height - posPredefinida.Item2 - 35);
                    }
                    else
                    {
                        posicionBean = getPosicionFirma(datosBean.IdPosicionFirma, size);
                    }

                    break;
                case "VB_DIN":

                    // The stamp always carries paginaActual, and PageFirma is set to that page.
                    posicionBean = getPosicionVBDinamico2(objReader, paginaActual, paginaRefenciaAlturaVB, paginaReferencia);

                    datosBean.PageFirma = posicionBean.nuPage;
                    break;

                case "VB_FIRMA":

                    // 1 - Valores obtenidos de la posicion predefinida

                    Tuple<int, int> posPredefinidaVB = getPosicionPredefinida(datosBean.IdFirma);

                    if (posPredefinidaVB.Item1 > -1)
                    {
                        posicionBean = new PosicionBean(posPredefinidaVB.Item1,
                        size.Height - posPredefinidaVB.Item2,
                        posPredefinidaVB.Item1 + 85,
                        size.Height - posPredefinidaVB.Item2 - 75);
                    }
                    else
                    {
                        posicionBean = getPosicionVB(datosBean.IdPosicionFirma, size);
                    }

                    break;

                case "FIRMA_AVA":
                    // The saved position is rescaled from paginaReferencia to paginaActual and
                    // clamped inside that page, then flipped against the height of page PageFirma.
                    PosicionBean recFirma = this.getPosicionFirmaAvanzado(objReader, paginaActual, paginaReferencia, datosBean.PosicionXY);
                    posicionBean = new PosicionBean(recFirma.llx, size.Height - recFirma.lly, recFirma.llx + 155, size.Height - recFirma.lly - 35);
                    break;
                case "VB_AVA":
                    // Same rescaling and clamping, for the 85 by 75 VB box.
                    PosicionBean recVB = this.getPosicionVistoAvanzado(objReader, paginaActual, paginaReferencia, datosBean.PosicionXY);
                    posicionBean = new PosicionBean(recVB.llx, size.Height - recVB.lly, recVB.llx + 85, size.Height - recVB.lly - 75);
                    break;

                case "FIRMA_REC":

                    int margenAreaFirma = 20;
                    posicionBean = new PosicionBean(margenAreaFirma, size.Height - 12 - datosBean.margenSuperior, 85 + margenAreaFirma, size.Height - 95 - datosBean.margenSuperior);

                    break;

            }
            return posicionBean;
        }

        /// <summary>
        /// Reads the stored default X and Y for a signature id. Any parse failure, including a null
        /// or non-numeric value, makes it return (-1, -1), which callers treat as no stored
        /// position.
        /// </summary>
        public Tuple<int, int> getPosicionPredefinida(string id)
        {
            ServiceXml serviceXml = new ServiceXml();

            FirmaBean firmaBean = serviceXml.readFirmaBeanXml(id);

            int posX;
            int posY;

            try
            {
                posX = Int32.Parse(firmaBean.PosFirmaDefX);
                posY = Int32.Parse(firmaBean.PosFirmaDefY);
            }
            catch (Exception)
            {
                posX = -1;
                posY = -1;
            }

            return Tuple.Create(posX, posY);
        }

        /// <summary>
        /// Returns the stored signature offset, or pos_default when the value equals the NO_VALUE
        /// marker. Unlike getPosicionPredefinida, a non-numeric value throws here instead of
        /// falling back.
        /// </summary>
        public int getPosicionPredefinidaSiExiste(int pos_default, string idFirma)
        {
            ServiceXml serviceXmlNumero = new ServiceXml();
            FirmaBean firmaBeanNumero = serviceXmlNumero.readFirmaBeanXml(idFirma);

            int posReturn = pos_default;
            if (!firmaBeanNumero.posicionNumeroFirmaDocumento.Equals(AppFirmaCYLARIA.Model.ConstantesBean.XML_CONFIG_POSICION_FIRMA_DOCUMENTO_NO_VALUE))
            {
                posReturn = Int32.Parse(firmaBeanNumero.posicionNumeroFirmaDocumento);
            }

            return posReturn;
        }

        /// <summary>
        /// Places the next VB stamp after the one in the highest consecutively numbered
        /// VistoDigitalN field, on that field's page.
        /// </summary>
        public PosicionBean getPosicionVBDinamico(iTextSharp.text.pdf.PdfReader objReader)
        {
            PosicionBean posicionBean = null;
            float posicionY = 0;
            float posicionX = 0;
            int pagina = 1;

            // Stamps are form fields named VistoDigital followed by a sequence number that starts
            // at 1.
            string nombreCampoBase = "VistoDigital";

            string nombreCampoFinal = "";
            iTextSharp.text.pdf.AcroFields pdfFormFields = objReader.AcroFields;

            // pX1 and pY1 end as the second /Rect corner of the last field found, which is
            // normally its upper-right; the defaults 5 and 125 are the upper-right corner of the
            // first stamp box.
            int nCampoVB = 0;
            int pX1 = 5;
            int pY1 = 125;

            bool encontroCampoFinal = false;

            // Names are tried as VistoDigital1, VistoDigital2 and so on, so a gap in the numbering
            // ends the scan. nCampoVB ends one past the last number that matched a field or a
            // child name.
            while (!encontroCampoFinal)
            {

                nCampoVB++;
                nombreCampoFinal = nombreCampoBase + nCampoVB;

                iTextSharp.text.pdf.AcroFields.Item item = pdfFormFields.GetFieldItem(nombreCampoFinal);

                if (item != null)
                {
                    // Only the first widget is read; its page becomes the page for the new stamp.
                    pagina = item.GetPage(0);

                    iTextSharp.text.pdf.PdfDictionary merged = item.GetWidget(0);
                    iTextSharp.text.pdf.PdfArray pdfArrayRect = merged.GetAsArray(iTextSharp.text.pdf.PdfName.RECT);
                    pX1 = pdfArrayRect.GetAsNumber(2).IntValue;
                    pY1 = pdfArrayRect.GetAsNumber(3).IntValue;

                }
                else
                {

                    // A missing name still counts as present when some field is named with it plus
                    // a dot, as child fields in a hierarchy are. In that case the scan goes on
                    // without updating the coordinates.
                    string textoFin = nombreCampoFinal + ".";
                    encontroCampoFinal = true;
                    foreach (string nombreCampo in pdfFormFields.Fields.Keys)
                    {

                        if (nombreCampo.StartsWith(textoFin))
                        {
                            encontroCampoFinal = false;
                            break;
                        }

                    }

                }
            }


            // Width and height of the page that holds the last stamp, truncated to whole units.
            iTextSharp.text.Rectangle size = objReader.GetPageSizeWithRotation(pagina);
            int psize_Width = (int)size.Width;
            int psize_Height = (int)size.Height;

            // When nCampoVB is 1, no stamp exists yet. The stamps then fill three runs: up the
            // left column, leftward along the bottom row from the right edge up to the left
            // column, then up columns from the right edge leftward, above the bottom row.
            if (nCampoVB > 1)
            {
                int pos = 0;
                // A last stamp whose right edge is at most 90 is in the left column, and the next
                // stamp goes 75 higher, touching it. On an 842-high page, a last top of 200 gives
                // a new box from y 275 to 200. Once the new top would reach Height - 140 (702
                // here), the run moves to the bottom row at the right edge: on a 595-wide page
                // that box is x 505 to 590, y 125 to 50.
                if (pX1 <= 90)
                {
                    // 1 - Primera linea
                    pos = 1;
                    posicionY = pY1 + 75;
                    if (posicionY >= psize_Height - 140)
                    {
                        //se pasa a la 2 linea
                        pos = 2; //Linea 2
                        posicionX = psize_Width - 5;
                        posicionY = 125;
                    }
                }
                else if (pX1 > 90 && pX1 < psize_Width && pY1 <= 125)
                {
                    // 2 - Segunda linea
                    pos = 2;
                    // A bottom-row stamp is recognised by a top at 125 or lower, and each new one
                    // goes 85 further left. On a 595-wide page the boxes run 505 to 590, 420 to
                    // 505, 335 to 420, 250 to 335 and 165 to 250. The next box's left edge would
                    // be 80, below 90, so a third-run column starts at the right edge with its top
                    // at 200.
                    posicionX = pX1 - 85;
                    posicionY = 125;
                    if (posicionX - 85 < 90)
                    {
                        pos = 3;
                        posicionX = psize_Width - 5;
                        posicionY = 200;
                    }
                }
                else
                {

                    // In a right-hand column, stamps stack upward. When a stack reaches the top
                    // limit, a new column starts 95 units to the left, back at height 200.
                    pos = 3;
                    posicionX = pX1;
                    posicionY = pY1 + 75;
                    // On an 842-high page, a column at right edge 590 holds boxes topped 200, 275
                    // and so on up to 650. The next top would be 725, which reaches 702, so the
                    // box moves to x 410 to 495 with its top at 200.
                    if (posicionY >= psize_Height - 140)
                    {
                        posicionX = pX1 - 95;
                        posicionY = 200;
                    }

                }

                // pos selects the box shape; posicionX is used as the right edge and posicionY as
                // the top.
                posicionBean = getPosicionVB_Rec(pos, posicionY, posicionX);
                if (posicionBean == null)
                {
                    posicionBean = new PosicionBean(5, 125, 90, 50);
                }

                // The new stamp goes on the same page as the last field found.
                posicionBean.nuPage = pagina;

            }
            else
            {
                // With no VistoDigital field yet, the first stamp goes at the bottom-left, x 5 to
                // 90 and y 125 to 50, on page 1.
                posicionBean = new PosicionBean(5, 125, 90, 50, pagina);

            }
            return posicionBean;
        }

        /// <summary>
        /// Variant of getPosicionVBDinamico for stamping page paginaActual. It reads each field's
        /// widget at index page number minus one, so it relies on one widget per page in page
        /// order. The last stamp's top comes from its widget on page paginaUltimoVB and its right
        /// edge from the current page. Each is turned into upright coordinates using its own page's
        /// rotation before the same three-run stacking runs.
        /// </summary>
        public PosicionBean getPosicionVBDinamico2(iTextSharp.text.pdf.PdfReader objReader, int paginaActual, int paginaRefenciaAlturaVB, int paginaUltimoVB)
        {
            PosicionBean posicionBean = null;
            float posicionY = 0;
            float posicionX = 0;
            int pagina = paginaActual;

            string nombreCampoBase = "VistoDigital";

            string nombreCampoFinal = "";
            iTextSharp.text.pdf.AcroFields pdfFormFields = objReader.AcroFields;
            int numeroPaginas = objReader.NumberOfPages;

            int nCampoVB = 0;
            int pX1 = 5;
            int pY1 = 125;

            iTextSharp.text.Rectangle sizeActual = objReader.GetPageSizeWithRotation(paginaActual);
            int psizeActual_Width = (int)sizeActual.Width;

            // GetPageRotation returns a rotation in degrees; the code reduces it to 0–359
            // before use.
            int rotacionPaginaActual = objReader.GetPageRotation(paginaActual);

            iTextSharp.text.Rectangle sizePaginaRefAltura = objReader.GetPageSizeWithRotation(paginaRefenciaAlturaVB);

            int rotacionPaginaRefenciaAlturaVB = objReader.GetPageRotation(paginaRefenciaAlturaVB);

            iTextSharp.text.Rectangle sizePaginaFirmaUltimoVB = objReader.GetPageSizeWithRotation(paginaUltimoVB);
            int psizePaginaFirmaUltimoVB_Width = (int)sizePaginaFirmaUltimoVB.Width;
            int psizePaginaFirmaUltimoVB_Height = (int)sizePaginaFirmaUltimoVB.Height;

            int rotacionPaginaFirmaUltimoVB = objReader.GetPageRotation(paginaUltimoVB);



            // The stacking limits mix pages: the width comes from the current page and the height
            // from paginaRefenciaAlturaVB.
            int psize_Width = (int)sizeActual.Width;
            int psize_Height = (int)sizePaginaRefAltura.Height;

            // Page numbers and raw rotations are logged before any normalisation.
            log.SetMensajeLog("paginaActual: " + paginaActual + " - rotacionPaginaActual: " + rotacionPaginaActual, false);
            log.SetMensajeLog("paginaRefenciaAlturaVB: " + paginaRefenciaAlturaVB + " - rotacionPaginaRefenciaAlturaVB: " + rotacionPaginaRefenciaAlturaVB, false);

            int pX1Actual = 0, pY1Actual = 0;
            bool encontroCampoFinal = false;

            while (!encontroCampoFinal)
            {

                nCampoVB++;
                nombreCampoFinal = nombreCampoBase + nCampoVB;

                iTextSharp.text.pdf.AcroFields.Item item = pdfFormFields.GetFieldItem(nombreCampoFinal);

                if (item != null)
                {
                    // pY1 keeps the top of the last field found on page paginaUltimoVB, and
                    // pX1Actual and pY1Actual keep its raw corner for the rotation mapping below.
                    pagina = item.GetPage(paginaUltimoVB - 1);
                    iTextSharp.text.pdf.PdfDictionary merged = item.GetWidget(paginaUltimoVB - 1);
                    iTextSharp.text.pdf.PdfArray pdfArrayRect = merged.GetAsArray(iTextSharp.text.pdf.PdfName.RECT);
                    pX1Actual = pdfArrayRect.GetAsNumber(2).IntValue;
                    pY1Actual = pdfArrayRect.GetAsNumber(3).IntValue;

                    pY1 = pY1Actual;
                }
                else
                {

                    string textoFin = nombreCampoFinal + ".";
                    encontroCampoFinal = true;
                    foreach (string nombreCampo in pdfFormFields.Fields.Keys)
                    {

                        if (nombreCampo.StartsWith(textoFin))
                        {
                            encontroCampoFinal = false;
                            break;
                        }

                    }

                }
            }

            int pX2Actual = 0, pY2Actual = 0;

            pagina = paginaActual;
            string nombreCampoFinalActual = "";

            int nCampoVBActual = 0;

            {
                bool encontroCampoFinalActual = false;

                // Second pass over the same names for the current page's widgets; pX2Actual and
                // pY2Actual end as the corner of the last field found there.
                while (!encontroCampoFinalActual)
                {

                    nCampoVBActual++;
                    nombreCampoFinalActual = nombreCampoBase + nCampoVBActual;

                    iTextSharp.text.pdf.AcroFields.Item item = pdfFormFields.GetFieldItem(nombreCampoFinalActual);

                    if (item != null)
                    {

                        pagina = item.GetPage(paginaActual - 1);
                        pagina = item.GetPage(numeroPaginas - 1);

                        iTextSharp.text.pdf.PdfDictionary merged = item.GetWidget(paginaActual - 1);
                        if (pagina < numeroPaginas)
                        {
                            pagina = item.GetPage(paginaActual);
                            merged = item.GetWidget(paginaActual);
                        }

                        iTextSharp.text.pdf.PdfArray pdfArrayRect = merged.GetAsArray(iTextSharp.text.pdf.PdfName.RECT);
                        pX2Actual = pdfArrayRect.GetAsNumber(2).IntValue;
                        pX1 = pX2Actual;
                        pY2Actual = pdfArrayRect.GetAsNumber(3).IntValue;

                    }
                    else
                    {
                        string textoFin = nombreCampoFinalActual + ".";
                        encontroCampoFinalActual = true;
                        foreach (string nombreCampo in pdfFormFields.Fields.Keys)
                        {

                            if (nombreCampo.StartsWith(textoFin))
                            {
                                encontroCampoFinalActual = false;
                                break;
                            }

                        }

                    }
                }
            }

            pagina = paginaActual;

            // The rotation is reduced to 0 to 359 first, so -90 becomes 270 and 450 becomes 90.
            rotacionPaginaFirmaUltimoVB %= 360;
            if (rotacionPaginaFirmaUltimoVB < 0) rotacionPaginaFirmaUltimoVB += 360;

            // Maps the raw corner of the last stamp into the rotated page's upright frame. At 90
            // degrees with a page height of 595, a corner at (100, 300) becomes (300, 495). At 0
            // degrees the values read above are kept.
            if (rotacionPaginaFirmaUltimoVB == 90)
            {

                pX1 = pY1Actual;
                pY1 = psizePaginaFirmaUltimoVB_Height - pX1Actual;

            }
            else if (rotacionPaginaFirmaUltimoVB == 180)
            {

                pX1 = psizePaginaFirmaUltimoVB_Width - pX1Actual;//posicion (x, y) en la nueva hoja de la ultima firma VB
                pY1 = psizePaginaFirmaUltimoVB_Height - pY1Actual;

            }
            else if (rotacionPaginaFirmaUltimoVB == 270)
            {
                pX1 = psizePaginaFirmaUltimoVB_Width - pY1Actual;
                pY1 = pX1Actual;
            }

            rotacionPaginaActual %= 360;
            if (rotacionPaginaActual < 0) rotacionPaginaActual += 360;

            // Only x is taken again from the current page's corner, except at 270 degrees, where y
            // is taken too. Otherwise pY1 keeps the value from the last-VB page.
            if (rotacionPaginaActual == 90)
            {
                pX1 = pY2Actual;
            }
            else if (rotacionPaginaActual == 180)
            {
                pX1 = psizeActual_Width - pX2Actual;
            }
            else if (rotacionPaginaActual == 270)
            {
                pX1 = psizeActual_Width - pY2Actual;
                pY1 = pX2Actual;
            }
            else
            {
                pX1 = pX2Actual;
            }

            {
                // Same three-run stacking as getPosicionVBDinamico, with the width and height
                // limits chosen above.
                if (nCampoVB > 1)
                {
                    int pos = 0;
                    if (pX1 <= 90)
                    {
                        // 1 - Primera linea
                        pos = 1;
                        posicionY = pY1 + 75;
                        if (posicionY >= psize_Height - 140)
                        {
                            //se pasa a la 2 linea
                            pos = 2; //Linea 2
                            posicionX = psize_Width - 5;
                            posicionY = 125;
                        }
                    }
                    else if (pX1 > 90 && pX1 < psize_Width && pY1 <= 125)
                    {
                        // 2 - Segunda linea
                        pos = 2;
                        posicionX = pX1 - 85;
                        posicionY = 125;
                        if (posicionX - 85 < 90)
                        {
                            pos = 3;
                            posicionX = psize_Width - 5;
                            posicionY = 200;
                        }
                    }
                    else
                    {

                        pos = 3;
                        posicionX = pX1;
                        posicionY = pY1 + 75;
                        if (posicionY >= psize_Height - 140)
                        {
                            posicionX = pX1 - 95;
                            posicionY = 200;
                        }

                    }

                    posicionBean = getPosicionVB_Rec(pos, posicionY, posicionX);
                    if (posicionBean == null)
                    {
                        posicionBean = new PosicionBean(5, 125, 90, 50);
                    }

                    posicionBean.nuPage = pagina;

                }
                else
                {
                    posicionBean = new PosicionBean(5, 125, 90, 50, pagina);
                }



            }


            return posicionBean;

        }

        /// <summary>
        /// Builds an 85 by 75 box. pos 1 puts it in the left column, x 5 to 90, with top py. pos 2
        /// puts it in the bottom row with right edge px and y 125 to 50. pos 3 uses right edge px
        /// and top py. Any other value gives the first-stamp box.
        /// </summary>
        public PosicionBean getPosicionVB_Rec(int pos, float py, float px)
        {
            PosicionBean posicionBean;
            switch (pos)
            {
                case 1:
                    // 1 - Primera linea
                    posicionBean = new PosicionBean(5, py, 90, py - 75);
                    break;
                case 2:
                    // 2 - Segunda linea
                    posicionBean = new PosicionBean(px - 85, 125, px, 50);
                    break;
                case 3:
                    // 3 - Tercera linea
                    posicionBean = new PosicionBean(px - 85, py, px, py - 75);
                    break;
                default:

                    posicionBean = new PosicionBean(5, 125, 90, 50);
                    break;
            }
            return posicionBean;
        }

        /// <summary>
        /// Places an 85 by 75 VB box in a 3-column by 8-row grid. The digit at index 4 of posVB is
        /// the row and the one at index 5 the column. A null value, a string that is too short or a
        /// non-numeric character falls back to column 3, row 1. Row 1 is the top, and values past
        /// the grid clamp to the last row or column.
        /// </summary>
        public PosicionBean getPosicionVB(string posVB, iTextSharp.text.Rectangle psize)
        {
            PosicionBean posicionBean = null;

            int numCol = 3;
            int numFil = 8;

            int posX = numCol;
            int posY = 1;

            try
            {
                posX = Int32.Parse(posVB.Substring(5, 1));
                posY = Int32.Parse(posVB.Substring(4, 1));
            }
            catch (Exception)
            {
                posX = numCol;
                posY = 1;
            }

            // The usable span leaves 5 on the left, the box width plus 10 on the right, 90 at the
            // bottom and 10 at the top. Three columns share two gaps, and the rows use eight
            // steps.
            int charge_width = (int)psize.Width - 5 - 85 - 10;
            int charge_height = (int)psize.Height - 90 - 10;

            float pdWidthMCol = (float)charge_width / (numCol - 1);
            float pdHeigtMFil = (float)charge_height / numFil;

            if (posX > numCol)
            {
                posX = numCol;
            }
            float pdPosx1 = 5 + pdWidthMCol * (posX - 1);
            if (posY > numFil)
            {
                posY = numFil;
            }
            posY = numFil - posY + 1;
            // Rows count down from the top, so row 1 becomes step 8. On a 595 by 842 page the
            // column step is 495 / 2 = 247.5 and the row step 742 / 8 = 92.75. Column 3, row 1
            // then gives x 500 to 585 and y 832 to 757, and row 8 gives a top of 182.75.
            float pdPosy1 = 90 + pdHeigtMFil * posY;
            posicionBean = new PosicionBean(pdPosx1, pdPosy1, pdPosx1 + 85, pdPosy1 - 75);

            return posicionBean;
        }

        /// <summary>
        /// Same grid as getPosicionVB for a 155 by 35 signature box. The wider box narrows the
        /// span, so on a 595 by 842 page the column step is 425 / 2 = 212.5. Column 3 gives x 430
        /// to 585, and row 1 gives y 832 to 797.
        /// </summary>
        public PosicionBean getPosicionFirma(string posFirma, iTextSharp.text.Rectangle psize)
        {
            PosicionBean posicionBean = null;

            int numCol = 3;
            int numFil = 8;

            int posX = numCol;
            int posY = 1;

            try
            {
                posX = Int32.Parse(posFirma.Substring(5, 1));
                posY = Int32.Parse(posFirma.Substring(4, 1));
            }
            catch (Exception)
            {
                posX = numCol;
                posY = 1;
            }

            int charge_width = (int)psize.Width - 5 - 155 - 10;
            int charge_height = (int)psize.Height - 90 - 10;

            float pdWidthMCol = (float)charge_width / (numCol - 1);
            float pdHeigtMFil = (float)charge_height / numFil;

            if (posX > numCol)
            {
                posX = numCol;
            }
            float pdPosx1 = 5 + pdWidthMCol * (posX - 1);
            if (posY > numFil)
            {
                posY = numFil;
            }
            posY = numFil - posY + 1;
            float pdPosy1 = 90 + pdHeigtMFil * posY;
            posicionBean = new PosicionBean(pdPosx1, pdPosy1, pdPosx1 + 155, pdPosy1 - 35);

            return posicionBean;
        }

        /// <summary>
        /// Moves a saved signature position from page paginaReferencia to page paginaActual by the
        /// ratio of their sizes, keeping the 155 by 35 box at least 5 units inside the current
        /// page. rec.llx is the left edge and rec.lly the top measured down from the top edge,
        /// since the caller flips it afterwards.
        /// </summary>
        public PosicionBean getPosicionFirmaAvanzado(iTextSharp.text.pdf.PdfReader objReader, int paginaActual, int paginaReferencia, PosicionBean rec)
        {
            PosicionBean res = new PosicionBean();

            iTextSharp.text.Rectangle sizePagActual = objReader.GetPageSizeWithRotation(paginaActual);
            double psizeActual_Width = (double)sizePagActual.Width;
            double psizeActual_Height = (double)sizePagActual.Height;

            iTextSharp.text.Rectangle sizePagRef = objReader.GetPageSizeWithRotation(paginaReferencia);
            float psizeRef_Width = sizePagRef.Width;
            float psizeRef_Height = sizePagRef.Height;

            double tasaAncho = psizeActual_Width / psizeRef_Width;
            double tasaAlto = psizeActual_Height / psizeRef_Height;

            float px = rec.llx;
            float py = rec.lly;

            // The box centre is scaled rather than its corner. The centre x is px + 77.5 and
            // scales to tasaAncho times that, so the new left edge is tasaAncho * px + (tasaAncho
            // - 1) * 77.5, which is what the correction adds. Moving (100, 200) from a 595 by 842
            // page to an 842 by 595 page gives about (141.5 + 32.2, 141.3 - 5.1) = (173.7, 136.2).
            double px_newPag = tasaAncho * px;
            double py_newPag = tasaAlto * py;

            //corrigiendo el centrado vertical y horizontal de la firma
            double corregir_X = (tasaAncho - 1) * 155 / 2;
            double corregir_Y = (tasaAlto - 1) * 35 / 2;

            res.llx = (float)px_newPag + (float)corregir_X;
            res.lly = (float)py_newPag + (float)corregir_Y;

            // The left edge is held within 5 to Width - 160 and the top offset within 5 to Height
            // - 40, so once flipped the whole box stays 5 units inside the page. On an 842 by 595
            // page those upper limits are 682 and 555.
            float Xmin = 5;
            float Xmax = (float)(psizeActual_Width - 155 - 5);
            if (res.llx < Xmin)
            {
                res.llx = Xmin;
            }
            if (res.llx > Xmax)
            {
                res.llx = Xmax;
            }
            float Ymin = 5;
            float Ymax = (float)(psizeActual_Height - 35 - 5);
            if (res.lly < Ymin)
            {
                res.lly = Ymin;
            }
            if (res.lly > Ymax)
            {
                res.lly = Ymax;
            }

            return res;
        }

        /// <summary>
        /// Same mapping for the 85 by 75 VB box. The correction uses half of 85 and half of 75, the
        /// left edge stays within 5 to Width - 90, and the top offset within 5 to Height - 80.
        /// </summary>
        public PosicionBean getPosicionVistoAvanzado(iTextSharp.text.pdf.PdfReader objReader, int paginaActual, int paginaReferencia, PosicionBean rec)
        {
            PosicionBean res = new PosicionBean();

            iTextSharp.text.Rectangle sizePagActual = objReader.GetPageSizeWithRotation(paginaActual);
            double psizeActual_Width = (double)sizePagActual.Width;
            double psizeActual_Height = (double)sizePagActual.Height;

            iTextSharp.text.Rectangle sizePagRef = objReader.GetPageSizeWithRotation(paginaReferencia);
            float psizeRef_Width = sizePagRef.Width;
            float psizeRef_Height = sizePagRef.Height;

            double tasaAncho = psizeActual_Width / psizeRef_Width;
            double tasaAlto = psizeActual_Height / psizeRef_Height;

            float px = rec.llx;
            float py = rec.lly;

            double px_newPag = tasaAncho * px;
            double py_newPag = tasaAlto * py;

            //corrigiendo el centrado vertical y horizontal de la firma
            double corregir_X = (tasaAncho - 1) * 85 / 2;
            double corregir_Y = (tasaAlto - 1) * 75 / 2;

            res.llx = (float)px_newPag + (float)corregir_X;
            res.lly = (float)py_newPag + (float)corregir_Y;

            float Xmin = 5;
            float Xmax = (float)(psizeActual_Width - 85 - 5);
            if (res.llx < Xmin)
            {
                res.llx = Xmin;
            }
            if (res.llx > Xmax)
            {
                res.llx = Xmax;
            }
            float Ymin = 5;
            float Ymax = (float)(psizeActual_Height - 75 - 5);
            if (res.lly < Ymin)
            {
                res.lly = Ymin;
            }
            if (res.lly > Ymax)
            {
                res.lly = Ymax;
            }

            return res;
        }
    }
}
