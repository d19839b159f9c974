/*
 * Returns the embedded FirmaDigital resource as a System.Drawing image.
 */
using System.Drawing;
using System.Windows;

namespace AppFirmaCYLARIA
{
    class LeerImagen
    {
        public Image getFirmaDefault()
        {
            return Properties.Resources.FirmaDigital;
        }
    }
}
