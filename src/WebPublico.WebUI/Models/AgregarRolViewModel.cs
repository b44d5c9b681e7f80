/*
 * Carries the data for giving a user a role: the user's details, the current and chosen role and
 * award, and acceptance of the usage and privacy policies.
 */
using System.Web;
using ProyectoCalidad.Domain.Entities;

namespace WebPublico.WebUI.Models
{
    public class AgregarRolViewModel
    {
        public string UsuarioID { get; set; }
        public string RoleSeleccionado { get; set; }
        public int OrganismoID { get; set; }
        public string NombreCompleto { get; set; }
        public string RoleActual { get; set; }
        public string Email { get; set; }
        public virtual Premio Premio { get; set; }
        public virtual Premio PremioActual { get; set; }
        /// <summary>
        /// Required on a nullable bool rejects only a missing value, so an explicit false still
        /// passes validation.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "Es necesario que acepte la politica de uso si desea proseguir con la creación de su cuenta")]
        public bool? PoliticaUso { get; set; }
        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "Es necesario que acepte la politica de privacidad si desea proseguir con la creación de su cuenta")]
        public bool? PoliticaPrivacidad { get; set; }
        public bool IsCoordinador { get; set; }
    }
}
