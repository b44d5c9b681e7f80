/*
 * Shapes an award agenda view. It holds the award and its ID, the award types, the agenda events,
 * and four flags named after the postulation, self-assessment, evaluation and deliberation phases.
 */
using ProyectoCalidad.Domain.Entities;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace WebPublico.WebUI.Models
{
    public class PremioAgendaModelView
    {
        public int PremioID { get; set; }
        public Premio Premio { get; set; }
        public bool Postularse { get; set; }
        public bool Autodiagnostico { get; set; }
        public bool Evaluacion { get; set; }
        public bool Deliberacion { get; set; }
        public IEnumerable<TipoPremio> TipoPremio { get; set; }
        public List<Agendas> Eventos { get; set; }
    }
}
