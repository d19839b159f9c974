/*
 * Translates between display names and ids of signature types and reasons, using lists that
 * ServiceXml loads once when the object is built. Each lookup scans the whole list without
 * stopping early. With duplicate keys the last match wins, and no match returns null.
 */
using System.Collections.Generic;

namespace AppFirmaCYLARIA
{
    public class ServiceConfigurar
    {
        private ServiceXml serviceXml = new ServiceXml();
        private List<TipoFirmaBean> listaTipoFirmaBean = new List<TipoFirmaBean>();
        private List<MotivoBean> listaMotivoBean = new List<MotivoBean>();

        /// <summary>
        /// Both lists are read only here; the lookups below never reread them.
        /// </summary>
        public ServiceConfigurar()
        {
            listaTipoFirmaBean = serviceXml.getTipoFirma();
            listaMotivoBean = serviceXml.readMotivoXml();
        }


        public string getIdTipoFirma(string cbxTipoFirma)
        {
            string ret = null;
            foreach (TipoFirmaBean item in this.listaTipoFirmaBean)
            {
                if (cbxTipoFirma == item.Name)
                {
                    ret = item.Id;
                }
            }

            return ret;
        }

        /// <summary>
        /// Reverse of getIdTipoFirma, from id to name; getMotivo does the same for reasons.
        /// </summary>
        public string getTipoFirma(string TipoFirma)
        {
            string ret = null;
            foreach (TipoFirmaBean item in this.listaTipoFirmaBean)
            {
                if (TipoFirma == item.Id)
                {
                    ret = item.Name;
                }
            }
            return ret;
        }

        public string getIdMotivo(string cbxMotivo)
        {
            string ret = null;
            foreach (MotivoBean motivo in this.listaMotivoBean)
            {
                if (cbxMotivo == motivo.Nombre)
                {
                    ret = motivo.Id;
                }
            }
            return ret;
        }

        public string getMotivo(string IdRazon)
        {
            string ret = null;
            foreach (MotivoBean motivo in this.listaMotivoBean)
            {
                if (IdRazon == motivo.Id)
                {
                    ret = motivo.Nombre;
                }
            }
            return ret;
        }
    }
}
