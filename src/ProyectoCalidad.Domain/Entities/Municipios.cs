/*
 * A municipality within a province. [Key] is needed because MunicipioId doesn't match EF's
 * MunicipiosId convention.
 */
using System.ComponentModel.DataAnnotations;

namespace ProyectoCalidad.Domain.Entities
{
    public class Municipios
    {
        [Key]
        public int MunicipioId { get; set; }
        public int ProvinciaID { get; set; }
        public string MunicipioNombre { get; set; }
    }
}
