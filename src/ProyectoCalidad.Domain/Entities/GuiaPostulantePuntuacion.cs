/*
 * Records who scores a sub-criterion: the evaluator's id and name and an optional evaluation team.
 * It holds no score value.
 */
namespace ProyectoCalidad.Domain.Entities
{
    public class GuiaPostulantePuntuacion
    {
        public int GuiaPostulantePuntuacionID { get; set; }
        public int SubCriterioID { get; set; }
        public int? EquipoEvaluadorID { get; set; }
        public int EvaluadorID { get; set; }
        public string NombreEvaluador { get; set; }
    }
}
