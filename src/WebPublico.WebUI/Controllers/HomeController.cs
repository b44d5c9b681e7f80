/*
 * Serves the public site's home pages and the layout's child actions. It passes query-string
 * messages into views, lists award types and builds the header button from the signed-in user's
 * institution and award application. It also turns an error text into a readable message. Four
 * repositories arrive through the constructor, and these actions only read from them.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Concrete;
using ProyectoCalidad.WebUI.Models;
using ProyectoCalidad.Domain.Entities;
using Microsoft.AspNet.Identity;

namespace WebPublico.WebUI.Controllers
{
    public class HomeController : Controller
    {
        private IUsuariosRepository UsuarioRepository;
        private IInstitucionPublicaRepository OrganismoRepository;
        private readonly ITipoPremioRepository TipoPremioRepository;
        private readonly IPostulanteRepository PostulanteRepository;

        public HomeController(ITipoPremioRepository tipoPremioRepository, IUsuariosRepository usuarioRepository, IInstitucionPublicaRepository organismoRepository, IPostulanteRepository postulanteRepository)
        {
            PostulanteRepository = postulanteRepository;
            this.UsuarioRepository = usuarioRepository;
            OrganismoRepository = organismoRepository;
            TipoPremioRepository = tipoPremioRepository;
        }

        //
        // GET: /Home/
        public ActionResult Index(string mensaje, int? param, string texto, string tipo)
        {
            // TempData gets only mensaje and texto, while the view's Mensajes object also carries
            // tipo, which is the error-styling value that the login action sets.
            TempData["mensaje"] = mensaje;
            TempData["texto"] = texto;            
            ViewBag.mensaje = new Mensajes
            {
                mensaje = mensaje,
                texto = texto,
                tipo = tipo
            };
            return View();            
        }

        public ActionResult IndexPIMP(string mensaje, int? param)
        {
            // Only the value "institucionExiste" fills TempData; for example, param 7 gives "La
            // Institución con el ID: 7 ya se encuentra postulando", and a null param leaves the ID
            // empty. Every other value renders the view without a message.
            if (mensaje == "institucionExiste")
            {
                TempData["mensaje"] = "institucionNoExiste";
                TempData["texto"] = String.Format("La Institución con el ID: " + param + " ya se encuentra postulando");
                return View();
            }
            else
            {
                return View();
            }
        }

        public ActionResult About()
        {
            ViewBag.Message = "Your application description page.";

            return View();
        }

        [ChildActionOnly]
        public ActionResult TipoPremiosLi()
        {
            // The IQueryable goes to the partial unevaluated, so the query runs when the view
            // enumerates it.
            IQueryable<TipoPremio> _tipoPremio = TipoPremioRepository.TipoPremio;
            return PartialView("_TiposPremioLi", _tipoPremio);
        }

        public ActionResult Contact()
        {
            ViewBag.Message = "Your contact page.";

            return View();
        }

        public ActionResult Referencias()
        {
            return View();
        }

        [ChildActionOnly]
        public ActionResult GetMenuButton()
        {
            // Relies on an authenticated user, because GetUserId reads the id claim from the
            // current identity.
            ApplicationUser Usuario = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
            Organismo Organismo = OrganismoRepository.GetInstitucionById(Usuario.InstitucionPublicaID);

            ViewBag.usuario = Usuario;
            // Casting to int? makes FirstOrDefault return null for a user with no Postulante row,
            // instead of 0, which could be mistaken for a premio ID.
            ViewBag.premioID = PostulanteRepository.Postulantes.Where(x => x.UserID == Usuario.Id).Select(x => (int?)x.PremioID).FirstOrDefault();
            return PartialView("_headerButton", Organismo);
        }

        public ActionResult ErrorPage(string ex)
        {
            Mensajes mensaje = new Mensajes();
            // Matches the default message of a NullReferenceException exactly; any other text,
            // including a translated one, is shown as it stands with the contact hint.
            if (ex == "Object reference not set to an instance of an object.")
            {
               mensaje.mensaje = "No se encontró valor alguno con los parámetros indicados";
               mensaje.texto = "Verifique los parametros o verifique si existen registros creados unidos al parametro utilizado";
               TempData["message"] = mensaje;
               return View("ErrorPage");
            }
            mensaje.mensaje = ex;
            mensaje.texto = "Contacte al departamento de coordinación del Premio";
            TempData["message"] = mensaje;
            return View("ErrorPage");
        }
    }
}
