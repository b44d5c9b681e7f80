/*
 * MVC controller for the public award pages. Each award page looks up the active award whose type
 * has the acronym given in the URL. The national page also builds a view model from that award's
 * agenda entries and, for a signed-in user, adds an award id based on their role. The
 * institutional and provincial pages pass only the award id through ViewBag. The remaining actions
 * return static views under fixed routes.
 */
using Microsoft.AspNet.Identity;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;
using WebPublico.WebUI.Models;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace WebPublico.WebUI.Controllers
{
    public class PremiosController : Controller
    {
        /// <summary>
        /// Repositories are injected through the constructor and only read from; this controller
        /// never writes through them.
        /// </summary>
        private readonly IAgendasRepository AgendaReposiory;
        private readonly IPremioRepository PremioRepository;
        private readonly IUsuariosRepository UsuariosRepository;
        private readonly IInstitucionPublicaRepository OrganismoRepository;
        private readonly IInstitucionPostulanteRepository InstitucionPostulanteRepository;
        private readonly IEvaluadorPremioRepository EvaluadorRepository;
        private readonly ITipoPremioRepository TipoPremioRepository;

        public PremiosController(ITipoPremioRepository tipoPremioRepository, IAgendasRepository agendasReposiory, 
            IEvaluadorPremioRepository evaluadorRespository,
            IInstitucionPostulanteRepository institucionPostulanteRepository,
            IPremioRepository premioRepository, IUsuariosRepository usuariosRepository,
            IInstitucionPublicaRepository organismoRepository)
        {
            this.AgendaReposiory = agendasReposiory;
            this.PremioRepository = premioRepository;
            this.UsuariosRepository = usuariosRepository;
            this.OrganismoRepository = organismoRepository;
            this.InstitucionPostulanteRepository = institucionPostulanteRepository;
            this.EvaluadorRepository = evaluadorRespository;
            this.TipoPremioRepository = tipoPremioRepository;

        }

        // GET: Premios
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult PremioNacional(string siglas)
        {
            // When several active awards share the same acronym, FirstOrDefault takes whichever
            // the repository yields first. When none match, the view gets no model and
            // ViewBag.premio is null.
            var premio = PremioRepository.Premio.Where(x => x.TipoPremio.Siglas == siglas && x.Estado == true).FirstOrDefault();

            if (premio == null)
            {
                ViewBag.premio = null;
                return View();
            }
            else
            {
                PremioAgendaModelView premioAgenda = new PremioAgendaModelView();
                premioAgenda.Premio = premio;
                var premioID = premioAgenda.Premio.PremioID;
                // Entries are sorted by start time, so the view lists them in chronological order.
                // ToList runs the query once, and the checks below then work on this in-memory
                // list.
                List<Agendas> agendas = AgendaReposiory.Agendas
                    .Where(x => x.PremioID == premioID)
                    .OrderBy(x => x.FechaHoraInicio).ToList();
                ViewBag.eventos = agendas;
                // This is the whole award-type collection, not just the type of the award found
                // above.
                premioAgenda.TipoPremio = TipoPremioRepository.TipoPremio;
                premioAgenda.PremioID = premioID;
                premioAgenda.Eventos = agendas;
                // Each phase flag is true when at least one active agenda entry has exactly that
                // EstadoActividad text. Because the list is in memory, the match is
                // case-sensitive. For example, an active "Postularse" entry would leave Postularse
                // false.
                premioAgenda.Postularse = agendas.Any(x => x.EstadoActividad == "POSTULARSE" && x.IsActive);
                premioAgenda.Autodiagnostico = agendas.Any(x => x.EstadoActividad == "AUTODIAGNOSTICO" && x.IsActive);
                premioAgenda.Evaluacion = agendas.Any(x => x.EstadoActividad == "EVALUACION" && x.IsActive);
                premioAgenda.Deliberacion = agendas.Any(x => x.EstadoActividad == "DELIBERACION" && x.IsActive);
                // ViewBag.premioID is set only when a user record is found. Otherwise the view
                // does not receive it at all.
                ApplicationUser usuario = UsuariosRepository.GetUsuariosById(User.Identity.GetUserId());

                if (usuario != null)
                {
                    var premioIdPorUsuario = obtenerPremioIDDelUsuario(usuario);
                    ViewBag.premioID = premioIdPorUsuario;
                }

                return View(premioAgenda);
            }   
        }

        public ActionResult PremioInstitucional(string siglas)
        {
            var premio = PremioRepository.Premio.Where(x => x.TipoPremio.Siglas == siglas && x.Estado == true).FirstOrDefault();
            if (premio == null)
            {
                ViewBag.premio = null;
                return View();
            }
            else
            {
                // Unlike the national page, only the award id is passed here. No model or agenda
                // data is loaded.
                ViewBag.premio = premio.PremioID;
                return View();
            }
        }

        public ActionResult PremioProvincial(string siglas)
        {
            var premio = PremioRepository.Premio.Where(x => x.TipoPremio.Siglas == siglas && x.Estado == true).FirstOrDefault();
            if(premio == null)
            {
                ViewBag.premio = null;
                return View();
            }
            else
            {
                ViewBag.premio = premio.PremioID;
                return View();
            }
            
        }


        /// <summary>
        /// These routes start with "~", so they ignore any controller prefix. They place static
        /// pages under the national-award URL path.
        /// </summary>
        [Route("~/Premios/PremioNacional/Proceso_seleccion")]
        public ActionResult ProcesoSeleccion()
        {
            return View();
        }
        [Route("~/Premios/PremioNacional/Bases")]
        public ActionResult Bases()
        {
            return View();
        }
        [Route("~/Premios/PremioNacional/Pasos-Inscripcion")]
        public ActionResult PasosInscripcion()
        {
            return View();
        }
        [Route("~/Premios/PremioNacional/Calendario")]
        public ActionResult Calendario()
        {
            return View();
        }
        /// <summary>
        /// Returns the award linked to the user through their role. It starts at 0, and 0 is
        /// returned for any other role or when a lookup finds nothing.
        /// </summary>
        private int? obtenerPremioIDDelUsuario(ApplicationUser usuario)
        {
            int? premioId = 0;
            switch (usuario.Role)
            {
                case "POSTULANTE": 
                    // The applicant's institution is matched against postulant rows by comparing
                    // InstitucionID with the institution's OrganismoID.
                    var institucion = OrganismoRepository.GetInstitucionById(usuario.InstitucionPublicaID);
                    if (institucion != null)
                    {
                        // Only the first postulant row for the institution is used, even if the
                        // institution has rows for several awards.
                        var institucionPostulante = InstitucionPostulanteRepository
                            .InstitucionPostulantes.FirstOrDefault(x => x.InstitucionID == institucion.OrganismoID);
                        if(institucionPostulante != null)
                        {
                            premioId = institucionPostulante.PremioID;
                        }
                    }
                    return premioId;
                case "EVALUADOR-EXTERNO":
                    // Only the evaluator's first assignment is considered. An assignment with
                    // PremioID 0 or less leaves the result at 0, while one with PremioID 5 returns
                    // 5.
                    var evaluadorPremio = EvaluadorRepository.EvaluadoresPorPremio.FirstOrDefault(x => x.UsuarioID == usuario.Id);
                    if (evaluadorPremio != null)
                    {
                        if(evaluadorPremio.PremioID > 0)
                        {
                            premioId = evaluadorPremio.PremioID;
                        }
                    }
                    return premioId;
                default: break;
            }
            return premioId;
        }
    }
}
