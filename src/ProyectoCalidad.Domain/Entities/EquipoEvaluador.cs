/*
 * An evaluation team, optionally linked to one applicant institution, with an active flag.
 */
namespace ProyectoCalidad.Domain.Entities
{
    public class EquipoEvaluador
    {
        public int EquipoEvaluadorID { get; set; }
        public int? InstitucionPostulanteID { get; set; }
        public bool Estado { get; set; }
    }
}
