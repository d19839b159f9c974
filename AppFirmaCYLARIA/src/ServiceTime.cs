/*
 * Formats a DateTime as 'dd/MM/yyyy HH:mm:ss' followed by its UTC offset, with an apostrophe
 * replacing the colon and another closing the text.
 */
#region

using System;
using System.Globalization;
using iTextSharp.text.pdf;
using LogUtil;
using TslUtil;

#endregion

namespace AppFirmaCYLARIA
{
    public class ServiceTime
    {
        /// <summary>
        /// For example, a time of 14:07:09 at offset +01:00 ends in '14:07:09 +01'00''.
        /// </summary>
        public string getTimeSignedPdfUTCDate(DateTime d)
        {
            var sDateTime = d.ToString("dd/MM/yyyy HH:mm:ss ", DateTimeFormatInfo.InvariantInfo);
            var sZone = d.ToString("zzz", DateTimeFormatInfo.InvariantInfo);
            sZone = sZone.Replace(":", "'");
            sDateTime = sDateTime + sZone + "'";
            return sDateTime;
        }
    }
}
