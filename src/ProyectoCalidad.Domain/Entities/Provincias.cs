/*
 * A province with two text fields; [Key] is needed because ProvinciaID doesn't match the class
 * name Provincias.
 */
using System.ComponentModel.DataAnnotations;

namespace ProyectoCalidad.Domain.Entities
{
    public class Provincias
    {
        [Key]
        public int ProvinciaID { get; set; }
        public string Provincia { get; set; }
        public string Nombre { get; set; }
    }
}
