/*
 * Holds one criterion label and its percentage as a single-precision float.
 */
using System;
using System.Web;

namespace WebPublico.WebUI.Models
{
    public class ProgresBarViewModel
    {
        public string Criterio { get; set; }
        public Single porcentaje { get; set; }
    }
}
