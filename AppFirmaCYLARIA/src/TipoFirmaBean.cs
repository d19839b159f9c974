/*
 * Defines a bean with two strings and an integer id, plus a holder of fixed signature type code
 * strings.
 */
using System;

namespace AppFirmaCYLARIA
{
    public class TipoFirmaBean
    {
        public String Id { get; set; }
        public String Name { get; set; }
        public int TipFirmaId { get; set; }
    }

    public sealed class TipoFirma
    {
        public const String FirmaBasico = "FIRMA_BASICO";
        public const String NumerarFirmar = "FIRMA_NUM";
        public const String FirmaAvanzada = "FIRMA_AVA";
        public const String VistoBueno = "VB_FIRMA";
        public const String VistoAvanzado = "VB_AVA";
        public const String FirmaRecepcion = "FIRMA_REC";

        /// <summary>
        /// The private constructor prevents instances, so the codes are read directly, for example
        /// TipoFirma.FirmaBasico.
        /// </summary>
        private TipoFirma() { }
    }
}
