/*
 * Holds four float values llx, lly, urx and ury, like PosicionBean but without a page number.
 */
namespace AppFirmaCYLARIA
{
    public class Posicion_texto
    {
        public float llx { get; set; }
        public float lly { get; set; }
        public float urx { get; set; }
        public float ury { get; set; }

        /// <summary>
        /// Sets llx and lly to 0 and urx and ury to 1, matching PosicionBean's defaults.
        /// </summary>
        public Posicion_texto() {
            this.llx = 0;
            this.lly = 0;
            this.urx = 1;
            this.ury = 1;
        }

        public Posicion_texto(float pllx, float plly, float purx, float pury)
        {
            this.llx = pllx;
            this.lly = plly;
            this.urx = purx;
            this.ury = pury;
        }
    }
}
