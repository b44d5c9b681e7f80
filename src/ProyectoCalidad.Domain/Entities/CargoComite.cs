/*
 * Names one committee position that ApplicationUser can point to by CargoComiteID.
 */
namespace ProyectoCalidad.Domain.Entities
{
    public class CargoComite
    {
        public int CargoComiteID { get; set; }
        public string Titulo { get; set; }
    }
}
