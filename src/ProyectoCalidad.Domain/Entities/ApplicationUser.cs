/*
 * Extends the Identity user with personal, contact, job and role-flag fields plus attached file
 * records, so one row carries both the login data and the editable profile. It also builds a
 * display name and the cookie claims identity used at sign-in.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;

namespace ProyectoCalidad.Domain.Entities
{
    public class ApplicationUser : IdentityUser
    {
        public string Nombre { get; set; }
        public string Apellido { get; set; }
        public string NumeroDocumentoIdentidad { get; set; }
        public string Telefono { get; set; }
        public string TelefonoSecundario { get; set; }
        public string Extension { get; set; }
        public string Genero { get; set; }
        public string Cargo { get; set; }
        public string Role { get; set; }
        public string TipoCuenta { get; set; }
        public string Imagen { get; set; }
        public string cv { get; set; }
        public bool Estado { get; set; }
        public bool IsActive { get; set; }
        public bool IsCoordinador { get; set; }
        public bool IsJurado { get; set; }
        public bool IsEmpleado { get; set; }
        /// <summary>
        /// Aspirante, the two policy flags and both dates are nullable, so a missing value stays
        /// null rather than false or a default date.
        /// </summary>
        public bool? Aspirante { get; set; }
        public string LugarTrabajo { get; set; }
        public string SectorTrabajo { get; set; }
        public int? InstitucionPublicaID { get; set; }
        public int? CargoComiteID { get; set; }
        public bool? PoliticaUso { get; set; }
        public bool? PoliticaPrivacidad { get; set; }
        public DateTime? FechaCreacion { get; set; }
        public DateTime? FechaModificacion { get; set; }
        public virtual ICollection<FilePath> Files { get; set; }

        /// <summary>
        /// Joins its arguments, not the instance's Nombre and Apellido, with one space. For example
        /// ("Juan", "Pérez") gives "Juan Pérez", and a null part leaves only the other part and the
        /// space.
        /// </summary>
        public string NombreCompleto(string nombre, string apellido)
        {
            return nombre + " " + apellido;
        }

        /// <summary>
        /// Delegates to the manager, which builds the claims identity for the application cookie
        /// authentication type.
        /// </summary>
        public async Task<ClaimsIdentity> GenerateUserIdentityAsync(UserManager<ApplicationUser> manager)
        {
            var userIdentity = await manager.CreateIdentityAsync(this, DefaultAuthenticationTypes.ApplicationCookie);
            return userIdentity;
        }
    }
}
