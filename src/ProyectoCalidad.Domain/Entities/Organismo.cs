/*
 * Institution record whose Required attributes make Nombre, Sector, DireccionFisica,
 * FuncionarioNombre, FuncionarioApellido and FuncionarioCargo mandatory under data-annotation
 * validation. The other strings, the nullable ids and the nullable dates are optional.
 * RegistroOrganismo extends it with two more fields.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ProyectoCalidad.Domain.Entities
{
    public class Organismo
    {
        /// <summary>
        /// An int defaults to 0, and EFRegistroOrganismoRepository's save adds a record whose
        /// OrganismoID is 0 and updates any other.
        /// </summary>
        public int OrganismoID { get; set; }
        [Required]
        public string Nombre { get; set; }
        public string RNC { get; set; }
        public string Estado { get; set; }
        [Required]
        public string Sector { get; set; }
        public string ClasificacionSectorEducativo { get; set; }
        public int? ClasificacionSecotrSaludID { get; set; }
        public string CodigoCentroEducativo { get; set; }
        [Required]
        public string DireccionFisica { get; set; }
        public string Direccion1 { get; set; }
        public string TelefonoOrganismo1 { get; set; }
        public string TelefonoOrganismo2 { get; set; }
        public string Email { get; set; }
        public string Web { get; set; }
        public int? FuncionarioID { get; set; }
        [Required]
        public string FuncionarioNombre { get; set; }
        [Required]
        public string FuncionarioApellido { get; set; }
        [Required]
        public string FuncionarioCargo { get; set; }
        public int? ProvinciaID { get; set; }
        public int? MunicipioId { get; set; }
        public int? DireccionRegionalID { get; set; }
        public int? DistritoEducativoID { get; set; }
        public int? SRSID { get; set; }
        public int? DPSID { get; set; }
        /// <summary>
        /// Held as a string, unlike the int ids around it; the update in
        /// EFRegistroOrganismoRepository does not copy it.
        /// </summary>
        public string UsuarioID { get; set; }
        public string UsuarioUltModificacion { get; set; }
        /// <summary>
        /// Nullable, so a record can exist without either timestamp set.
        /// </summary>
        public DateTime? FechaCreacion { get; set; }
        public DateTime? FechaUltModificacion { get; set; }
    }
}
