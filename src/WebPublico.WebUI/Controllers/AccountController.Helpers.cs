/*
 * Private helpers for the account controller that fill dropdown data in ViewBag, send welcome and
 * notice emails through GMailer, find the award a user is tied to, and start an external-login
 * challenge. The mail helpers read an HTML template from disk or build an HTML body with encoded
 * user fields, then choose a recipient from the award's acronym. Each send is wrapped in
 * try/catch, and the outcome is stored in TempData["MensajeEmail"] so the next request can show
 * it. Send failures are therefore never thrown to the caller.
 */
using ProyectoCalidad.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.WebUI.Models;
using System.IO;

namespace WebPublico.WebUI.Controllers
{
    public partial class AccountController : Controller
    {
        /// <summary>
        /// Puts into ViewBag.SRSID a SelectList of SRS rows ordered by establishment name, using
        /// SRSID as the value and NombreEstablecimiento as the text. The given value is
        /// preselected, and null preselects nothing. The query is deferred and only runs when the
        /// list is enumerated.
        /// </summary>
        private void SRSDropDownList(object SRSSeleccionada = null)
        {
            var SRSQuery = from o in SRSRepository.SRS
                           orderby o.NombreEstablecimiento
                           select o;
            ViewBag.SRSID = new SelectList(SRSQuery, "SRSID", "NombreEstablecimiento", SRSSeleccionada);
        }

        /// <summary>
        /// Same pattern as the SRS list, but over DPS rows and stored in ViewBag.DPSID.
        /// </summary>
        private void DPSDropDownList(object DPSSeleccionada = null)
        {
            var DPSQuery = from o in DPSRepository.DPS
                           orderby o.NombreEstablecimiento
                           select o;
            ViewBag.DPSID = new SelectList(DPSQuery, "DPSID", "NombreEstablecimiento", DPSSeleccionada);
        }

        /// <summary>
        /// Sends two emails with one GMailer instance: first the welcome template to the new user,
        /// then a notice to the award's mailbox. The second result overwrites
        /// TempData["MensajeEmail"], so only the notice's outcome survives.
        /// </summary>
        private void NuevoUsuarioCreadoEmail(ApplicationUser user, string siglas)
        {
            // The template path is built by appending to the application's physical root, so the
            // file must sit under Content/EmailTemplates.
            StreamReader reader = new StreamReader(Request.PhysicalApplicationPath + "Content/EmailTemplates/PNC-Bienvenido.html");
            string readFile = reader.ReadToEnd();
            reader.Close();

            string Mensaje;
            GMailer mailer = new GMailer();
            mailer.ToEmail = user.Email;
            mailer.Subject = "Bienvenido al Sistema de Gestión de Premios (SGP)";
            mailer.Body = readFile;
            mailer.IsHtml = true;
            try
            {
                mailer.Send();
                Mensaje = "Mensaje enviado al postulante";
            }
            catch (Exception ex)
            {
                Mensaje = "Mensaje no enviado al postulante. Error:" + ex.Message;
            }
            TempData["MensajeEmail"] = Mensaje;

            // User fields are HTML-encoded because the body is sent with IsHtml set to true.
            string cuerpo = "Se ha registrado un nunevo usuario, sus datos: <ul>" +
                            "<li> Nombre: " + HttpUtility.HtmlEncode(user.Nombre) + "</li>" +
                            "<li> Apellido: " + HttpUtility.HtmlEncode(user.Apellido) + "</li>" +
                            "<li> Email: " + HttpUtility.HtmlEncode(user.Email) + "</li> </ul> <br> Para ver todos sus datos favor de ingresar al sistema SGP Admin";

            // ToEmail is only reassigned for PNC, PPC or PIMP. For any other acronym it keeps the
            // new user's address set for the first send.
            if (siglas == "PNC")
            {
                mailer.ToEmail = "award.national@awards.example";
            }
            if (siglas == "PPC")
            {
                mailer.ToEmail = "award.regional@awards.example";
            }
            if (siglas == "PIMP")
            {
                mailer.ToEmail = "quality@awards.example";
            }
            mailer.Subject = "Nuevo Usuario Registrado";
            mailer.Body = cuerpo;
            mailer.IsHtml = true;
            try
            {
                mailer.Send();
                Mensaje = "Mensaje enviado al postulante";
            }
            catch (Exception ex)
            {
                Mensaje = "Mensaje no enviado al postulante. Error:" + ex.Message;
            }
            TempData["MensajeEmail"] = Mensaje;
        }

