/*
 * Carries one InstitucionPostulante together with a set of PremioGuia rows for an edit view.
 */
using ProyectoCalidad.Domain.Entities;
using System.Collections.Generic;

namespace WebPublico.WebUI.Models
{
    public class EditarInstitucionPostulanteView
    {
        public IEnumerable<PremioGuia> PremioGuias { get; set; }
        public InstitucionPostulante InstitucionPostulante { get; set; }
    }
}
