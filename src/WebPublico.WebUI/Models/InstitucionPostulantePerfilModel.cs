/*
 * Bundles one InstitucionPostulante with a list of Postulante rows for a profile view.
 */
using ProyectoCalidad.Domain.Entities;
using System.Collections.Generic;

namespace WebPublico.WebUI.Models
{
    public class InstitucionPostulantePerfilModel
    {
        public InstitucionPostulante InstitucionPostulante { get; set; }
        public List<Postulante> Postulantes { get; set; }
    }


}
