/*
 * [Key] is required because PremioPersonaID doesn't match EF's PremioPersonasId convention.
 */
using System.ComponentModel.DataAnnotations;

namespace ProyectoCalidad.Domain.Entities
{
    public class PremioPersonas
    {
        [Key]
        public int PremioPersonaID { get; set; }
        public bool Estado { get; set; }
    }
}
