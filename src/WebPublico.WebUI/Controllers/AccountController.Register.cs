/*
 * Serves the registration page for an award, choosing a view and its dropdown data by profile, or
 * sending an already signed-in user on to role assignment. The award is loaded by ID first, and a
 * missing award sends the visitor home with an error message. Dropdown helpers fill view data, so
 * they run before any view is returned. For a signed-in user, each profile branch checks existing
 * roles and records for this award, then redirects either home with a warning or to AgregarRol
 * with the role name for that profile.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.WebUI.Models;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
namespace WebPublico.WebUI.Controllers
{
    public partial class AccountController : Controller
    {

        /// <summary>
        /// Anonymous visitors and signed-in users both reach this action; the user lookup further
        /// down is what tells them apart.
        /// </summary>
        [AllowAnonymous]
        public ActionResult Register(int? premioID, string perfil, string mensaje, string texto, string tipo,string role)
        {
            Premio premio = PremioRepository.GetPremioGetById(premioID);
            ViewBag.coordinador = false;
            // perfil takes precedence, and role is only a fallback when perfil is null or empty;
            // for example perfil "" with role "jurado" leads to the jurado branch.
            if (string.IsNullOrEmpty(perfil))
            {
                perfil = role;
            }
            // Ends the request before any dropdown is filled. For premioID 7 the text reads "el
            // premio con el ID: 7 no se encuentra"; a null premioID concatenates as an empty
            // string.
            if (premio == null)
            {
                return RedirectToAction("Index", "Home", new { mensaje = "Premio No encontrado", texto = "el premio con el ID: " + premioID + " no se encuentra", tipo = "error" });
            }
            // The abbreviation is upper-cased before comparing, so "pimp" also matches; such
            // awards get the internal-unit list instead of the institution list.
            if (premio.TipoPremio.Siglas.ToUpper() == "PIMP")
            {
                UnidadInternaParticipanteDropDownList();
            }
            else
            {
                InstitucionPostulanteDropDownList();
            }
            ProvinciaDropDownList();
            DireccionRegionalDropDownList();
            SRSDropDownList();
            DPSDropDownList();
            ViewBag.perfil = perfil;
            // One Mensajes instance is stored in ViewBag, and the branches below change its fields
            // and store it again, so the view sees their values.
            Mensajes m = new Mensajes { mensaje = mensaje, texto = texto, tipo = tipo };
            ViewBag.mensaje = m;
            ViewBag.premioID = premioID;
            ViewBag.premio = premio;
            ViewBag.mensaje = m;
            CargoComiteDropDownList();

            // TempData keeps these two values for the next request, so they are still available
            // after the redirects below.
            TempData["mensaje"] = mensaje;
            TempData["texto"] = texto;
            // A null user means nobody is signed in, and each branch then shows its registration
            // form instead of redirecting.
            var user = usuariosRepository.GetUsuariosById(User.Identity.GetUserId());
            // The match is case-sensitive, and any other value, including null, falls through to
            // the default branch.
            switch (perfil)
            {
                case "postulante":
                    if (user != null)
                    {
                        m.mensaje = "";
                        m.texto = "";
                        m.tipo = "";
                        ViewBag.mensaje = m;
                        ViewBag.premioID = premioID;
                        ViewBag.premio = premio;
                        // A user who already holds POSTULANTE goes straight to creating an
                        // institution; anyone else first gets the role added.
                        var roles = UserManager.GetRoles(user.Id).ToList();
                        ViewBag.roles = roles;
                        if (roles.Contains("POSTULANTE"))
                        {
                            return RedirectToAction("CrearInstitucionPostulante", "InstitucionPostulante", new { premioID = premioID });
                        }
                        ViewBag.exists = true;
                        ViewBag.perfil = perfil;
                        return RedirectToAction("AgregarRol", new { id = user.Id, rolSeleccionado = "POSTULANTE",premioID=premioID });
                    }
                    else
                    {
                        // An anonymous applicant gets the default Register view, with a role list
                        // built for this award.
                        RolePostulanteDropDownList(premioID);
                        return View();
                    }
                case "evaluador":
                    RoleEvaluadorDropDownList();
                    if (user != null)
                    {
                        ViewBag.premioID = premioID;
                        ViewBag.premio = premio;
                        var roles = UserManager.GetRoles(user.Id).ToList();
                        // Needs an exact match on EVALUADOR-EXTERNO, while the jurado and
                        // secretaria branches match any role containing their keyword.
                        var rol = roles.FirstOrDefault(x => x.Equals("EVALUADOR-EXTERNO"));
                        if (!string.IsNullOrEmpty(rol))
                        {
                            // Only an evaluator record for this same award blocks the request;
                            // holding the role for another award lets the user continue.
                            var eval = EvaluadorRepository.EvaluadoresPorPremio.FirstOrDefault(x => x.UsuarioID == user.Id && x.PremioID == premioID);
                            if (eval != null)
                            {
                                m.mensaje = "Rol ya Asignado";
                                m.texto = "Ya tiene este role asignado al premio seleccionado, inicie sesión por favor";
                                m.tipo = "warning";
                                ViewBag.mensaje = m;
                                return RedirectToAction("Index", "Home", new { mensaje = "Rol ya Asignado", texto = "Ya tiene este role asignado, inicie sesión por favor", tipo = "warning" });
                            }
                        }
                        // Runs after the duplicate check, so an evaluator already assigned to this
                        // award sees "Rol ya Asignado" rather than the pending message.
                        if (user.Aspirante == true)
                        {
                            m.mensaje = "Pendiente Validación";
                            m.texto = "La coordinación del premio está actualmente evaluando su solicitud como evaluador";
                            m.tipo = "warning";
                            ViewBag.mensaje = m;
                            return RedirectToAction("Index", "Home", new { mensaje = "Pendiente Validación", texto = "La coordinación del premio está actualmente evaluando su solicitud como evaluador", tipo = "warning" });
                        }
                        ViewBag.exists = true;
                        ViewBag.perfil = perfil;
                        return RedirectToAction("AgregarRol", new { id = user.Id, rolSeleccionado = "EVALUADOR-EXTERNO",premioID=premioID });
                    }
                    return View("RegistroEvaluador");
                case "jurado":
                    RoleJuradoDropDownList();
                    ViewBag.existePresidente = false;
                    // Looks for an active jury record marked as president on this award, so the
                    // registration view can know the seat is taken.
                    if (JuradoRepository.Jurado.FirstOrDefault(x => x.Estado && x.Presidente == true && x.PremioID == premioID) != null)
                    {
                        ViewBag.existePresidente = true;
                    }
                    if (user != null)
                    {
                        ViewBag.premioID = premioID;
                        ViewBag.premio = premio;
                        var roles = UserManager.GetRoles(user.Id).ToList();
                        // Contains also matches "SECRETARIA-JURADO", so a secretary role is enough
                        // to trigger the jury duplicate lookup.
                        var rol = roles.FirstOrDefault(x => x.Contains("JURADO"));
                        if (!string.IsNullOrEmpty(rol))
                        {
                            var eval = JuradoRepository.Jurado.FirstOrDefault(x => x.UsuarioId == user.Id && x.PremioID == premioID);
                            if (eval != null)
                            {
                                m.mensaje = "Rol ya Asignado";
                                m.texto = "Ya tiene este role asignado, inicie sesión por favor";
                                m.tipo = "warning";
                                ViewBag.mensaje = m;
                                return RedirectToAction("Index", "Home", new { mensaje = "Rol ya Asignado", texto = "Ya tiene este role asignado, inicie sesión por favor", tipo = "warning" });
                            }
                        }
                        ViewBag.exists = true;
                        ViewBag.perfil = perfil;
                        return RedirectToAction("AgregarRol", new { id = user.Id, rolSeleccionado = "JURADO",premioID=premioID });
                    }
                    return View("RegistroJurado");
                case "secretaria":
                    // Secretaries reuse the jury role list, and existePresidente always stays
                    // false on this path.
                    RoleJuradoDropDownList();
                    ViewBag.existePresidente = false;
                    if (user != null)
                    {
                        ViewBag.premioID = premioID;
                        ViewBag.premio = premio;
                        var roles = UserManager.GetRoles(user.Id).ToList();
                        var rol = roles.FirstOrDefault(x => x.Contains("SECRETARIA"));
                        if (!string.IsNullOrEmpty(rol))
                        {
                            var eval = SecretariaRepository.Secretarias.FirstOrDefault(x => x.UsuarioID == user.Id && x.PremioID == premioID);
                            if (eval != null)
                            {
                                m.mensaje = "Rol ya Asignado";
                                m.texto = "Ya tiene este role asignado, inicie sesión por favor";
                                m.tipo = "warning";
                                ViewBag.mensaje = m;
                                return RedirectToAction("Index", "Home", new { mensaje = "Rol ya Asignado", texto = "Ya tiene este role asignado, inicie sesión por favor", tipo = "warning" });
                            }
                        }
                        ViewBag.exists = true;
                        ViewBag.perfil = perfil;
                        return RedirectToAction("AgregarRol", new { id = user.Id, rolSeleccionado = "SECRETARIA-JURADO",premioID=premioID });
                    }
                    return View("RegisterSecretaria");
                // Any unknown profile gets the generic role list and the default Register view.
                default:
                    RoleDropDownList(1);
                    return View();
            }
        }
    }
}
