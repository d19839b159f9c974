/*
 * Holds loaded configuration as lists of TipoFirmaBean, UbicacionBean, FirmaBean, MotivoBean,
 * TslBean, CrlBean, TsaBean and EstiloBean entries, plus mass-signing state. The list properties
 * are plain get/set wrappers over private fields and stay null until assigned.
 * ServiceFirmaCarpeta, for example, requires ListTsl and ListTsa to be set. getFirmaBean looks up
 * one FirmaBean by its Id.
 */
using System;
using System.Collections.Generic;

namespace AppFirmaCYLARIA
{
    public class DataConfigurar
    {
        private List<TipoFirmaBean> tipoFirma;
        private List<UbicacionBean> ubicacion;
        private List<FirmaBean> listFirmaBean;
        private List<MotivoBean> listMotivoBean;
        private List<TslBean> listTsl;
        private List<CrlBean> listCrl;
        private List<TsaBean> listTsa;
        private List<EstiloBean> themes;

        public bool firmarConTSA { get; set; }

        public String mensajeFirmaMasiva { get; set; }
        public String estadoFirmaTodasLasPaginas { get; set; }

        private EstadoFirmaMasivaBean estadoFirmaMasiva;

        public List<TipoFirmaBean> TipoFirma
        {
            get { return tipoFirma; }
            set { tipoFirma = value; }
        }

        public List<UbicacionBean> Ubicacion
        {
            get { return ubicacion; }
            set { ubicacion = value; }
        }

        public List<FirmaBean> ListFirmaBean
        {
            get { return listFirmaBean; }
            set { listFirmaBean = value; }
        }

        public List<MotivoBean> ListMotivoBean
        {
            get { return listMotivoBean; }
            set { listMotivoBean = value; }
        }

        public List<TslBean> ListTsl
        {
            get { return listTsl; }
            set { listTsl = value; }
        }

        public List<CrlBean> ListCrl
        {
            get { return listCrl; }
            set { listCrl = value; }
        }

        public List<TsaBean> ListTsa
        {
            get { return listTsa; }
            set { listTsa = value; }
        }

        public List<EstiloBean> Themes
        {
            get { return themes; }
            set { themes = value; }
        }

        public EstadoFirmaMasivaBean EstadoFirmaMasiva
        {
            get { return estadoFirmaMasiva; }
            set { estadoFirmaMasiva = value; }
        }

        /// <summary>
        /// Scans the list in order and returns the first FirmaBean whose Id equals idFirma under
        /// ordinal, case-sensitive string comparison. It returns null when the list is null or
        /// empty or has no match; for example, "A" does not match "a".
        /// </summary>
        public FirmaBean getFirmaBean(String idFirma)
        {
            FirmaBean resp = null;
          
                if (ListFirmaBean != null)
                {

                foreach (FirmaBean firmaBean in ListFirmaBean)
                {
                    if (firmaBean.Id == idFirma)
                    {
                        resp = firmaBean;
                        break;
                    }

                }

                }

            return resp;
        }
    }
}
