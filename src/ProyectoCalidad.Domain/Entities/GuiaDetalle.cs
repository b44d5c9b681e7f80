/*
 * One row of a guide's layout, tying a guide, criterion, sub-criterion and example together by id,
 * with an active flag.
 */
namespace ProyectoCalidad.Domain.Entities
{
    public class GuiaDetalle
    {
        public int GuiaDetalleID { get; set; }
        public int GuiaID { get; set; }
        public int CriterioID { get; set; }
        public int SubCriterioID { get; set; }
        public int EjemploID { get; set; }
        public bool Estado { get; set; }
    }
}
