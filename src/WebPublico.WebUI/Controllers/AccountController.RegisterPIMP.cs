/*
 * Serves the registration page to anonymous users: it calls dropdown helpers, choosing one by the
 * role string, passes the role to the view and returns the default view.
 */
using System.Security.Claims;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using ProyectoCalidad.Domain;
using System.Net.Mail;
using System.Data.Entity.Validation;
using System.Data.Entity.Infrastructure;


namespace WebPublico.WebUI.Controllers
{
    public partial class AccountController : Controller
    {
        /// <summary>
        /// Reachable without signing in.
        /// </summary>
        [AllowAnonymous]
        public ActionResult RegisterPIMP(string role, int? InstitucionID)
        {
            UnidadInternaParticipanteDropDownList();
            // Matching is exact and case-sensitive, so null, an empty string or a value such as
            // "Postulante" falls to the default branch.
            switch (role)
            {
                case "postulante":
                    RolePostulanteDropDownList(1);
                    break;

                case "evaluador":
                    RoleEvaluadorDropDownList();
                    break;

                case "comision":
                    RoleJuradoDropDownList();
                    break;
                case "secretario":
                    RoleSecretarioDropDownList();
                    break;

                default:
                    RoleDropDownList();
                    break;
            }
            // The role goes to the view unchanged, even when it is null or unmatched.
            ViewBag.perfil = role;
            CargoComiteDropDownList();
            return View();
        }
    }
}
