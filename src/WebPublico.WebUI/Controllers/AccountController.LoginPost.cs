/*
 * Handles the posted login form: it checks email and password with the OWIN sign-in manager, then
 * redirects on success or re-renders the form with a Spanish error message.
 */
using System.Web;
using System.Web.Mvc;
using Microsoft.Owin.Security;
using Microsoft.AspNet.Identity;
using Microsoft.Owin.Security.Cookies;
using Microsoft.AspNet.Identity.Owin;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Concrete;
using ProyectoCalidad.WebUI.Models;
using WebPublico.WebUI.Models;

namespace WebPublico.WebUI.Controllers
{
    public partial class AccountController : Controller
    {
        // POST: /Account/Login
        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        public async System.Threading.Tasks.Task<ActionResult> Login(LoginViewModel model, string password, string returnUrl)
        {
            // The password comes as its own parameter rather than from the model, and the sign-in
            // is neither persistent nor counted toward lockout; only Success redirects, and any
            // other status, such as LockedOut, gets the same error. IsLocalUrl rejects external
            // URLs, so a bad returnUrl leads to Home/Index.
            if (await SignInManager.PasswordSignInAsync(model.Email, password, false, false) == SignInStatus.Success)
                return Url.IsLocalUrl(returnUrl) ? Redirect(returnUrl) : (ActionResult)RedirectToAction("Index", "Home");
            ViewBag.mensaje = new Mensajes { mensaje = "Inicio de sesión no válido", texto = "El correo o la contraseña no son correctos", tipo = "error" };
            return View(model);
        }
    }
}