        /// <summary>
        /// Sends the applicant-evaluator welcome template to the user. The role parameter is not
        /// read here.
        /// </summary>
        private void NuevoAspiranteEvaluador(ApplicationUser user, Premio p, string role = null)
        {
            StreamReader reader = new StreamReader(Request.PhysicalApplicationPath + "Content/EmailTemplates/PNC-Aspirante-Bienvenido.html");
            string readFile = reader.ReadToEnd();
            reader.Close();

            string Mensaje;
            GMailer mailer = new GMailer();
            mailer.ToEmail = user.Email;
            mailer.Subject = "Nuevo aspirante a evaluador inscrito";
            mailer.Body = readFile;
            mailer.IsHtml = true;
            try
            {
                // Unlike the other helpers, this send passes the award's acronym to GMailer.
                // p.TipoPremio must be loaded, or this line throws outside the try.
                mailer.Send(p.TipoPremio.Siglas);
                Mensaje = "Mensaje enviado al postulante";
            }
            catch (Exception ex)
            {
                Mensaje = "Mensaje no enviado al postulante. Error:" + ex.Message;
            }
            TempData["MensajeEmail"] = Mensaje;
        }

        /// <summary>
        /// Notifies the award's mailbox that a jury applicant registered, naming the user in bold
        /// in the body.
        /// </summary>
        private void NuevoAspiranteJurado(ApplicationUser user, Premio p)
        {
            string Mensaje;
            string cuerpo = "Hemos recibido un nuevo registro de un aspirante a jurado con el nombre de:" + "<b> " + HttpUtility.HtmlEncode(user.Nombre) + "</b>" + " ingrese al SGP_Admin para procesar la institución";
            GMailer mailer = new GMailer();
            // The recipient is chosen by the award acronym. If none of the three values matches,
            // ToEmail is left at whatever a new GMailer starts with.
            if (p.TipoPremio.Siglas == "PNC")
            {
                mailer.ToEmail = "award.national@awards.example";
            }
            if (p.TipoPremio.Siglas == "PPC")
            {
                mailer.ToEmail = "award.regional@awards.example";
            }
            if (p.TipoPremio.Siglas == "PIMP")
            {
                mailer.ToEmail = "quality@awards.example"; 
            }
            mailer.Subject = "Nuevo aspirante a evaluador inscrito";
            mailer.Body = cuerpo;
            mailer.IsHtml = true;
            try
            {
                mailer.Send();
                Mensaje = "Mensaje enviado al postulante";
            }
            catch (Exception ex)
            {
                Mensaje = "Mensaje no enviado al postulante. Error:" + ex.Message;
            }
            TempData["MensajeEmail"] = Mensaje;
        }

