/*
 * Holds one establishment name keyed by SRSID.
 */
namespace ProyectoCalidad.Domain.Entities
{
    public class SRS
    {
        public int SRSID { get; set; }
        public string NombreEstablecimiento { get; set; }
    }
}
