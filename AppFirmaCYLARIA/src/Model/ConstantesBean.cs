/*
 * Gathers shared values: an error key, XML_CONFIG key names, a NO_VALUE marker, a default
 * signature position and a label text. They are public static fields rather than const, so any
 * code can reassign them at runtime. Readers see whatever value was last assigned, not a fixed
 * compile-time value.
 */
using System;

namespace AppFirmaCYLARIA.Model
{
    public static class ConstantesBean
    {
        public static String APLICATION_ERROR_TSA = "APLICATION_ERROR_TSA";
        public static String XML_CONFIG_ID = "id";
        public static String XML_CONFIG_NAME = "name";
        public static String XML_CONFIG_NAME_MENU_ITEMS = "name_menuItems";
        public static String XML_CONFIG_TIPO_FIRMA = "tipo_firma";
        public static String XML_CONFIG_ID_RAZON = "id_razon";
        public static String XML_CONFIG_RAZON = "razon";
        public static String XML_CONFIG_IMAGEN = "imagen";
        public static String XML_CONFIG_POS_FIRMA = "pos_firma";
        public static String XML_CONFIG_POS_FIRMA_DEF_X = "pos_firma_def_x";
        public static String XML_CONFIG_POS_FIRMA_DEF_Y = "pos_firma_def_y";
        public static String XML_CONFIG_BY_DEFAULT = "by_default";
        public static String XML_CONFIG_FIRMA_VISIBLE = "firma_visible";
        public static String XML_CONFIG_POSICION_FIRMA_DOCUMENTO = "posicion_firma_documento";
        public static String XML_CONFIG_POSICION_FIRMA_DOCUMENTO_NO_VALUE = "NO_VALUE";
        public static int POSICION_DEFECTO_FIRMA_DOCUMENTO = 12;
        /// <summary>
        /// Ends with a space after the colon, so a position value can be appended directly.
        /// </summary>
        public static String TXT_POSICION_FIRMA = "La posición actual de la firma es : ";

    }
}
