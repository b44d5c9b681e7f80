/*
 * Pairs a Criterio with two integer totals and a boolean flag for a scoring view.
 */
using ProyectoCalidad.Domain.Entities;
using System.Web;

namespace WebPublico.WebUI.Models
{
    public class PuntuacionPostulantePPCModel
    {
        public int TotalPre { get; set; }
        public int TotalPost { get; set; }
        public bool AtivarPost { get; set; }
        public virtual Criterio Criterio { get; set; }
    }
}
