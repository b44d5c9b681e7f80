/*
 * Pairs an award with an evaluation guide and a description.
 */
namespace ProyectoCalidad.Domain.Entities
{
    public class PremioGuia
    {
        public int PremioGuiaID { get; set; }
        public int PremioID { get; set; }
        public int GuiaID { get; set; }
        public string Descripcion { get; set; }
    }
}
