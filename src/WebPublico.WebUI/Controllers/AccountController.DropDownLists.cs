/*
 * Builds the option lists that the account views show as drop-downs. Each private helper queries a
 * repository or the Identity role store, optionally filters and orders the rows, and stores a
 * SelectList in ViewBag under a fixed key, with an optional preselected value. Several helpers
 * write the same key (OrganismoID, Role), so if more than one of a group runs in a request, the
 * last call wins. Two anonymous actions return partial views for cascading selects. AddErrors
 * copies Identity failures into ModelState.
 */
using System.Linq;
using Microsoft.AspNet.Identity;

namespace WebPublico.WebUI.Controllers {
    public partial class AccountController : System.Web.Mvc.Controller {
        // Los roles que los formularios de registro ofrecen a quien se registra (ADMIN no).
        private static readonly string[] RolesDeRegistro = { "POSTULANTE", "EVALUADOR-EXTERNO", "COORDINADOR-EVALUADOR-EXTERNO", "EVALUADOR-INTERNO", "JURADO", "SECRETARIA-JURADO", "SECRETARIA COMISION" };
        /// <summary>
        /// Lists every accepted institution, internal or not, ordered by name.
        /// </summary>
        private void InstitucionPostulanteAllDropDownList(object InstitucionSeleccionada = null) {
            var querrys = from i in InstitucionPublicaRepository.Instituciones
                          where i.Estado == "ACEPTADA"
                          orderby i.Nombre
                          select i;
            // OrganismoID is the option value and Nombre the text. InstitucionSeleccionada is
            // matched against the value, so it must be an OrganismoID.
            ViewBag.OrganismoID = new System.Web.Mvc.SelectList(querrys, "OrganismoID", "Nombre", InstitucionSeleccionada);
        }
        private void InstitucionPostulanteDropDownList(object InstitucionSeleccionada = null) {
            // Same list minus Sector "Interno". For example, an accepted internal unit appears in
            // the list above but not here.
            var querrys = from i in InstitucionPublicaRepository.Instituciones
                          where i.Estado == "ACEPTADA" && i.Sector != "Interno"
                          orderby i.Nombre
                          select i;
            ViewBag.OrganismoID = new System.Web.Mvc.SelectList(querrys, "OrganismoID", "Nombre", InstitucionSeleccionada);
        }
        private void AddErrors(IdentityResult result) {
            foreach (var error in result.Errors) {
                // An empty key attaches the error to the whole model rather than to one field.
                ModelState.AddModelError("", error);
            }
        }
        /// <summary>
        /// Lists internal units only. Unlike the two helpers above, Estado is not checked, so units
        /// that are not accepted appear too.
        /// </summary>
        private void UnidadInternaParticipanteDropDownList(object InstitucionSeleccionada = null) {
            var querrys = from i in InstitucionPublicaRepository.Instituciones
                          where i.Sector == "Interno"
                          orderby i.Nombre
                          select i;
            ViewBag.OrganismoID = new System.Web.Mvc.SelectList(querrys, "OrganismoID", "Nombre", InstitucionSeleccionada);
        }
        private void RoleDropDownList(object RoleSeleccionado = null) {
            // A new RoleManager wraps the controller's db context on each call. ToList runs the
            // query at once, giving every role in the store, unfiltered.
            var querrys = (new Microsoft.AspNet.Identity.RoleManager<Microsoft.AspNet.Identity.EntityFramework.IdentityRole>(new Microsoft.AspNet.Identity.EntityFramework.RoleStore<Microsoft.AspNet.Identity.EntityFramework.IdentityRole>(db))).Roles.ToList();
            ViewBag.Role = new System.Web.Mvc.SelectList(querrys, "Name", "Name", RoleSeleccionado);
        }
        /// <summary>
        /// Offers only the roles the user does not already hold. It uses the RoleAsignar key, so it
        /// does not overwrite ViewBag.Role.
        /// </summary>
        private void RolesRestantesDropDownList(string userId) {
            var roles = (new Microsoft.AspNet.Identity.RoleManager<Microsoft.AspNet.Identity.EntityFramework.IdentityRole>(new Microsoft.AspNet.Identity.EntityFramework.RoleStore<Microsoft.AspNet.Identity.EntityFramework.IdentityRole>(db))).Roles.ToList();
            var AsignarRoles = new System.Collections.Generic.List<Microsoft.AspNet.Identity.EntityFramework.IdentityRole>();
            var userRoles = this.UserManager.GetRoles(userId);
            foreach (Microsoft.AspNet.Identity.EntityFramework.IdentityRole role in roles) {
                // Exact name match. A user holding POSTULANTE and JURADO is offered every other
                // role.
                if (!userRoles.Contains(role.Name)) {
                    AsignarRoles.Add(role);
                }
            }
            // No preselected value, since none of these roles is current.
            ViewBag.RoleAsignar = new System.Web.Mvc.SelectList(AsignarRoles, "Name", "Name");
        }
        private void RolePostulanteDropDownList(int? premioID, object RoleSeleccionado = null) {
            var manager = new Microsoft.AspNet.Identity.RoleManager<Microsoft.AspNet.Identity.EntityFramework.IdentityRole>(new Microsoft.AspNet.Identity.EntityFramework.RoleStore<Microsoft.AspNet.Identity.EntityFramework.IdentityRole>(db));
            var roles = new System.Collections.Generic.List<Microsoft.AspNet.Identity.EntityFramework.IdentityRole>();
            // Only the POSTULANTE role is offered, so the list has at most one option.
            roles = manager.Roles.Where(x => x.Name == "POSTULANTE").ToList();
            ViewBag.Role = new System.Web.Mvc.SelectList(roles, "Name", "Name", RoleSeleccionado);
        }
        private void RoleEvaluadorDropDownList(object RoleSeleccionado = null) {
            // Keeps the two external evaluator roles, in store order because no orderby is
            // applied.
            var querrys = (from p in (new Microsoft.AspNet.Identity.RoleManager<Microsoft.AspNet.Identity.EntityFramework.IdentityRole>(new Microsoft.AspNet.Identity.EntityFramework.RoleStore<Microsoft.AspNet.Identity.EntityFramework.IdentityRole>(db))).Roles
                           where p.Name == "EVALUADOR-EXTERNO" || p.Name == "COORDINADOR-EVALUADOR-EXTERNO"
                           select p).ToList();
            ViewBag.Role = new System.Web.Mvc.SelectList(querrys, "Name", "Name", RoleSeleccionado);
        }
        private void RoleJuradoDropDownList(object RoleSeleccionado = null) {
            // Keeps only JURADO.
            var querrys = (from p in (new Microsoft.AspNet.Identity.RoleManager<Microsoft.AspNet.Identity.EntityFramework.IdentityRole>(new Microsoft.AspNet.Identity.EntityFramework.RoleStore<Microsoft.AspNet.Identity.EntityFramework.IdentityRole>(db))).Roles
                           where p.Name == "JURADO"
                           select p).ToList();
            ViewBag.Role = new System.Web.Mvc.SelectList(querrys, "Name", "Name", RoleSeleccionado);
        }
        private void RoleSecretarioDropDownList(object RoleSeleccionado = null) {
            // Keeps the two secretary roles. Note that one name uses a hyphen and the other a
            // space.
            var querrys = (from p in (new Microsoft.AspNet.Identity.RoleManager<Microsoft.AspNet.Identity.EntityFramework.IdentityRole>(new Microsoft.AspNet.Identity.EntityFramework.RoleStore<Microsoft.AspNet.Identity.EntityFramework.IdentityRole>(db))).Roles
                           where p.Name == "SECRETARIA-JURADO" || p.Name == "SECRETARIA COMISION"
                           select p).ToList();
            ViewBag.Role = new System.Web.Mvc.SelectList(querrys, "Name", "Name", RoleSeleccionado);
        }
        private void CargoComiteDropDownList(object CargoComiteSeleccionado = null) {
            // Ordered by Titulo, which is also the option text.
            var consulta = from c in cargoComiteRepository.CargoComite
                           orderby c.Titulo
                           select c;
            ViewBag.CargoComiteID = new System.Web.Mvc.SelectList(consulta, "CargoComiteID", "Titulo", CargoComiteSeleccionado);
        }
        private void ProvinciaDropDownList(object ProvinciaSeleccionada = null) {
            var consulta = from c in ProvinciaRepository.Provincias
                           orderby c.Provincia
                           select c;
            // The option text comes from Nombre.
            ViewBag.ProvinciaID = new System.Web.Mvc.SelectList(consulta, "ProvinciaID", "Nombre", ProvinciaSeleccionada);
        }
        [System.Web.Mvc.AllowAnonymousAttribute]
        public System.Web.Mvc.ActionResult GetMunicipioList(int provinciaId, object MunicipioSeleccionado = null) {
            // Reachable without signing in. ToList loads the municipalities of the given province
            // before the SelectList is built.
            var Municipios = MunicipioRepository.Municipios.Where(x => x.ProvinciaID == provinciaId).ToList();
            ViewBag.MunicipiosList = new System.Web.Mvc.SelectList(Municipios, "MunicipioId", "MunicipioNombre", MunicipioSeleccionado);
            // The partial is rendered with ViewBag.MunicipiosList set above.
            return PartialView("_MostrarMunicipios");
        }
        private void DireccionRegionalDropDownList(object DireccionRegionalSeleccionada = null) {
            var consulta = from d in DireccionRegionalRepository.DireccionesRegionales
                           orderby d.Codigo
                           select d;
            ViewBag.DireccionRegionalID = new System.Web.Mvc.SelectList(consulta, "DireccionRegionalID", "Nombre", DireccionRegionalSeleccionada);
        }
        [System.Web.Mvc.AllowAnonymousAttribute]
        public System.Web.Mvc.ActionResult GetDistritosEducativosList(int DireccionRegionalID, object DistritoEducativoSeleccionado = null) {
            // Districts are linked to a directorate by code, not by ID, so the directorate is
            // loaded first to get its Codigo.
            ProyectoCalidad.Domain.Entities.DireccionRegional direccion = DireccionRegionalRepository.GetDireccionRegionalByID(DireccionRegionalID);
            // If the directorate's Codigo is 10, the districts whose CodigoPadre is 10 are listed,
            // ordered by Nombre.
            var DistritosEducativos = DistritoEducativoRepository.DistritosEducativos.Where(x => x.CodigoPadre == direccion.Codigo).OrderBy(x => x.Nombre).ToList();
            ViewBag.DistritosList = new System.Web.Mvc.SelectList(DistritosEducativos, "DistritoEducativoID", "Nombre", DistritoEducativoSeleccionado);
            // The partial is rendered with ViewBag.DistritosList set above.
            return PartialView("_MostrarDistritosEducativos");
        }
    }
}
