/*
 * An award of one type with a description and an active flag; EFPremioRepository filters on Estado
 * and TipoPremio.Siglas.
 */
namespace ProyectoCalidad.Domain.Entities
{
    public class Premio
    {
        public int PremioID { get; set; }
        public int TipoPremioID { get; set; }
        public string Descripcion { get; set; }
        public bool Estado { get; set; }
        public virtual TipoPremio TipoPremio { get; set; }
    }
}
