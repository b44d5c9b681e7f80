/*
 * A Secretaria assignment of a user to an award, with an active flag.
 */
namespace ProyectoCalidad.Domain.Entities
{
    public class Secretaria
    {
        public int SecretariaID { get; set; }
        public string UsuarioID { get; set; }
        public int PremioID { get; set; }
        public bool Estado { get; set; }
    }
}
