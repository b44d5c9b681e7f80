/*
 * A regional directorate with a code and a name.
 */
namespace ProyectoCalidad.Domain.Entities
{
    public class DireccionRegional
    {
        public int DireccionRegionalID { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
    }
}
