/*
 * An education district with a name and the code held in CodigoPadre.
 */
namespace ProyectoCalidad.Domain.Entities
{
    public class DistritoEducativo
    {
        public int DistritoEducativoID { get; set; }
        public string CodigoPadre { get; set; }
        public string Nombre { get; set; }
    }
}
