/*
 * One example under a sub-criterion, tied to it by SubCriterioID, with a code, a description and
 * an active flag.
 */
namespace ProyectoCalidad.Domain.Entities
{
    public class Ejemplo
    {
        public int EjemploID { get; set; }
        public int SubCriterioID { get; set; }
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
        public bool Estado { get; set; }
    }
}
