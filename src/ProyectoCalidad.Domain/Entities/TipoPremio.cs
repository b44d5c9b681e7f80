/*
 * An award type; EFPremioRepository searches awards by its Siglas text.
 */
namespace ProyectoCalidad.Domain.Entities
{
    public class TipoPremio
    {
        public int TipoPremioID { get; set; }
        public string Siglas { get; set; }
        public string Descripcion { get; set; }
    }
}
