/*
 * Holds four float values llx, lly, urx and ury plus a page number. Its constructors cover
 * defaults, the four values only, or the four values plus a page.
 */
namespace AppFirmaCYLARIA
{
    class PosicionBean
    {
        public float llx { get; set; }
        public float lly { get; set; }
        public float urx { get; set; }
        public float ury { get; set; }
        public int nuPage { set; get; }

        /// <summary>
        /// Sets llx and lly to 0, urx and ury to 1, and nuPage to 1.
        /// </summary>
        public PosicionBean() {
            this.llx = 0;
            this.lly = 0;
            this.urx = 1;
            this.ury = 1;
            this.nuPage = 1;
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one leaves nuPage at 0, not 1.
        /// </summary>
        public PosicionBean(float pllx, float plly, float purx, float pury)
        {
            this.llx = pllx;
            this.lly = plly;
            this.urx = purx;
            this.ury = pury;
        }

        public PosicionBean(float pllx, float plly, float purx, float pury, int pnuPage)
        {
            this.llx = pllx;
            this.lly = plly;
            this.urx = purx;
            this.ury = pury;
            this.nuPage = pnuPage;
        }
    }
}
