using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using ProyectoCalidad.WebUI.Models;
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.Domain.Abstract;

namespace WebPublico.WebUI.Controllers {
    
    public partial class AccountController : Controller {

        //
        // GET: /Perfil/
        public ActionResult Perfil(string id, int? premioID, string role, string mensaje="", string texto="", string tipo="", Boolean editar = false) {
            // The messages arrive as query values so that a redirecting action can display them
            // here.
            var mensajes = new Mensajes();
            mensajes.mensaje = mensaje;
            mensajes.tipo = tipo;
            mensajes.texto = texto;
            //pregunta si el id es nulo
            if (string.IsNullOrEmpty(id)) {
                return RedirectToAction(actionName: "Index", controllerName: "Home", routeValues: new { mensaje = "idNoExiste" }); //id no existente
            }

            var user = usuariosRepository.GetUsuariosById(id);
            //pregunta si el usuario existe
            if (user == null) {
                return RedirectToAction(actionName: "Index", controllerName: "Home", routeValues: new { mensaje = "userNoExiste" }); //usuario no existente
            }

            List<string> roles = UserManager.GetRoles(user.Id).ToList();

            //pregunta si el usuario tiene roles actuales
            if (roles.Any() && roles.Count <= 1) {
                ViewBag.perfil = roles.FirstOrDefault().ToLower();
            }

            ViewBag.roles = roles;

            //la institución del usuario seleccionado
            var institucion = InstitucionPublicaRepository.Instituciones.FirstOrDefault(x => x.OrganismoID == user.InstitucionPublicaID);
            // A postulant whose institution record is missing still sees the profile, with the
            // notice placed in TempData.
            if ((institucion == null && user.Role == "POSTULANTE") ) {
                TempData["mensaje"] = "institucionNoExiste";
                TempData["texto"] = "la institución con el organismo ID: " + user.InstitucionPublicaID + " no existe";
                ViewBag.mensaje = mensajes;
                return View(user);
            }

            // True when any user of the same institution is a coordinator, not only this user.
            if (usuariosRepository.Usuarios.FirstOrDefault(x => x.InstitucionPublicaID == user.InstitucionPublicaID && x.IsCoordinador) != null && user.Role == "POSTULANTE") {
                mensajes.mensaje = mensaje;
                mensajes.tipo = tipo;
                mensajes.texto = texto;
                ViewBag.roles = roles;
                ViewBag.mensaje = mensajes;
                ViewBag.editar = editar;
                //pregunta si el premio es premio nacional calidad o si el sector de la institucion no es interno
                var premio = PremioRepository.GetPremioGetById(premioID);
                // Both lists can be loaded. A PIMP award for an institution outside the "Interno"
                // sector meets both conditions.
                if ((premio != null && premio.TipoPremio.Siglas == "PNC") || institucion.Sector!="Interno") {
                    InstitucionPostulanteDropDownList(user.InstitucionPublicaID); //seleccionador de institucion publica
                }
                //pregunta si el premio es PIMP o si el sector de la institucion es interno
                if ((premio != null && premio.TipoPremio.Siglas == "PIMP") || institucion.Sector=="Interno") {
                    UnidadInternaParticipanteDropDownList(user.InstitucionPublicaID);
                }
                ViewBag.coordinador = true;//usuario coordinador

                return View(user);
            }
            ViewBag.roles = roles;
            mensajes.mensaje = mensaje;
            mensajes.tipo = tipo;
            mensajes.texto = texto;
            ViewBag.mensaje = mensajes;
            ViewBag.coordinador = false;//usuario no coordinador
            return View(user);
        }
    }
}
