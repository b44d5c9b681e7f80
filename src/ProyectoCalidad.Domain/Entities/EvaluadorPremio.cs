/*
 * Links an evaluator user to an award and, optionally, to an evaluation team, with an active flag
 * and the compromiso text.
 */
namespace ProyectoCalidad.Domain.Entities
{
    public class EvaluadorPremio
    {
        public int EvaluadorPremioID { get; set; }
        public string UsuarioID { get; set; }
        public int? PremioID { get; set; }
        public int? EquipoEvaluadorID { get; set; }
        public bool IsActive { get; set; }
        public string compromiso { get; set; }
    }
}