        /// <summary>
        /// Notifies the award's mailbox that an applicant changed their profile. The recipient is
        /// chosen with the same acronym mapping as the helpers above.
        /// </summary>
        private void ActualizacionDatosAspirantes(ApplicationUser user, Premio p)
        {
            string Mensaje;
            // The name parts are encoded before being passed to NombreCompleto, and the fixed
            // message text is appended to the surname argument.
            string cuerpo = "El Usuario :" + user.NombreCompleto(HttpUtility.HtmlEncode(user.Nombre), HttpUtility.HtmlEncode(user.Apellido) + ", es aspirante a Evaluador Externo, y ha realizado una modificación en su perfil. <br /> Puedes ver su perfil en la tabla Lista de Aspirantes");
            GMailer mailer = new GMailer();
            if (p.TipoPremio.Siglas == "PNC")
            {
                mailer.ToEmail = "award.national@awards.example";
            }
            if (p.TipoPremio.Siglas == "PPC")
            {
                mailer.ToEmail = "award.regional@awards.example";
            }
            if (p.TipoPremio.Siglas == "PIMP")
            {
                mailer.ToEmail = "quality@awards.example";
            }
            mailer.Subject = "Nuevo aspirante a evaluador inscrito";
            mailer.Body = cuerpo;
            mailer.IsHtml = true;
            try
            {
                mailer.Send();
                Mensaje = "Mensaje enviado al postulante";
            }
            catch (Exception ex)
            {
                Mensaje = "Mensaje no enviado al postulante. Error:" + ex.Message;
            }
            TempData["MensajeEmail"] = Mensaje;
        }
        /// <summary>
        /// Returns the award ID linked to the user, or 0 when no link is found. Role checks run in
        /// order, and a later match overwrites an earlier one.
        /// </summary>
        private int? obtenerPremioIDDelUsuario(ApplicationUser usuario)
        {
            int? Valor = 0;
            if (usuario.Role.Contains("POSTULANTE"))
            {
                var inst = InstitucionPublicaRepository.GetInstitucionById(usuario.InstitucionPublicaID);
                if (inst != null)
                {
                    // The institution is looked up by the user's InstitucionPublicaID. The
                    // applicant record is then matched on that institution's OrganismoID, and the
                    // first match wins.
                    var inscrito = InstitucionPostulanteRepository.InstitucionPostulantes.FirstOrDefault(x => x.InstitucionID == inst.OrganismoID);
                    if (inscrito != null)
                    {
                        Valor = inscrito.PremioID;
                    }
                }
            }
            // For evaluators or jurors, both tables are consulted. An evaluator row is used first,
            // and a jury row replaces it when it has a positive PremioID. For example, evaluator
            // PremioID 3 and jury PremioID 5 give 5, while a jury PremioID of 0 leaves 3.
            if (usuario.Role.Contains("EVALUADOR-EXTERNO") || usuario.Role.Contains("JURADO"))
            {
                var inscrito = EvaluadorRepository.EvaluadoresPorPremio.FirstOrDefault(x => x.UsuarioID == usuario.Id);
                if (inscrito != null)
                {
                    if (inscrito.PremioID != null && inscrito.PremioID > 0)
                    {
                        Valor = inscrito.PremioID;
                    }
                }
                var juradoInscrito = JuradoRepository.GetJuradoByUsuarioId(usuario.Id);
                if (juradoInscrito != null)
                {
                    if (juradoInscrito.PremioID != null && juradoInscrito.PremioID > 0)
                    {
                        Valor = juradoInscrito.PremioID;
                    }
                }
            }
            return Valor;
        }

        #region Helpers
        // Used for XSRF protection when adding external logins
        internal class ChallengeResult : HttpUnauthorizedResult
        {
            /// <summary>
            /// Convenience overload for a challenge with no user ID attached.
            /// </summary>
            public ChallengeResult(string provider, string redirectUri)
                : this(provider, redirectUri, null)
            {
            }

            /// <summary>
            /// Holds the provider name, the URI to return to after the provider, and an optional
            /// user ID to carry through the round trip.
            /// </summary>
            public ChallengeResult(string provider, string redirectUri, string userId)
            {
                LoginProvider = provider;
                RedirectUri = redirectUri;
                UserId = userId;
            }

            public string LoginProvider { get; set; }
            public string RedirectUri { get; set; }
            public string UserId { get; set; }

            /// <summary>
            /// Builds the authentication properties with the redirect URI and asks the OWIN
            /// authentication manager to challenge the named provider.
            /// </summary>
            public override void ExecuteResult(ControllerContext context)
            {
                var properties = new AuthenticationProperties { RedirectUri = RedirectUri };
                // The user ID is stored under XsrfKey only when one was supplied, so plain logins
                // carry no entry.
                if (UserId != null)
                {
                    properties.Dictionary[XsrfKey] = UserId;
                }
                context.HttpContext.GetOwinContext().Authentication.Challenge(properties, LoginProvider);
            }
        }
        #endregion
    }
}
