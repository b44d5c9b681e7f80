/*
 * Serves the account pages used before sign-in. The ASP.NET Identity sign-in, user and role
 * managers are reached through properties that prefer an instance already stored in a field and
 * otherwise fetch the one registered in the current request's OWIN context. Data repositories
 * arrive through the long constructor and are kept in read-only fields, while the short
 * constructor supplies only two managers. PreLogin looks up a typed email and Login reads message
 * text and a return URL from the request. Both pass a Mensajes object through ViewBag.mensaje and,
 * when an address is known, a LoginViewModel carrying it.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Concrete;
using ProyectoCalidad.Domain.Entities;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Linq;
using System.Security.Claims;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using WebPublico.WebUI.Models;
using ProyectoCalidad.WebUI.Models;

namespace WebPublico.WebUI.Controllers
{
    [Authorize]
    public partial class AccountController : Controller
    {
        /// <summary>
        /// Set only by the short constructor; while null, the matching property getter falls back
        /// to the OWIN context on every access.
        /// </summary>
        private ApplicationSignInManager _signInManager;
        private ApplicationUserManager _userManager;
        /// <summary>
        /// The repository fields are assigned only in the long constructor, so under the short
        /// constructor they stay null.
        /// </summary>
        private readonly IInstitucionPostulanteRepository InstitucionPostulanteRepository;
        private readonly IInstitucionPublicaRepository InstitucionPublicaRepository;
        private readonly IUsuariosRepository usuariosRepository;
        private readonly ICargoComiteRepository cargoComiteRepository;
        private readonly IEvaluadorPremioRepository EvaluadorPremioRepository;
        private readonly IInstitucionNRepository InstitucionRepository;
        private readonly IProvinciaRepository ProvinciaRepository;
        private readonly IDireccionRegionalRepository DireccionRegionalRepository;
        private readonly IDistritoEducativoRepository DistritoEducativoRepository;
        private readonly IMunicipioRepository MunicipioRepository;
        private readonly ISRSRepository SRSRepository;
        private readonly IDPSRepository DPSRepository;
        private readonly IRegistroOrganismoRepository RegistroOrganismoRepository;
        private readonly IUsuarioDocumentoRepository UsuarioDocumentoRepository;
        private readonly IPremioRepository PremioRepository;
        private readonly IJuradoInstitucionRepository JuradoInstitucionRepository;
        /// <summary>
        /// Same interface type as EvaluadorPremioRepository but filled from its own constructor
        /// parameter, so the two fields can hold different instances.
        /// </summary>
        private readonly IEvaluadorPremioRepository EvaluadorRepository;
        private readonly IEquipoEvaluadorRepository EquipoEvaluadorRepository;
        private readonly IJuradoRepository JuradoRepository;
        private readonly IAgendasRepository AgendaRepository;
        private readonly ISecretariaRepository SecretariaRepository;
        private readonly IPostulanteRepository PostulanteRepository;
        /// <summary>
        /// No constructor assigns this, so RoleManager always resolves from the OWIN context unless
        /// the private setter is used.
        /// </summary>
        private ApplicationRoleManager _roleManager;
        private const string XsrfKey = "XsrfId";
        /// <summary>
        /// Created with each controller instance rather than passed in like the repositories.
        /// </summary>
        private EFDbContext db = new EFDbContext();

        /// <summary>
        /// Takes every repository as a parameter but no managers, which leaves the three manager
        /// properties to resolve lazily from the OWIN context.
        /// </summary>
        public AccountController(IUsuariosRepository usuariosRepo, ICargoComiteRepository cargoComiteRepo, IEvaluadorPremioRepository evaluadorPremioRepository, IInstitucionPostulanteRepository institucionPostulanteRepository, IInstitucionPublicaRepository institucionPublicaRepository, IInstitucionNRepository institucionRepository, IProvinciaRepository provinciaRepository, IDireccionRegionalRepository direccionRegionalRepository, IDistritoEducativoRepository distritoEducativoRepository, IMunicipioRepository municipioRepository, IPostulanteRepository potulanteRepository, ISRSRepository srsRepository, IDPSRepository dpsRepository, IRegistroOrganismoRepository registroOrganismoRepository, IUsuarioDocumentoRepository usuarioDocumentoRepository, IPremioRepository premioRepository, IJuradoRepository juradoRepository, IEquipoEvaluadorRepository equipoEvaluador, IEvaluadorPremioRepository evaluadorRepository, ISecretariaRepository secretariaRepository, IJuradoInstitucionRepository juradoInstitucionRepository, IAgendasRepository agendaRepository)
        {
            this.InstitucionPublicaRepository = institucionPublicaRepository;
            this.usuariosRepository = usuariosRepo;
            this.cargoComiteRepository = cargoComiteRepo;
            this.EvaluadorPremioRepository = evaluadorPremioRepository;
            this.InstitucionPostulanteRepository = institucionPostulanteRepository;
            this.InstitucionRepository = institucionRepository;
            this.ProvinciaRepository = provinciaRepository;
            this.DistritoEducativoRepository = distritoEducativoRepository;
            this.DireccionRegionalRepository = direccionRegionalRepository;
            this.MunicipioRepository = municipioRepository;
            this.SRSRepository = srsRepository;
            this.DPSRepository = dpsRepository;
            this.RegistroOrganismoRepository = registroOrganismoRepository;
            this.UsuarioDocumentoRepository = usuarioDocumentoRepository;
            this.PremioRepository = premioRepository;
            this.JuradoRepository = juradoRepository;
            this.EvaluadorRepository = evaluadorRepository;
            this.EquipoEvaluadorRepository = equipoEvaluador;
            this.PostulanteRepository = potulanteRepository;
            this.JuradoInstitucionRepository = juradoInstitucionRepository;
            this.AgendaRepository = agendaRepository;
            this.SecretariaRepository = secretariaRepository;
        }
        /// <summary>
        /// Assigns the user and sign-in managers through their private setters. RoleManager and all
        /// repository fields are left unassigned.
        /// </summary>
        public AccountController(ApplicationUserManager userManager, ApplicationSignInManager signInManager)
        {
            UserManager = userManager;
            SignInManager = signInManager;
        }

        public ApplicationSignInManager SignInManager
        {
            get
            {
                // The ?? lets a stored manager win. Otherwise the per-request instance is read
                // from the OWIN environment, which needs a live HttpContext, so this works only
                // while a request is being handled.
                return _signInManager ?? HttpContext.GetOwinContext().Get<ApplicationSignInManager>();
            }
            private set
            {
                _signInManager = value;
            }
        }

        public ApplicationUserManager UserManager
        {
            get
            {
                // GetUserManager<T> is the Identity extension that reads the manager registered on
                // the OWIN context, with the same fallback rule as SignInManager.
                return _userManager ?? HttpContext.GetOwinContext().GetUserManager<ApplicationUserManager>();
            }
            private set
            {
                _userManager = value;
            }
        }

        public ApplicationRoleManager RoleManager
        {
            get
            {
                // Same fallback as the other managers, read with the generic OWIN Get<T>.
                return _roleManager ?? HttpContext.GetOwinContext().Get<ApplicationRoleManager>();
            }
            private set
            {
                _roleManager = value;
            }
        }

        // POST: /Account/PreLogin
        [HttpPost]
        [AllowAnonymous]
        public ActionResult PreLogin(string Email)
        {
            // Antes de la contraseña no se dice si la cuenta existe ni qué roles tiene: la misma página para todo correo.
            var user = UserManager.FindByEmail(Email);
            Mensajes msj = new Mensajes();
            if (user == null)
            {
                msj.mensaje = "";
                msj.texto = "";
                msj.tipo = "";
                ViewBag.mensaje = msj;
                ViewBag.roles = new List<string>();
                // Echoes the address exactly as typed, since no stored one exists.
                return View(new LoginViewModel { Email = Email });
            }
            else
            {
                // Uses the stored address rather than the typed one. This is the only difference
                // from the not-found branch, because the messages and roles are identical.
                LoginViewModel model = new LoginViewModel { Email = user.Email };
                ViewBag.roles = new List<string>();
                msj.mensaje = "";
                msj.texto = "";
                msj.tipo = "";
                ViewBag.mensaje = msj;
                return View(model);
            }
        }

        /// <summary>
        /// Overrides the class-level [Authorize] so anonymous visitors reach this action. The
        /// message parts and returnUrl are bound from the request.
        /// </summary>
        [AllowAnonymous]
        public ActionResult Login(string returnUrl, string userID, string mensaje, string texto, string tipo)
        {
            // el correo de la cuenta solo se muestra a quien ya la tiene abierta
            var user = userID == User.Identity.GetUserId() ? usuariosRepository.GetUsuariosById(userID) : null;
            // The three message parts are copied straight from the request, so whatever redirected
            // here decides which notice the view receives.
            Mensajes msj = new Mensajes();
            msj.texto = texto;
            msj.mensaje = mensaje;
            msj.tipo = tipo;
            ViewBag.mensaje = msj;
            // Handed to the view unchanged through ViewBag.
            ViewBag.ReturnUrl = returnUrl;
            // Only a matched user prefills the email. Otherwise View() is returned with a null
            // model.
            if (user != null)
            {
                LoginViewModel model = new LoginViewModel { Email = user.Email };
                return View(model);
            }

            return View();
        }
    }
}
