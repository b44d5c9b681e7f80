/*
 * Formats an address as a single comma-separated line.
 */
using Microsoft.Owin;
using Microsoft.Owin.Security;
using System;
using System.Web;

namespace WebPublico.WebUI.Models
{
    public class AddressData
    {
        public string DireccionFisica { get; set; }
        public string Provincia { get; set; }
        public string Municipio { get; set; }
        public string Pais { get; set; }

        /// <summary>
        /// Overwrites Pais with the fixed country before formatting, then joins the non-null parts
        /// in the order address, province, municipality, country. For example, "Calle 1", null,
        /// "Santiago municipio 1" gives "Calle 1, Santiago municipio 1, República Dominicana".
        /// </summary>
        public override string ToString()
        {
            Pais = "República Dominicana";
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}{2}{3}",
                DireccionFisica != null ? DireccionFisica + ", " : "", Provincia != null ? Provincia + ", " : "", Municipio != null ? Municipio + ", " : "", Pais ?? "").TrimEnd(' ', ',');
        }

    }
}
