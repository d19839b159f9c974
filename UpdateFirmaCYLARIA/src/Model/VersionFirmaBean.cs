/*
 * Carries two version strings, one for the executable and one for the configuration, as plain
 * settable properties; both start null and nothing here parses or compares them.
 */
using System;

namespace UpdateFirmaCYLARIA.Model
{
    public class VersionFirmaBean
    {
        private String valorVersionEjecutable;

        public String versionEjecutable
        {
            get { return valorVersionEjecutable; }
            set { valorVersionEjecutable = value; }
        }
        private String valorVersionConfiguracion;

        public String versionConfiguracion
        {
            get { return valorVersionConfiguracion; }
            set { valorVersionConfiguracion = value; }
        }
    }
}
