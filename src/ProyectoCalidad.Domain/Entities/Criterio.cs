/*
 * One evaluation criterion of a guide, tied to it by GuiaID, with a code, name, description,
 * integer weight and active flag.
 */
namespace ProyectoCalidad.Domain.Entities
{
    public class Criterio
    {
        public int CriterioID { get; set; }
        public int GuiaID { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public string Descripcion { get; set; }
        public int Ponderacion { get; set; }
        public bool Estado { get; set; }
    }
}
