/*
 * Holds one establishment name keyed by DPSID.
 */
namespace ProyectoCalidad.Domain.Entities
{
    public class DPS
    {
        public int DPSID { get; set; }
        public string NombreEstablecimiento { get; set; }
    }
}
