/*
 * A sub-criterion of one criterion, with a code, a description, an integer weight and an active
 * flag.
 */
namespace ProyectoCalidad.Domain.Entities
{
    public class SubCriterio
    {
        public int SubCriterioID { get; set; }
        public int CriterioID { get; set; }
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
        public int Ponderacion { get; set; }
        public bool Estado { get; set; }
    }
}
