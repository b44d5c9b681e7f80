/*
 * A user's jury seat for an award, with an active flag, a nullable Presidente flag and a
 * compromiso text.
 */
namespace ProyectoCalidad.Domain.Entities
{
    public class Jurado
    {
        public int JuradoID { get; set; }
        public string UsuarioId { get; set; }
        public int? PremioID { get; set; }
        public bool Estado { get; set; }
        public bool? Presidente { get; set; }
        public string compromiso { get; set; }
    }
}
