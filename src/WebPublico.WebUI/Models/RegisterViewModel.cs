/*
 * Registration form model checked by data-annotation validation. Required fields carry Spanish
 * error messages, the password must be 6 to 100 characters, and ConfirmPassword must equal
 * Password. Several fields, such as Presidente, Extension, Role and the navigation collections,
 * carry no validation and are only bound.
 */
using ProyectoCalidad.Domain.Entities;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace WebPublico.WebUI.Models
{
    public class RegisterViewModel
    {
        [Required(ErrorMessage = "Es obligatorio suplir su nombre")]
        [Display(Name = "Nombre(s)")]
        public string Nombre { get; set; }
      
        public bool? Presidente { get; set; }
        public string Extension { get; set; }
        [Required(ErrorMessage = "Es obligatorio suplir su apellido")]
        [Display(Name = "Apellido(s)")]
        public string Apellido { get; set; }
        [Display(Name = "Número de identificación")]
        [Required(ErrorMessage = "Es obligatorio introducir su número de identificación")]
        public string NumeroDocumentoIdentidad { get; set; }
        [Required(ErrorMessage = "Es obligatorio introducir un número de teléfono válido")]
        public string Telefono { get; set; }
        public string TelefonoSecundario { get; set; }
        public string Genero { get; set; }

        
        /// <summary>
        /// The image is held as a string, and Required rejects null or empty values.
        /// </summary>
        [Required(ErrorMessage = "Es obligatorio cargar una imagén")]
        public string Imagen { get; set; }
        public string cv { get; set; }
        public int? OrganismoID { get; set; }
        [Display(Name="Está Laborando")]
        [Required(ErrorMessage = "Es obligatorio decir si está laborando")]
        public bool IsEmpleado { get; set; }
        /// <summary>
        /// Required whether or not IsEmpleado is true, and an empty string fails as well as null.
        /// The same applies to LugarTrabajo.
        /// </summary>
        [Display(Name = "Sector de su lugar de trabajo")]
        [Required(ErrorMessage = "Es obligatorio decir si está laborando")]
        public string SectorTrabajo { get; set; }
        [Display(Name = "Lugar de trabajo")]
        [Required(ErrorMessage = "Es obligatorio decir si está laborando")]
        public string LugarTrabajo { get; set; }
        public int? CargoComiteID { get; set; }
        public bool IsCoordinador { get; set; }
        /// <summary>
        /// A null value fails only Required, because EmailAddress lets null through and checks only
        /// format.
        /// </summary>
        [Required(ErrorMessage = "Es obligatorio registrar un corre electrónico válido")]
        [EmailAddress(ErrorMessage = "El correo electrónico ya existe")]
        [Display(Name = "Email")]
        public string Email { get; set; }


        /// <summary>
        /// In the message, {0} is the display name and {2} is MinimumLength, so it renders as "La
        /// contraseña Password debe ser al menos de 6 caracteres."
        /// </summary>
        [Required(ErrorMessage = "Es obligatorio escribir una contraseña")]
        [StringLength(100, ErrorMessage = "La contraseña {0} debe ser al menos de {2} caracteres.", MinimumLength = 6)]
        [DataType(DataType.Password)]
        [Display(Name = "Password")]
        public string Password { get; set; }

        /// <summary>
        /// Has no Required, so Compare alone applies. An empty confirmation passes only if Password
        /// is also empty, and Required on Password rejects that.
        /// </summary>
        [DataType(DataType.Password)]
        [Display(Name = "Confirm password")]
        [Compare("Password", ErrorMessage = "Las contraseñas deben de ser iguales")]
        public string ConfirmPassword { get; set; }

        public string Role { get; set; }
        public string TipoCuenta { get; set; }
        /// <summary>
        /// Required rejects only null, so a bound false still passes this attribute. The same holds
        /// for PoliticaPrivacidad.
        /// </summary>
        [Required(ErrorMessage = "Es necesario que acepte la politica de uso si desea proseguir con la creación de su cuenta")]
        public bool? PoliticaUso { get; set; }
        [Required(ErrorMessage = "Es necesario que acepte la politica de privacidad si desea proseguir con la creación de su cuenta")]
        public bool? PoliticaPrivacidad { get; set; }
        public string Cargo { get; set; }
        public  bool Estado { get; set; }

      
        public virtual ICollection<FilePath> Files { get; set; }
        public virtual InstitucionPostulante InstitucionPostulante { get; set; } 
    }
}
