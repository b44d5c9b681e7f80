/*
 * Handles how a public institution registers as an applicant for an award, uploads and views its
 * commitment PDF and memory files, and reviews its profile with guide progress.
 * CrearInstitucionPostulante prefills a model and the dropdowns. The POST
 * EditarInstitucionPostulante then checks that the user is the coordinator, stores the commitment,
 * saves the record, expands the award's guide into one GuiaPostulantes row per example and sends
 * notification emails. Perfil and PerfilById gather guide rows, progress, the closing date and the
 * team, and turn short status codes sent by redirects into TempData texts. Upload, view and delete
 * actions share one folder layout and the RutaCartaCompromiso field.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using ProyectoCalidad.Domain;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Concrete;
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.Models;
using ProyectoCalidad.WebUI.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using WebPublico.WebUI.Models;

namespace WebPublico.WebUI.Controllers
{
    /// <summary>
    /// Every action needs a signed-in user, except GetPremioGuia, which opts out with
    /// AllowAnonymous.
    /// </summary>
    [Authorize]
    public class InstitucionPostulanteController : Controller
    {
        /// <summary>
        /// Data access goes only through these injected repositories. Perfil is the one exception:
        /// it also opens its own EFDbContext for a join. This first field is not readonly, unlike
        /// the others, but nothing in this class assigns it after construction.
        /// </summary>
        private IInstitucionPostulanteRepository InstitucionPostulanteRepository;
        private readonly IPremioRepository PremioRepository;
        private readonly IUsuariosRepository UsuarioRepository;
        private readonly IInstitucionPublicaRepository InstitucionPublicaRepository;
        private readonly IGuiaPostulantesRepository GuiaPostulanteRepository;
        private readonly IGuiaRepository GuiaRepository;
        private readonly ICriteriosRepository CriterioRepository;
        private readonly ISubCriterioRepository SubCriterioRepository;
        private readonly IEjemplosRepository EjemploRepository;
        private readonly IFuncionariosRepository FuncionarioRepository;
        private readonly IGuiaDetalleRepository GuiaDetalleRepository;
        private readonly IMemoriaGuiaPostulanteRepository MemoriaRepository;
        private readonly IPremioGuiaRepository PremioGuiaRepository;
        private readonly IAgendasRepository AgendaRepository;
        private readonly IPostulanteRepository PostulanteRepository;

        /// <summary>
        /// The dependency container supplies these repositories. The parameter order differs from
        /// the field order, so each assignment below pairs a parameter with its field by name, not
        /// by position.
        /// </summary>
        public InstitucionPostulanteController(IFuncionariosRepository funcionarioRepository, IEjemplosRepository EjemploRepo, ISubCriterioRepository SubCriterioRepo, ICriteriosRepository CriterioRepo, IGuiaRepository GuiaRepo, IGuiaPostulantesRepository GuiaPostulanteRepo, IInstitucionPostulanteRepository InstitucionPostulanteRepo, IPremioRepository PremioRepo, IUsuariosRepository UsuarioRepo, IInstitucionPublicaRepository InstitucionRepo,
            IGuiaDetalleRepository guiaDetalleRepository,
            IAgendasRepository agendaRepository,
            IPostulanteRepository postulanteRepository,
            IMemoriaGuiaPostulanteRepository memorioaRepository,
            IPremioGuiaRepository premioGuiaRepository)
        {
            InstitucionPostulanteRepository = InstitucionPostulanteRepo;
            PremioRepository = PremioRepo;
            UsuarioRepository = UsuarioRepo;
            InstitucionPublicaRepository = InstitucionRepo;
            GuiaPostulanteRepository = GuiaPostulanteRepo;
            GuiaRepository = GuiaRepo;
            CriterioRepository = CriterioRepo;
            SubCriterioRepository = SubCriterioRepo;
            EjemploRepository = EjemploRepo;
            FuncionarioRepository = funcionarioRepository;
            GuiaDetalleRepository = guiaDetalleRepository;
            AgendaRepository = agendaRepository;
            MemoriaRepository = memorioaRepository;
            PostulanteRepository = postulanteRepository;
            PremioGuiaRepository = premioGuiaRepository;
        }

        // GET: InstitucionPostulante
        public ActionResult Index()
        {
            // Loads every applicant record into memory with no filter by user or award.
            var model = InstitucionPostulanteRepository.InstitucionPostulantes.ToList();
            return View(model);
        }
        /// <summary>
        /// Builds the blank application form for the signed-in user's institution and award
        /// premioID. Guard clauses send the user home when their organism is missing or already
        /// postulating in an active award. The optional mensaje, texto and tipo arrive from
        /// redirects (for example from the POST when the user is not a coordinator) and are shown
        /// through ViewBag.mensaje. The form is rendered with the EditarInstitucionPostulante view,
        /// so creating and editing share one page.
        /// </summary>
        [System.Web.Mvc.Authorize]
        public ActionResult CrearInstitucionPostulante(int premioID, string mensaje = "", string texto = "", string tipo = "")
        {
            ApplicationUser user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
            Premio premio = PremioRepository.GetPremioGetById(premioID);
            Mensajes cargarEliminar = new Mensajes();
            cargarEliminar.mensaje = mensaje;
            cargarEliminar.texto = texto;
            cargarEliminar.tipo = tipo;
            ViewBag.mensaje = cargarEliminar;

            // This lookup is keyed by the user ID. The Institution lookup further down uses the
            // user's InstitucionPublicaID instead, so the two checks can reach different outcomes.
            var organismo = InstitucionPublicaRepository.GetOrganismoByUserId(User.Identity.GetUserId());
            if (organismo == null)
                return RedirectToAction("Index", "Home", new { institucionExiste = user.InstitucionPublicaID });
            // True means this organism already has an applicant record in an award the repository
            // treats as active. Only one running postulation per organism is allowed.
            bool existsInstitucionPostulante = InstitucionPostulanteRepository.ValidateExisteInstitucionPostulanteAndPremioActivo(organismo.OrganismoID, premioID);

            if (existsInstitucionPostulante)
            {
                return RedirectToAction("Index", "Home", new { mensaje = "Institucion Activa", texto = "actualmente está postulando en un premio activo, debe esperar que termine la postulación", tipo = "error" });
            }

            InstitucionPostulante model = new InstitucionPostulante();
            // FechaCreacion is set here only for display. The POST sets it again when the record
            // is new (ID 0).
            model.FechaCreacion = DateTime.Now;
            var userId = User.Identity.GetUserId();

            // FirstOrDefault returns null when no institution carries the user's
            // InstitucionPublicaID, and in that case the NoExiste view is rendered instead of the
            // form.
            var Institution = InstitucionPublicaRepository.Instituciones.FirstOrDefault(x => x.OrganismoID == user.InstitucionPublicaID);
            if (Institution == null)
                return View("NoExiste");
            model.InstitucionNombre = Institution.Nombre;
            model.InstitucionID = Institution.OrganismoID;
            model.UserID = userId;

            // isMap is true only for an exact, case-sensitive match on this institution name. That
            // institution's award dropdown then also lists inactive awards (see
            // PremiosDropDownList).
            bool isMap = false;
            if (Institution.Nombre == "Ministerio de Administración Pública")
            {
                isMap = true;
            }
            else { isMap = false; }

            PremiosDropDownList(premioID,isMap);
            InstitucionDropDownList(Institution.OrganismoID);
            // Internal-sector institutions get the responsible official as free text with
            // FuncionarioID 0. Every other sector picks an official from the dropdown, preselected
            // with the institution's own FuncionarioID.
            if (Institution.Sector == "Interno")
            {
                model.FucionarioResponsable = Institution.FuncionarioNombre;
                model.FuncionarioID = 0;

            }
            else
            {
                FuncionarionDropdownList(Institution.FuncionarioID);

            }
            ViewBag.premioID = premioID;
            ViewBag.premio = premio;
            // The first award-guide link for the award is the default selection. It may be null,
            // and the ?. then passes null, so nothing is preselected.
            var guiaPremio = PremioGuiaRepository.PremioGuiaList.FirstOrDefault(x => x.PremioID == premioID);
            // The same award-guide list that PremioGuiasDropDownList builds, also carried on the
            // view model so the form can iterate it directly.
            var premioGuias = PremioGuiaRepository.PremioGuiaList.Where(x => x.PremioID == premioID).OrderBy(x => x.Descripcion).ToList();
            PremioGuiasDropDownList(premioID, guiaPremio?.PremioGuiaID);

            var editIntitucionPostulanteModel = new EditarInstitucionPostulanteView()
            {
                PremioGuias = premioGuias,
                InstitucionPostulante = model
            };
            return View("EditarInstitucionPostulante", editIntitucionPostulanteModel);
        }

        // GET: InstitucionPostulante
        public ActionResult InstitucionesPostulantesPorUsuario(string id, int? premioID)
        {
            // Clears the message so the view always finds ViewBag.mensaje set, even though this
            // action only redirects. The route id argument is not read. The institution comes from
            // the signed-in user.
            Mensajes cargarEliminar = new Mensajes();
            cargarEliminar.mensaje = "";
            cargarEliminar.texto = "";
            cargarEliminar.tipo = "";
            ViewBag.mensaje = cargarEliminar;
            var user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
            // The institution is resolved from the user's InstitucionPublicaID, not from the
            // user-ID lookup used in CrearInstitucionPostulante.
            var organismo = InstitucionPublicaRepository.GetInstitucionById(user.InstitucionPublicaID);
            if (organismo == null)
            {
                return RedirectToAction("CrearInstitucionPostulante", new { premioID = premioID });
            }

            // Looks for this institution's record in the requested award. If there is none, the
            // user goes to the create form, so this action acts as a "create or open profile"
            // switch.
            var model = InstitucionPostulanteRepository.InstitucionPostulantes.FirstOrDefault(x => x.InstitucionID == organismo.OrganismoID && x.PremioID == premioID);

            if (model == null)
                return RedirectToAction("CrearInstitucionPostulante", new { premioID = premioID });

            return RedirectToAction("Perfil", new { id = model.InstitucionPostulanteID, premioID = premioID });
        }

        /// <summary>
        /// Loads an existing applicant record by ID for editing. The award dropdown uses isMap
        /// false here, so only awards whose Estado is not false are listed. The guide options are
        /// limited to the record's award.
        /// </summary>
        public ActionResult EditarInstitucionPostulante(int InsticionID)
        {
            var model = InstitucionPostulanteRepository.GetInstitucionPostulanteById(InsticionID);
            PremiosDropDownList(model.PremioID, false);
            InstitucionDropDownList(model.InstitucionID);

            return View(new EditarInstitucionPostulanteView { InstitucionPostulante = model, PremioGuias = PremioGuiaRepository.PremioGuiaList.Where(x => x.PremioID == model.PremioID).ToList() });
        }

        /// <summary>
        /// Renders the applicant profile. Redirects pass short codes in mensaje such as
        /// cargaCompleta or sizeArchivo. Each known code sets TempData texts and returns early. Any
        /// other non-empty tipo shows the caller's own mensaje, texto and tipo through
        /// ViewBag.mensaje. An id of 0 skips everything and sends the user home.
        /// </summary>
        public ActionResult Perfil(int id, string retorno, string mensaje, string tipo, string texto, int? premioID)
        {
            var model = new InstitucionPostulantePerfilModel();
            if (id != 0)
            {
                Mensajes cargarEliminar = new Mensajes();
                cargarEliminar.mensaje = "";
                cargarEliminar.texto = "";
                cargarEliminar.tipo = "";
                // The caller's message is used only when tipo is present. A redirect that sends
                // only mensaje, with no tipo, leaves the three fields empty.
                if (!string.IsNullOrEmpty(tipo))
                {
                    cargarEliminar.mensaje = mensaje;
                    cargarEliminar.texto = texto;
                    cargarEliminar.tipo = tipo;
                }

                // Each of the three lookups below must succeed in order: applicant record, its
                // public organism, then at least one generated guide row. Any miss sets TempData
                // and redirects home instead of rendering a partial profile.
                var instPostulante = InstitucionPostulanteRepository.InstitucionPostulantes.FirstOrDefault(x => x.InstitucionPostulanteID == id);
                if (instPostulante == null)
                {
                    TempData["mensaje"] = "institucionNoExiste";
                    TempData["texto"] = "La institución con el ID: " + id.ToString() + "no existe en la base de datos";
                    return RedirectToAction("Index", "Home");
                }
                var organismo = InstitucionPublicaRepository.GetInstitucionById(instPostulante.InstitucionID);
                if (organismo == null)
                {
                    TempData["mensaje"] = "institucionNoExiste";
                    TempData["texto"] = "La institución con el ID: " + id.ToString() + "no existe en la base de datos";
                    return RedirectToAction("Index", "Home");
                }
                var guia = GuiaPostulanteRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == instPostulante.InstitucionPostulanteID).ToList();
                if (guia.Count == 0)
                {
                    TempData["mensaje"] = "institucionNoExiste";
                    TempData["texto"] = "La guía para la institucion con el ID : " + instPostulante.InstitucionPostulanteID.ToString() + "aún no ha sido generada";
                    return RedirectToAction("Index", "Home");
                }
                List<ApplicationUser> equipoPostulanteUsuarios = new List<ApplicationUser>();
                List<Postulante> equipoPostulante = new List<Postulante>();
                // A short-lived context is opened just for this join, because the repositories
                // expose Postulantes and Users separately.
                using (var context = new EFDbContext())
                {
                    // The team is every Postulante in this award whose user belongs to the same
                    // institution, matched by joining on UserID = Id.
                    equipoPostulante = (from a in context.Postulantes
                                        join u in context.Users
                                        on a.UserID equals u.Id
                                        where
                                        a.PremioID == instPostulante.PremioID &&
                                        u.InstitucionPublicaID == instPostulante.InstitucionID
                                        select a).ToList();

                    foreach (var postulante in equipoPostulante)
                    {
                        // Navigation data is filled one row at a time through the repositories, so
                        // each team member costs two extra lookups.
                        postulante.Usuario = UsuarioRepository.GetUsuariosById(postulante.UserID);
                        postulante.Premio = PremioRepository.GetPremioGetById(postulante.PremioID);
                    }
                    model.Postulantes = equipoPostulante;


                    // With no Postulante rows, the page falls back to the institution's users. It
                    // takes at most 3 of them in creation order, then keeps only those created on
                    // or before a fixed cutoff. Example: of users created before, after and before
                    // the cutoff, only the first and third remain.
                    if (equipoPostulante.Count == 0)
                    {
                        equipoPostulanteUsuarios = UsuarioRepository.Usuarios.Where(x => x.InstitucionPublicaID == instPostulante.InstitucionID).OrderBy(x => x.FechaCreacion).Take(3).ToList();
                        foreach (var item in equipoPostulanteUsuarios.ToList())
                        {
                            // GetValueOrDefault turns a missing creation date into
                            // DateTime.MinValue. The difference is then negative, so such users
                            // are kept.
                            if ((item.FechaCreacion.GetValueOrDefault() - new DateTime(2020, 7, 1)).TotalDays > 0)
                            {
                                equipoPostulanteUsuarios.Remove(item);
                            }
                        }
                        // When the fallback leaves nobody, the profile is not shown at all.
                        if (equipoPostulanteUsuarios.Count == 0)
                        {
                            TempData["mensaje"] = "institucionNoExiste";
                            TempData["texto"] = "No existen usuarios asociados a la institución con el ID : " + instPostulante.InstitucionPostulanteID.ToString();
                            return RedirectToAction("Index", "Home");
                        }
                        ViewBag.equipoPostulanteUsuarios = equipoPostulanteUsuarios;
                    }

                }



                // Progress, memory, closing date and totals are built only when there is more than
                // one guide row. With exactly one row these ViewBag keys stay unset.
                if (guia.Count() > 1)
                {
                    var gui = GuiaPostulanteRepository.GuiaPostulantes.FirstOrDefault(x => x.InstitucionPostulanteID == instPostulante.InstitucionPostulanteID);
                    // The guide comes from the first row's GuiaID. The criteria, however, come
                    // from the guide linked through PremioGuiaID.
                    var guiaDetalle = GuiaRepository.Guias.FirstOrDefault(x => x.GuiaID == gui.GuiaID);
                    var premioGuia = PremioGuiaRepository.GetPremioGuiaById(instPostulante.PremioGuiaID);
                    var criterios = CriterioRepository.Criterios.Where(x => x.GuiaID == premioGuia.GuiaID).ToList();

                    // The repository turns the criteria and this applicant's guide rows into
                    // per-criterion items carrying a porcentaje value.
                    var progress = InstitucionPostulanteRepository.ProgressBar(criterios, guia);

                    // The memory with the highest MemoriaGuiaPostulanteID, meaning the last one
                    // created, is the one shown.
                    var memoria = MemoriaRepository.Memorias.Where(x => x.InstitucionPostulanteID == instPostulante.InstitucionPostulanteID).OrderByDescending(x => x.MemoriaGuiaPostulanteID).FirstOrDefault();

                    // The closing date is the award's first agenda item whose activity text,
                    // lower-cased, contains both "cierre" and "postulaci". That second fragment
                    // matches "postulación" and "postulacion" alike.
                    var agenda = AgendaRepository.Agendas.FirstOrDefault(x => x.PremioID == instPostulante.PremioID && x.Actividad.ToLower().Contains("cierre") && x.Actividad.ToLower().Contains("postulaci"));
                    if (agenda != null)
                    {
                        ViewBag.compromiso = instPostulante.RutaCartaCompromiso;
                        var fecha = agenda.FechaHoraFinal;
                        ViewBag.cierre = fecha;
                        var daysRemain = (fecha - DateTime.Now).TotalDays;
                        // A warning appears only in the last five days before closing. Example:
                        // 3.4 days left gives 0 < 3.4 <= 5, and the text shows Math.Round(3.4) = 3
                        // days. Past deadlines (negative) and more than 5 days show nothing.
                        if (daysRemain > 0 && daysRemain <= 5)
                        {
                            Mensajes advertencia = new Mensajes()
                            {
                                mensaje = "Tiempo Limite está por terminar",
                                texto = string.Format("El tiempo restante para que complete la guía es de {0} dia(s)", Math.Round(daysRemain)),
                                tipo = "warning"
                            };
                            ViewBag.advertencia = advertencia;
                        }
                    }
                    // Sums each criterion's percentage rounded up. Example: 33.2 and 50.0 give 34
                    // + 50 = 84.
                    int total = 0;
                    foreach (var item in progress)
                    {
                        try
                        {
                            // Convert.ToInt32 throws when the ceiling is NaN or outside the int
                            // range. The catch then renders the page with the partial total
                            // reached so far.
                            total += Convert.ToInt32(Math.Ceiling(item.porcentaje));
                        }
                        catch (Exception)
                        {
                            // The error path fills the same ViewBag keys as the normal path below,
                            // plus retorno, equipoPostulante and the raw mensaje, so the view
                            // still finds everything it reads.
                            TempData["tipo"] = "error";
                            TempData["mensaje"] = "Error al calcular porcentaje";
                            TempData["texto"] = "Por favor verífique el cálculo del porcentaje en el servidor";

                            ViewBag.guiadetalle = guiaDetalle;
                            ViewBag.criterios = criterios;
                            ViewBag.progress = progress;
                            ViewBag.guia = guia;
                            ViewBag.total = total;
                            ViewBag.retorno = retorno;
                            ViewBag.equipoPostulante = equipoPostulante;
                            ViewBag.organismo = organismo;
                            ViewBag.mensaje = mensaje;
                            model.InstitucionPostulante = instPostulante;

                            return View(model);
                        }
                    }

                    // Sets ViewBag.memoria explicitly in both branches, so the key is always
                    // present once this block runs.
                    if (memoria != null)
                    {
                        ViewBag.memoria = memoria;
                    }
                    else
                    {
                        ViewBag.memoria = null;
                    }

                    ViewBag.guiadetalle = guiaDetalle;
                    ViewBag.criterios = criterios;
                    ViewBag.progress = progress;
                    ViewBag.guia = guia;
                    ViewBag.total = total;
                    ViewBag.organismo = organismo;
                }

                // Each block below maps a status code from a redirect to its TempData texts. It
                // returns immediately, so ViewBag.mensaje is not set for these codes.
                // compromisoEliminado reuses the "document does not exist" text.
                if (mensaje == "documentoInvalido")
                {
                    TempData["mensaje"] = "documentoInvalido";
                    TempData["texto"] = "El documento que intenta cargar no es de tipo PDF";

                    model.InstitucionPostulante = instPostulante;
                    return View(model);
                }
                if (mensaje == "institucionNoExiste")
                {
                    TempData["mensaje"] = "institucionNoExiste";
                    TempData["texto"] = "La institución con el ID: " + id.ToString() + "no existe en la base de datos";

                    model.InstitucionPostulante = instPostulante;
                    return View(model);
                }
                if (mensaje == "organismoNoExiste")
                {
                    TempData["mensaje"] = "institucionNoExiste";
                    TempData["texto"] = "La Institución pública con el ID: " + instPostulante.InstitucionID.ToString() + "no existe en la base de datos";

                    model.InstitucionPostulante = instPostulante;
                    return View(model);
                }
                if (mensaje == "sizeArchivo")
                {
                    TempData["mensaje"] = "sizeArchivo";
                    TempData["texto"] = string.Format("el Archivo sobre pasa el límite de MB permitidos!");

                    model.InstitucionPostulante = instPostulante;
                    return View(model);
                }
                if (mensaje == "noCarga")
                {
                    TempData["mensaje"] = "noCarga";
                    TempData["texto"] = string.Format("No ha cargado ningún archivo, favor seleccionar uno");

                    model.InstitucionPostulante = instPostulante;
                    return View(model);
                }
                if (mensaje == "cargaCompleta")
                {
                    TempData["mensaje"] = "cargaCompleta";
                    TempData["texto"] = string.Format("Documento cargado correctamente, pasará a revisión");

                    model.InstitucionPostulante = instPostulante;
                    return View(model);
                }
                if (mensaje == "noExiste")
                {
                    TempData["mensaje"] = "noExiste";
                    TempData["texto"] = string.Format("El documento no existe");

                    model.InstitucionPostulante = instPostulante;
                    return View(model);
                }
                if (mensaje == "compromisoEliminado")
                {
                    TempData["mensaje"] = "compromisoEliminado";
                    TempData["texto"] = string.Format("El documento no existe");
                    model.InstitucionPostulante = instPostulante;
                    return View(model);
                }
                if (mensaje == "edicionCompleta")
                {
                    TempData["mensaje"] = "edicionCompleta";
                    TempData["texto"] = string.Format("Institución actualizada correctamente!");
                    model.InstitucionPostulante = instPostulante;
                    return View(model);
                }

                // Reached only when mensaje is not one of the known codes. The caller-supplied
                // message, if tipo was given, is shown here.
                ViewBag.mensaje = cargarEliminar;
                model.InstitucionPostulante = instPostulante;
                return View(model);
            }

            // id 0 means no record was chosen.
            TempData["mensaje"] = "institucionNoExiste";
            TempData["texto"] = "No hay una institución registrada con el ID: 0";
            return RedirectToAction("Index", "Home");

        }

        /// <summary>
        /// Works like Perfil but passes the entity itself to the view instead of the profile model.
        /// Its team is every user of the institution rather than the Postulante join. It has no
        /// date cutoff or limit of 3.
        /// </summary>
        public ActionResult PerfilById(int id, string retorno, string mensaje, string tipo, string texto, int? premioID)
        {
            if (id != 0)
            {
                Mensajes cargarEliminar = new Mensajes();
                cargarEliminar.mensaje = "";
                cargarEliminar.texto = "";
                cargarEliminar.tipo = "";
                if (!string.IsNullOrEmpty(tipo))
                {
                    cargarEliminar.mensaje = mensaje;
                    cargarEliminar.texto = texto;
                    cargarEliminar.tipo = tipo;
                }

                var instPostulante = InstitucionPostulanteRepository.InstitucionPostulantes.FirstOrDefault(x => x.InstitucionPostulanteID == id);
                if (instPostulante == null)
                {
                    TempData["mensaje"] = "institucionNoExiste";
                    TempData["texto"] = "La institución con el ID: " + id.ToString() + "no existe en la base de datos";
                    return RedirectToAction("Index", "Home");
                }
                var organismo = InstitucionPublicaRepository.GetInstitucionById(instPostulante.InstitucionID);
                if (organismo == null)
                {
                    TempData["mensaje"] = "institucionNoExiste";
                    TempData["texto"] = "La institución con el ID: " + id.ToString() + "no existe en la base de datos";
                    return RedirectToAction("Index", "Home");
                }
                var guia = GuiaPostulanteRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == instPostulante.InstitucionPostulanteID).ToList();
                if (guia.Count == 0)
                {
                    TempData["mensaje"] = "institucionNoExiste";
                    TempData["texto"] = "La guía para la institucion con el ID : " + instPostulante.InstitucionPostulanteID.ToString() + "aún no ha sido generada";
                    return RedirectToAction("Index", "Home");
                }
                // Any institution with no users is sent home, before guide progress is computed.
                var equipoPostulante = UsuarioRepository.Usuarios.Where(x => x.InstitucionPublicaID == instPostulante.InstitucionID).ToList();
                if (equipoPostulante.Count == 0)
                {
                    TempData["mensaje"] = "institucionNoExiste";
                    TempData["texto"] = "No existen usuarios asociados a la institución con el ID : " + instPostulante.InstitucionPostulanteID.ToString();
                    return RedirectToAction("Index", "Home");
                }

                // Same rule as in Perfil: progress and deadline data are built only when more than
                // one guide row exists.
                if (guia.Count() > 1)
                {
                    var gui = GuiaPostulanteRepository.GuiaPostulantes.FirstOrDefault(x => x.InstitucionPostulanteID == instPostulante.InstitucionPostulanteID);
                    var guiaDetalle = GuiaRepository.Guias.FirstOrDefault(x => x.GuiaID == gui.GuiaID);
                    var premioGuia = PremioGuiaRepository.GetPremioGuiaById(instPostulante.PremioGuiaID);
                    var criterios = CriterioRepository.Criterios.Where(x => x.GuiaID == premioGuia.GuiaID).ToList();

                    var progress = InstitucionPostulanteRepository.ProgressBar(criterios, guia);

                    var memoria = MemoriaRepository.Memorias.Where(x => x.InstitucionPostulanteID == instPostulante.InstitucionPostulanteID).OrderByDescending(x => x.MemoriaGuiaPostulanteID).FirstOrDefault();

                    var agenda = AgendaRepository.Agendas.FirstOrDefault(x => x.PremioID == instPostulante.PremioID && x.Actividad.ToLower().Contains("cierre") && x.Actividad.ToLower().Contains("postulaci"));
                    if (agenda != null)
                    {
                        ViewBag.compromiso = instPostulante.RutaCartaCompromiso;
                        var fecha = agenda.FechaHoraFinal;
                        ViewBag.cierre = fecha;
                        var daysRemain = (fecha - DateTime.Now).TotalDays;
                        if (daysRemain > 0 && daysRemain <= 5)
                        {
                            Mensajes advertencia = new Mensajes()
                            {
                                mensaje = "Tiempo Limite está por terminar",
                                texto = string.Format("El tiempo restante para que complete la guía es de {0} dia(s)", Math.Round(daysRemain)),
                                tipo = "warning"
                            };
                            ViewBag.advertencia = advertencia;
                        }
                    }
                    int total = 0;
                    foreach (var item in progress)
                    {
                        try
                        {
                            total += Convert.ToInt32(Math.Ceiling(item.porcentaje));
                        }
                        catch (Exception)
                        {
                            TempData["tipo"] = "error";
                            TempData["mensaje"] = "Error al calcular porcentaje";
                            TempData["texto"] = "Por favor verífique el cálculo del porcentaje en el servidor";

                            ViewBag.guiadetalle = guiaDetalle;
                            ViewBag.criterios = criterios;
                            ViewBag.progress = progress;
                            ViewBag.guia = guia;
                            ViewBag.total = total;
                            ViewBag.retorno = retorno;
                            ViewBag.equipoPostulante = equipoPostulante;
                            ViewBag.organismo = organismo;
                            ViewBag.mensaje = mensaje;

                            // Unlike the matching path in Perfil, this view receives the
                            // InstitucionPostulante entity directly.
                            return View(instPostulante);
                        }
                    }

                    if (memoria != null)
                    {
                        ViewBag.memoria = memoria;
                    }
                    else
                    {
                        ViewBag.memoria = null;
                    }

                    ViewBag.guiadetalle = guiaDetalle;
                    ViewBag.criterios = criterios;
                    ViewBag.progress = progress;
                    ViewBag.guia = guia;
                    ViewBag.total = total;
                    ViewBag.equipoPostulante = equipoPostulante;
                    ViewBag.organismo = organismo;
                }

                // The same status-code mapping as in Perfil. Each code returns the entity view
                // early, without ViewBag.mensaje.
                if (mensaje == "documentoInvalido")
                {
                    TempData["mensaje"] = "documentoInvalido";
                    TempData["texto"] = "El documento que intenta cargar no es de tipo PDF";
                    return View(instPostulante);
                }
                if (mensaje == "institucionNoExiste")
                {
                    TempData["mensaje"] = "institucionNoExiste";
                    TempData["texto"] = "La institución con el ID: " + id.ToString() + "no existe en la base de datos";
                    return View(instPostulante);
                }
                if (mensaje == "organismoNoExiste")
                {
                    TempData["mensaje"] = "institucionNoExiste";
                    TempData["texto"] = "La Institución pública con el ID: " + instPostulante.InstitucionID.ToString() + "no existe en la base de datos";
                    return View(instPostulante);
                }
                if (mensaje == "sizeArchivo")
                {
                    TempData["mensaje"] = "sizeArchivo";
                    TempData["texto"] = string.Format("el Archivo sobre pasa el límite de MB permitidos!");
                    return View(instPostulante);
                }
                if (mensaje == "noCarga")
                {
                    TempData["mensaje"] = "noCarga";
                    TempData["texto"] = string.Format("No ha cargado ningún archivo, favor seleccionar uno");
                    return View(instPostulante);
                }
                if (mensaje == "cargaCompleta")
                {
                    TempData["mensaje"] = "cargaCompleta";
                    TempData["texto"] = string.Format("Documento cargado correctamente, pasará a revisión");
                    return View(instPostulante);
                }
                if (mensaje == "noExiste")
                {
                    TempData["mensaje"] = "noExiste";
                    TempData["texto"] = string.Format("El documento no existe");
                    return View(instPostulante);
                }
                if (mensaje == "compromisoEliminado")
                {
                    TempData["mensaje"] = "compromisoEliminado";
                    TempData["texto"] = string.Format("El documento no existe");
                    return View(instPostulante);
                }
                if (mensaje == "edicionCompleta")
                {
                    TempData["mensaje"] = "edicionCompleta";
                    TempData["texto"] = string.Format("Institución actualizada correctamente!");
                    return View(instPostulante);
                }

                // Only reached for unknown or empty codes, where the caller's tipo, mensaje and
                // texto (if tipo was set) are displayed.
                ViewBag.mensaje = cargarEliminar;


                return View(instPostulante);
            }

            TempData["mensaje"] = "institucionNoExiste";
            TempData["texto"] = "No hay una institución registrada con el ID: 0";
            return RedirectToAction("Index", "Home");

        }

        /// <summary>
        /// Replaces an applicant's commitment letter with an uploaded PDF and notifies the
        /// coordination by email. Every outcome redirects back to Perfil with a status code
        /// (cargaCompleta, documentoInvalido, sizeArchivo, noCarga, institucionNoExiste). The one
        /// exception is a mailer failure, which renders the edit view.
        /// </summary>
        public ActionResult CargarCompromiso(HttpPostedFileBase upload, int InstitucionPostulanteID)
        {
            var regInst = InstitucionPostulanteRepository.GetInstitucionPostulanteById(InstitucionPostulanteID);
            if (regInst == null)
            {

                TempData["mensaje"] = "institucionNoExiste";
                TempData["texto"] = string.Format("La institucion con el ID: " + InstitucionPostulanteID.ToString() + " no existe");

                return RedirectToAction("Perfil", "InstitucionPostulante", new { id = InstitucionPostulanteID, mensaje = "institucionNoExiste" });
            }

            if (upload != null)
            {

                // The size must be strictly between 0 and 4000000 bytes. An empty file and a file
                // of exactly 4000000 bytes both end in the sizeArchivo redirect below.
                int MaxContenlLength = 4000000; //4 MB
                if (upload != null && upload.ContentLength < MaxContenlLength && upload.ContentLength > 0)
                {

                    // Records the original file name and extension on the entity's Files list,
                    // replacing whatever list it held.
                    var file = new FilePath
                    {
                        FileName = Path.GetFileName(upload.FileName),
                        Extension = Path.GetExtension(upload.FileName),
                    };
                    regInst.Files = new List<FilePath>() { file };

                    var path = "";

                    String extension = Path.GetExtension(upload.FileName);
                    // The stored file gets a fresh GUID name, so uploads never overwrite each
                    // other and the user's file name never reaches the disk path.
                    String nameFile = Guid.NewGuid().ToString();

                    // A file with no extension skips this block and falls through to the
                    // sizeArchivo redirect, even when its size was valid.
                    if (!String.IsNullOrEmpty(extension))
                    {
                        // The extension check ignores case, so ".pdf" and ".PDF" both pass. The
                        // file content itself is not inspected.
                        if (extension.ToUpper() == ".PDF")
                        {
                            // The folder is built from the institution name:
                            // Uploads/Documentos/{InstitucionNombre}/Compromiso-Postulación/.
                            var uploads = Server.MapPath("~/Uploads/Documentos/" + regInst.InstitucionNombre + "/Compromiso-Postulación/");
                            // The resolved full path must begin with the documents root plus a
                            // separator. A name such as ".." would resolve to the root or above it
                            // and fails here, so files are only written inside a subfolder of
                            // Uploads/Documentos.
                            if (!Path.GetFullPath(uploads).StartsWith(Server.MapPath("~/Uploads/Documentos") + Path.DirectorySeparatorChar))
                                return RedirectToAction("Perfil", new { id = InstitucionPostulanteID, mensaje = "Documento Invalido", texto = "El nombre de la institución no puede ser una carpeta de documentos", tipo = "error" });
                            // CreateDirectory does nothing when the folder already exists, so
                            // repeated uploads reuse it.
                            Directory.CreateDirectory(uploads);
                            path = Path.Combine(uploads, nameFile + ".pdf");
                            // Only the file name is stored. VerCompromiso rebuilds the full path
                            // from the institution name, so renaming an institution breaks the
                            // link to earlier files.
                            regInst.RutaCartaCompromiso = nameFile + ".pdf";

                            // The file is written before the record is saved. If the save throws,
                            // the PDF stays on disk without a reference to it.
                            upload.SaveAs(path);
                            InstitucionPostulanteRepository.GuardarInstitucionPostulante(regInst);

                            // CompromisoCorregidoEmail already catches send failures itself. This
                            // catch handles anything else it throws and shows the edit view
                            // instead of redirecting.
                            try
                            {
                                this.CompromisoCorregidoEmail(regInst);
                            }
                            catch (Exception ex)
                            {
                                TempData["message"] = "error";
                                TempData["texto"] = "Hubo un error: " + ex.Message;
                                return View("EditarInstitucionPostulante", new EditarInstitucionPostulanteView { InstitucionPostulante = regInst });
                            }
                            return RedirectToAction("Perfil", new { id = InstitucionPostulanteID, mensaje = "cargaCompleta" });
                        }
                        else
                        {

                            // A valid size with a non-PDF extension.
                            return RedirectToAction("Perfil", new { id = InstitucionPostulanteID, mensaje = "documentoInvalido" });
                        }

                    }

                }

                // Reached when the size check fails, or when the extension is empty.
                return RedirectToAction("Perfil", "InstitucionPostulante", new { id = InstitucionPostulanteID, mensaje = "sizeArchivo" });


            }

            // No file was posted at all.
            return RedirectToAction("Perfil", "InstitucionPostulante", new { id = InstitucionPostulanteID, mensaje = "noCarga" });
        }

        /// <summary>
        /// Streams the stored commitment PDF inline. Missing records redirect with
        /// institucionNoExiste, and a missing file with noExiste.
        /// </summary>
        public ActionResult VerCompromiso(int InstitucionPostulanteID)
        {
            var regInst = InstitucionPostulanteRepository.GetInstitucionPostulanteById(InstitucionPostulanteID);
            if (regInst == null)
            {

                return RedirectToAction("Perfil", "InstitucionPostulante", new { id = InstitucionPostulanteID, mensaje = "institucionNoExiste" });
            }

            var uploads = Server.MapPath("~/Uploads/Documentos");

            // Rebuilds the same folder layout CargarCompromiso writes to. After EliminarCompromiso
            // the stored name is the marker "eliminado", so this lookup normally finds no file and
            // redirects.
            string pdfPath = uploads + "/" + regInst.InstitucionNombre + "/Compromiso-Postulación/" + regInst.RutaCartaCompromiso;
            if (!System.IO.File.Exists(pdfPath))
                return RedirectToAction("Perfil", new { id = InstitucionPostulanteID, mensaje = "noExiste" });

            // inline asks the browser to display the PDF rather than download it. The filename is
            // fixed and has no extension.
            Response.AddHeader("Content-Disposition", "inline; filename=CompromisoPostulación");

            return File(pdfPath, "application/pdf");
        }
        /// <summary>
        /// Serves the final return report whose file name is stored in ComentarioCoordinador, under
        /// the Informes folder.
        /// </summary>
        public ActionResult VerinformeRetornoFinal(int InstitucionPostulanteID)
        {
            var regInst = InstitucionPostulanteRepository.GetInstitucionPostulanteById(InstitucionPostulanteID);
            if (regInst == null)
            {

                // The numeric codes 1 and 2 match none of Perfil's known strings. Because no tipo
                // is passed, Perfil shows an empty message for them.
                return RedirectToAction("Perfil", new { id = InstitucionPostulanteID, mensaje = 1});
            }

            // The stored value is appended directly to the Informes root. An empty value points at
            // the folder itself, and File.Exists is false for that.
            string pdfPath = Server.MapPath("~/Informes/")  + regInst.ComentarioCoordinador;
            if (!System.IO.File.Exists(pdfPath))
                return RedirectToAction("Perfil", new { id = InstitucionPostulanteID, mensaje = 2 });

            Response.AddHeader("Content-Disposition", "inline; filename=InformeRetornoFinal");

            return File(pdfPath, "application/pdf");
        }

        /// <summary>
        /// Marks the commitment as removed without deleting the file. Only a user whose
        /// InstitucionPublicaID matches the record's institution may do this.
        /// </summary>
        [HttpGet]
        public ActionResult EliminarCompromiso(int InstitucionPostulanteID)
        {
            var regInst = InstitucionPostulanteRepository.GetInstitucionPostulanteById(InstitucionPostulanteID);
            // Ownership is checked by comparing the record's InstitucionID with the signed-in
            // user's InstitucionPublicaID. A missing record takes the same permission-denied path.
            if (regInst == null || regInst.InstitucionID != UsuarioRepository.GetUsuariosById(User.Identity.GetUserId()).InstitucionPublicaID)
            {
                return RedirectToAction("Perfil", new { id = InstitucionPostulanteID, mensaje = "Permiso Denegado", texto = "Solo la institución postulante puede eliminar su compromiso", tipo = "error" });
            }
            // The string "eliminado" replaces the file name as a marker. The PDF itself stays on
            // disk.
            regInst.RutaCartaCompromiso = "eliminado";
            InstitucionPostulanteRepository.GuardarInstitucionPostulante(regInst);
            return RedirectToAction("Perfil", new { id = InstitucionPostulanteID, mensaje = "compromisoEliminado" });
        }

        /// <summary>
        /// Serves a memory file from the Memorias folder. .jpg and .png are sent as images and
        /// every other extension as PDF. Memories marked "eliminado", or whose file is missing,
        /// show NoExiste with ViewBag.error set.
        /// </summary>
        public ActionResult VerMemoria(int memoriaID, int institucionPostulanteID)
        {
            var memoria = MemoriaRepository.GetMemoriaById(memoriaID);
            if (memoria == null)
            {
                return View("NoExiste");
            }
            var institucion = InstitucionPostulanteRepository.GetInstitucionPostulanteById(institucionPostulanteID);
            var path = Server.MapPath("~/Memorias/" + memoria.RutaMemoria);
            if (memoria.Estado != "eliminado")
            {
                if (System.IO.File.Exists(path))
                {
                    string extension = Path.GetExtension(path);
                    string fileName = Path.GetFileName(path);
                    extension = extension.ToLower();
                    // The extension is already lower-cased, so ".JPG" and ".jpg" are both sent as
                    // image/jpeg.
                    if (extension.ToLower() == ".jpg" || extension.ToLower() == ".png")
                    {
                        Response.AddHeader("Content-Disposition", "inline; filename=" + fileName);
                        return File(path, "image/" + (extension == ".png" ? "png" : "jpeg"));
                    }
                    else
                    {
                        // Anything that is not a png or jpg, whatever its real type, is labeled
                        // application/pdf.
                        Response.AddHeader("Content-Disposition", "inline; filename=" + fileName);
                        return File(path, "application/pdf");
                    }
                }

            }
            // Reached for soft-deleted memories and for missing files. A memory ID that does not
            // exist instead returns NoExiste earlier, without ViewBag.error.
            ViewBag.error = true;
            return View("NoExiste");

        }

        /// <summary>
        /// Soft-deletes a memory. Only a user of the institution that owns it may do so, and
        /// ownership is read from the memory's own InstitucionPostulanteID. The route's
        /// InstitucionPostulanteID is used only for the redirect.
        /// </summary>
        [HttpGet]
        public ActionResult EliminarMemoria(int memoriaID, int InstitucionPostulanteID)
        {
            var memoria = MemoriaRepository.GetMemoriaById(memoriaID);
            if (memoria == null)
            {
                string error = "error";
                string mensaje = "Proceso incompleto";
                string informacion = "No se pudo encontrar la memoria con el ID: " + memoriaID.ToString();
                // mensaje here is free text, not one of Perfil's codes. Because tipo is set,
                // Perfil shows these three values through ViewBag.mensaje.
                return RedirectToAction("Perfil", new { id = InstitucionPostulanteID, mensaje = mensaje, tipo = error, texto = informacion });
            }
            var institucion = InstitucionPostulanteRepository.GetInstitucionPostulanteById(memoria.InstitucionPostulanteID);
            // The record is looked up from the memory, so the check cannot be steered by the ID in
            // the route.
            if (institucion == null || institucion.InstitucionID != UsuarioRepository.GetUsuariosById(User.Identity.GetUserId()).InstitucionPublicaID)
            {
                return RedirectToAction("Perfil", new { id = InstitucionPostulanteID, mensaje = "Permiso Denegado", tipo = "error", texto = "Solo la institución postulante puede eliminar su memoria" });
            }
            // The status, the acting user and the timestamp are all changed before the save.
            // VerMemoria then treats the memory as gone.
            memoria.Estado = "eliminado";
            memoria.UserID = User.Identity.GetUserId();
            memoria.UltimaActualizacion = DateTime.Now;
            MemoriaRepository.GuardareMemoria(memoria, User.Identity.GetUserId());
            // Redirects with no message, so Perfil shows an empty notice.
            return RedirectToAction("Perfil", new { id = InstitucionPostulanteID });
        }

        /// <summary>
        /// Creates or updates an application. The steps run in order: resolve the award-guide link,
        /// ensure an active Postulante for the user (creating one if needed), require the
        /// coordinator role, resolve the organism and, outside the internal sector, its official.
        /// Then it copies contact data, stores any commitment PDFs, saves the record, generates the
        /// missing guide rows and sends emails. Each failure either re-renders the form or
        /// redirects with a message.
        /// </summary>
        [Authorize]
        [HttpPost]
        public ActionResult EditarInstitucionPostulante(EditarInstitucionPostulanteView model, List<HttpPostedFileBase> uploads)
        {
            var institucionPostulante = model.InstitucionPostulante;
            Mensajes advertencia = new Mensajes();
            // The posted PremioGuiaID decides both the award and the guide. PremioID on the record
            // is overwritten from this link further down.
            var premioGuia = PremioGuiaRepository.GetPremioGuiaById(institucionPostulante.PremioGuiaID);

            if (premioGuia == null)
            {
                TempData["mensaje"] = "institucionNoExiste";
                TempData["texto"] = string.Format("El Premio no puede ser vinculado con la guía por el ID: " + institucionPostulante.PremioGuiaID + ", este no existe");
                return View("EditarInstitucionPostulante", model);
            }


            string userId = User.Identity.GetUserId();
            // Only an active Postulante row for the signed-in user counts. If none exists, a new
            // one is created for this award.
            var postulante = PostulanteRepository.Postulantes.FirstOrDefault(x => x.UserID == userId && x.IsActive == true);

            if (postulante == null)
            {
                var user = UsuarioRepository.GetUsuariosById(userId);
                if (user == null)
                {
                    return RedirectToAction("CrearInstitucionPostulante", new { premioID = premioGuia.PremioID, mensaje = "Usuario no existe", texto = "Debe crear primero el usuario", tipo = "error" });
                }
                Postulante newpostulante = new Postulante();
                newpostulante.PremioID = premioGuia.PremioID;
                newpostulante.IsActive = true;
                newpostulante.UserID = user.Id;
                // The new row inherits the coordinator flag from the user. A non-coordinator
                // created here is stopped by the IsManager check right after.
                newpostulante.IsManager = user.IsCoordinador;

                try
                {
                    PostulanteRepository.Guardar(newpostulante);
                    postulante = newpostulante;
                }
                catch (Exception ex)
                {

                    Console.WriteLine(ex);
                    // The save error is written to the console and rethrown, so the request fails
                    // instead of continuing without a Postulante.
                    throw;
                }

            }

            // Only a manager may submit. Others return to the create form with a permission
            // message.
            if (!postulante.IsManager)
            {

                return RedirectToAction("CrearInstitucionPostulante", new { premioID = premioGuia.PremioID, mensaje = "Permiso Denegado", texto = "Solo el coordinador puede autorizar la postulación", tipo = "error" });
            }


            // Validation errors from model binding are discarded. The checks in this action decide
            // instead.
            ModelState.Clear();

            var organismo = InstitucionPublicaRepository.Instituciones.FirstOrDefault(x => x.OrganismoID == institucionPostulante.InstitucionID);
            if (organismo == null)
            {
                TempData["mensaje"] = "institucionNoExiste";
                TempData["texto"] = string.Format("La Institución con el ID: " + institucionPostulante.InstitucionID + " no existe");
                return View("EditarInstitucionPostulante", model);
            }
            Funcionario funcionario = FuncionarioRepository.GetFuncionarioById(organismo.FuncionarioID);
            // Internal-sector organisms need no official. Every other sector must have the
            // organism's FuncionarioID resolve to a record, because its name is used below.
            if (organismo.Sector != "Interno" && funcionario == null)
            {
                TempData["mensaje"] = "institucionNoExiste";
                TempData["texto"] = string.Format("El Funcionario con el ID: " + institucionPostulante.FuncionarioID + " no existe");
                return View("EditarInstitucionPostulante", model);
            }
            // ID 0 marks a new record. Existing records keep their posted creation date.
            if (institucionPostulante.InstitucionPostulanteID == 0)
            {
                institucionPostulante.FechaCreacion = DateTime.Now;
            }


            // The highest-authority name comes from the user ID posted in the form. For
            // non-internal sectors it is overwritten with the official's name below.
            ApplicationUser user2 = UsuarioRepository.GetUsuariosById(institucionPostulante.UserID);
            if (user2 != null)
            {
                institucionPostulante.MaximaAutoridad = user2.Nombre + " " + user2.Apellido;
            }
            // Contact fields always come from the organism, not from the form.
            institucionPostulante.DireccionFisica = organismo.DireccionFisica;
            institucionPostulante.Telefono = organismo.TelefonoOrganismo1;
            institucionPostulante.Telefono = organismo.TelefonoOrganismo2;
            institucionPostulante.Email = organismo.Email;
            if (organismo.Sector != "Interno")
            {
                institucionPostulante.FucionarioResponsable = funcionario.FullName;
                institucionPostulante.MaximaAutoridad = funcionario.FullName;
            }
            institucionPostulante.UltimaActualizacion = DateTime.Now;
            institucionPostulante.PremioID = premioGuia.PremioID;
            // Every submission, new or edited, puts the record back into PENDIENTE-VALIDACION.
            institucionPostulante.Estado = "PENDIENTE-VALIDACION";

            if (ModelState.IsValid)
            {

                string path = string.Empty;
                try
                {
                    #region gestionar documento

                    // A null uploads list skips file handling entirely and the record is saved
                    // without a new commitment. A null entry inside the list instead aborts with
                    // "Compromiso obligatorio".
                    if (uploads != null)
                    {
                        foreach (var item in uploads)
                        {
                            if (item != null)
                            {
                                int MaxContenlLength = 4000000; //4 MB
                                // Same size rule as CargarCompromiso: strictly above 0 and below
                                // 4000000 bytes. Any file outside that range stops the whole
                                // submission.
                                if (item != null && item.ContentLength < MaxContenlLength && item.ContentLength > 0)
                                {
                                    var file = new FilePath
                                    {
                                        FileName = Path.GetFileName(item.FileName),
                                        Extension = Path.GetExtension(item.FileName),
                                    };
                                    // The Files list is rebuilt on each valid file, so after the
                                    // loop it holds only the last file.
                                    institucionPostulante.Files = new List<FilePath>() { file };

                                    String extension = Path.GetExtension(item.FileName);
                                    String guid = Guid.NewGuid().ToString();

                                    if (!String.IsNullOrEmpty(extension))
                                    {
                                        if (extension.ToUpper() == ".PDF")
                                        {
                                            var uploadsFolder = Server.MapPath("~/Uploads/Documentos/" + institucionPostulante.InstitucionNombre + "/Compromiso-Postulación/");
                                            // The same guard as in CargarCompromiso keeps the
                                            // folder built from the institution name inside
                                            // Uploads/Documentos. Here a failure goes home instead
                                            // of to the profile.
                                            if (!Path.GetFullPath(uploadsFolder).StartsWith(Server.MapPath("~/Uploads/Documentos") + Path.DirectorySeparatorChar))
                                                return RedirectToAction("Index", "Home", new { mensaje = "Documento Invalido", texto = "El nombre de la institución no puede ser una carpeta de documentos", tipo = "error" });
                                            Directory.CreateDirectory(uploadsFolder);
                                            path = Path.Combine(uploadsFolder, guid + ".pdf");
                                            // With several PDFs, each one is written to disk but
                                            // only the last GUID name stays in
                                            // RutaCartaCompromiso.
                                            institucionPostulante.RutaCartaCompromiso = guid + ".pdf";
                                            try
                                            {
                                                item.SaveAs(path);
                                                // After a successful write the loop goes on to the
                                                // next file.
                                                continue;
                                            }
                                            catch (Exception)
                                            {
                                                advertencia.tipo = "red";
                                                advertencia.mensaje = "Documento Invalido";
                                                advertencia.texto = "La aplicacion no tiene permiso para cargar este archivo";
                                                return RedirectToAction("Index", "Home", new { mensaje = advertencia.mensaje, texto = advertencia.texto, tipo = advertencia.tipo });
                                            }
                                        }
                                        else
                                        {

                                            // A non-PDF ends the submission before anything is
                                            // saved. Files saved earlier in the loop stay on disk.
                                            TempData["mensaje"] = "documentoInvalido";
                                            TempData["texto"] = "El documento no es de tipo: '.PDF', suministre uno extensión .pdf";
                                            return RedirectToAction("Index", "Home");
                                        }

                                    }
                                }
                                else
                                {
                                    // The form is re-rendered with the posted model, so nothing
                                    // from this attempt is saved.
                                    TempData["mensaje"] = "sizeArchivo";
                                    TempData["texto"] = string.Format("el archivo: " + item.FileName + " pasa el límite de MB permitidos!");

                                    return View("EditarInstitucionPostulante", model);
                                }
                            }
                            else
                            {
                                // Reached when the posted list contains a null entry, for example
                                // an empty file input.
                                advertencia.tipo = "error";
                                advertencia.mensaje = "Compromiso obligatorio";
                                advertencia.texto = "se debe cargar un compromiso para poder continuar con la postulación";
                                return RedirectToAction("Index", "Home", new { mensaje = advertencia.mensaje, texto = advertencia.texto, tipo = advertencia.tipo });
                            }


                        }

                    }
                    #endregion gestionar documento
                }
                catch (DataException)
                {
                    ModelState.AddModelError("", "El tipo de imagen seleccionado no es permitido, por favor seleccione un archivo de imagen: JPG o PNG");
                }
                // The record's owner becomes the submitting user, whatever UserID the form posted.
                institucionPostulante.UserID = User.Identity.GetUserId();

                // The record is saved before the guide rows are generated, and those rows read
                // InstitucionPostulanteID from it afterwards.
                try
                {
                    InstitucionPostulanteRepository.GuardarInstitucionPostulante(institucionPostulante);
                }
                catch (Exception ex)
                {
                    TempData["mensaje"] = "error";
                    TempData["texto"] = "Hubo un error: " + ex.Message;
                    return View("EditarInstitucionPostulante", model);
                }

                // Loads the guide with its criteria for the award-guide link chosen above.
                var guia = GuiaRepository.GuiaCompleta(premioGuia.GuiaID);
                if (guia == null)
                {
                    TempData["mensaje"] = "institucionNoExiste";
                    TempData["texto"] = string.Format("La guía con el ID: " + premioGuia.GuiaID + "no existe");
                    return View("EditarInstitucionPostulante", model);
                }
                var criterios = guia.Criterios.ToList();
                if (criterios == null)
                {
                    TempData["mensaje"] = "institucionNoExiste";
                    TempData["texto"] = string.Format("Los criterios asociados a la guía con el ID: " + guia.GuiaID + "no existen");
                    return View("EditarInstitucionPostulante", model);
                }

                // Walks criteria, then their subcriteria, then their examples. Each example gets
                // one GuiaPostulantes row copying the code, description and weights of all three
                // levels. Example: 2 criteria with 3 subcriteria each and 4 examples per
                // subcriterion give 24 rows on a first submission.
                foreach (var criterio in criterios)
                {
                    foreach (var sub in SubCriterioRepository.SubCriterios.Where(x => x.CriterioID == criterio.CriterioID))
                    {
                        foreach (var Item in EjemploRepository.Ejemplo.Where(x => x.SubCriterioID == sub.SubCriterioID))
                        {
                            // al editar una postulación, los ejemplos que ya tienen su fila de guía la conservan
                            if (GuiaPostulanteRepository.GuiaPostulantes.Any(x => x.InstitucionPostulanteID == institucionPostulante.InstitucionPostulanteID && x.EjemploID == Item.EjemploID))
                                continue;
                            // Rows are saved one at a time. If one fails, the loop stops and the
                            // rows saved before it remain.
                            GuiaPostulantes guiaPostulante = new GuiaPostulantes();
                            guiaPostulante.PremioID = premioGuia.PremioID;
                            guiaPostulante.InstitucionPostulanteID = institucionPostulante.InstitucionPostulanteID;
                            guiaPostulante.GuiaID = guia.GuiaID;

                            guiaPostulante.CriterioID = criterio.CriterioID;
                            guiaPostulante.CriterioNombre = criterio.Nombre;
                            guiaPostulante.CriterioDescripcion = criterio.Descripcion;
                            guiaPostulante.CriterioPonderacion = criterio.Ponderacion;
                            guiaPostulante.CriterioCodigo = criterio.Codigo;

                            guiaPostulante.SubCriterioID = sub.SubCriterioID;
                            guiaPostulante.SubCriterioDescripcion = sub.Descripcion;
                            guiaPostulante.SubCriterioPonderacion = sub.Ponderacion;
                            guiaPostulante.SubCriterioCodigo = sub.Codigo;

                            guiaPostulante.EjemploID = Item.EjemploID;
                            guiaPostulante.EmeploCodigo = Item.Codigo;
                            guiaPostulante.EmeploDescripcion = Item.Descripcion;
                            try
                            {
                                GuiaPostulanteRepository.GuardarGuiaPostulante(guiaPostulante, User.Identity.GetUserId());

                            }
                            catch (Exception ex)
                            {

                                TempData["message"] = "error";
                                TempData["texto"] = "Hubo un error: " + ex.Message;
                                return View("EditarInstitucionPostulante", model);
                            }




                        }
                    }
                }
                try
                {
                    // Internal-sector units get the PIMP welcome email. Other sectors get the
                    // award-specific email, whose coordination address depends on the award type's
                    // acronym.
                    if (organismo.Sector == "Interno")
                    {
                        NuevaUnidadInscritaPIMPEmail(organismo, "PIMP");
                    }
                    else
                    {
                        var premioInstitucion = PremioRepository.GetPremioGetById(institucionPostulante.PremioID);
                        NuevaInstitucionInscritaEmail(organismo, premioInstitucion);
                    }
                }
                catch (Exception ex)
                {
                    TempData["message"] = "error";
                    TempData["texto"] = "Hubo un error: " + ex.Message;
                    return View("EditarInstitucionPostulante", model);

                }

                // Success always lands on the profile of the saved record.
                return RedirectToAction("Perfil", new { id = institucionPostulante.InstitucionPostulanteID });
            }

            // Shown with the unchanged posted model when ModelState reports errors at this point.
            TempData["message"] = string.Format("Ha sucedido un inconveniente al intentar actualizar la Guía");

            return View(model);

        }

        /// <summary>
        /// Returns the organism with the given name, considering only organisms that have
        /// Direccion1. SingleOrDefault returns null when there is no match and throws when two such
        /// organisms share the name.
        /// </summary>
        public ActionResult GetInstitucionInfo(string institucion, object InstitucionSeleccionada = null)
        {
            var organismo = InstitucionPublicaRepository.Instituciones.Where(x => x.Direccion1 != null).SingleOrDefault(x => x.Nombre == institucion);
            return PartialView("InstitucionInfo", organismo);
        }

        /// <summary>
        /// Fills ViewBag.PremioID with awards ordered by ID. isMap includes all awards, and
        /// otherwise awards whose Estado is false are left out. PremioSeleccionado is the value
        /// preselected in the list.
        /// </summary>
        private void PremiosDropDownList(object PremioSeleccionado = null,bool isMap = false)
        {
            if (isMap)
            {
                var premiosQuery = from d in PremioRepository.Premio
                                   orderby d.PremioID
                                   select d;
                ViewBag.PremioID = new SelectList(premiosQuery, "PremioID", "Descripcion", PremioSeleccionado);
            }
            else
            {
                var premiosQuery = from d in PremioRepository.Premio
                                   orderby d.PremioID
                                   where d.Estado != false
                                   select d;
                ViewBag.PremioID = new SelectList(premiosQuery, "PremioID", "Descripcion", PremioSeleccionado);
            }

        }
        /// <summary>
        /// Fills ViewBag.PremioGuiaID with the award's guide links sorted by description. A null
        /// selection leaves nothing preselected.
        /// </summary>
        private void PremioGuiasDropDownList(int premioID, object PremioGuiaSeleccionado = null)
        {
            var premioGuiasQuery = PremioGuiaRepository.PremioGuiaList.Where(x => x.PremioID == premioID).OrderBy(x => x.Descripcion).ToList();
            ViewBag.PremioGuiaID = new SelectList(premioGuiasQuery, "PremioGuiaID", "Descripcion", PremioGuiaSeleccionado);
        }
        /// <summary>
        /// Fills ViewBag.OrganismoID with every institution sorted by name.
        /// </summary>
        private void InstitucionDropDownList(object InstitucionSeleccionado = null)
        {
            var institucionQuery = from d in InstitucionPublicaRepository.Instituciones
                                   orderby d.Nombre
                                   select d;
            ViewBag.OrganismoID = new SelectList(institucionQuery, "OrganismoID", "Nombre", InstitucionSeleccionado);
        }
        /// <summary>
        /// The one anonymous action. It returns the award-guide options for a premioID as a partial
        /// view, so the form can reload them when the award changes.
        /// </summary>
        [AllowAnonymous]
        public ActionResult GetPremioGuia(int premioID, object PremioGuiaSeleccionada = null)
        {
            var guiaList = PremioGuiaRepository.PremioGuiaList.Where(x => x.PremioID == premioID).ToList();
            ViewBag.guiaList = new SelectList(guiaList, "PremioGuiaID", "Descripcion", PremioGuiaSeleccionada);

            return PartialView("_PremioGuia");
        }

        /// <summary>
        /// Fills ViewBag.FuncionarioID with all officials sorted by Nombre, shown by FullName.
        /// </summary>
        private void FuncionarionDropdownList(object FuncionarioSeleccionado = null)
        {
            var institucionQuery = from d in FuncionarioRepository.Funcionarios
                                   orderby d.Nombre
                                   select d;
            ViewBag.FuncionarioID = new SelectList(institucionQuery, "FuncionarioID", "FullName", FuncionarioSeleccionado);
        }

        /// <summary>
        /// Sends one fixed-address notice that a corrected commitment was received. Send failures
        /// are caught here and only reported through TempData["MensajeEmail"].
        /// </summary>
        private void CompromisoCorregidoEmail(InstitucionPostulante institucionPostulante)
        {
            string result = "";

            // The body is plain text with the institution name concatenated in, even though IsHtml
            // is set.
            string body = "Hemos recibido la correción del compromiso de la institución con el nombre de: " + institucionPostulante.InstitucionNombre + " ingrese al SGP_Admin para procesar la institución";
            GMailer mailer = new GMailer();
            mailer.ToEmail = "coordinacion@premios.example";
            mailer.Subject = "Compromiso Corregido!";
            mailer.Body = body;
            mailer.IsHtml = true;
            try
            {
                mailer.Send();
                result = "Mensaje enviado al postulante";
            }
            catch (Exception ex)
            {
                result = "Mensaje no enviado al postulante. Error:" + ex.Message;
            }

            // The result text is left for the next request. CargarCompromiso redirects right
            // after, so that request is Perfil.
            TempData["MensajeEmail"] = result;
        }

        /// <summary>
        /// Sends the PIMP registration email. Each user of the unit gets the filled-in welcome
        /// template, and then the address configured as PIMPToEmail gets a notice. siglas is passed
        /// to every Send call.
        /// </summary>
        private void NuevaUnidadInscritaPIMPEmail(Organismo org, string siglas)
        {

            var result = "";
            GMailer mailer = new GMailer();
            // The query is deferred and runs when the foreach below enumerates it.
            var usuariosDelaUnidad = UsuarioRepository.Usuarios.Where(x => x.InstitucionPublicaID == org.OrganismoID);
            //Enviar email
            StreamReader reader = new StreamReader(Request.PhysicalApplicationPath + "Content/EmailTemplates/PIMP-Inscripcion.html");
            string body = reader.ReadToEnd();

            // Only the unit-name placeholder in the template is filled in. See
            // replaceTextInEmailTemplate.
            body = replaceTextInEmailTemplate(body, org);
            reader.Close();
            var subject = "Bienvenido al Sistema de Gestión de Premios(SGP)";

            try
            {
                // One mailer object is reused. Recipient, subject and body are reset for each
                // user, and a failed send for one user does not stop the others.
                foreach (var user in usuariosDelaUnidad)
                {
                    mailer.ToEmail = user.Email;

                    mailer.Subject = subject;
                    mailer.Body = body;
                    mailer.IsHtml = true;
                    try
                    {
                        mailer.Send(siglas);
                        result = "Mensaje enviado al postulante";
                    }
                    catch (Exception ex)
                    {
                        result = "Mensaje no enviado al postulante. Error:" + ex.Message;
                    }

                    // Overwritten on every pass, so TempData keeps only the outcome of the last
                    // user's send.
                    TempData["MensajeEmail"] = result;
                }
            }
            catch (Exception ex)
            {

                Console.WriteLine(ex);
                // Only errors outside the per-user try reach here. They are logged to the console
                // and rethrown, and the caller's catch turns them into an error view.
                throw;
            }
            //Enviar email
            string body2 = "Hemos recibido la postulación al PIMP de la unidad con el nombre de: " + org.Nombre + " ingrese al SGP_Admin para procesar la unidad postulante";
            
            // Indexing AppSettings returns null for a missing key, and calling ToString on that
            // throws NullReferenceException.
            mailer.ToEmail = ConfigurationManager.AppSettings["PIMPToEmail"].ToString();
            mailer.Subject = "Nueva Institución Inscrita en el SGP";
            mailer.Body = body2;
            mailer.IsHtml = true;
            try
            {
                mailer.Send(siglas);
                result = "Mensaje enviado a la coordinacion";
            }
            catch (Exception ex)
            {
                result = "Mensaje no enviado a la coordinacion. Error:" + ex.Message;
            }

            TempData["MensajeEmail"] = result;
        }

        /// <summary>
        /// Sends the award welcome template unchanged to every user of the institution, then a
        /// notice to the coordination address chosen by the award type's acronym. Send failures are
        /// caught per message, and only the last outcome is kept in TempData.
        /// </summary>
        private void NuevaInstitucionInscritaEmail(Organismo org, Premio p)
        {

            var result = "";
            StreamReader reader = new StreamReader(Request.PhysicalApplicationPath + "Content/EmailTemplates/PNC-Bienvenido.html");
            // Unlike the PIMP email, this template is sent without placeholder replacement.
            string body = reader.ReadToEnd();
            reader.Close();
            var subject = "Bienvenido al Sistema de Gestión de Premios(SGP)";
            GMailer mailer = new GMailer();
            // Deferred query, enumerated by the foreach. Each user's send is tried separately.
            var usuariosDelaIsntitucion = UsuarioRepository.Usuarios.Where(x => x.InstitucionPublicaID == org.OrganismoID);
            foreach (var user in usuariosDelaIsntitucion)
            {
                mailer.ToEmail = user.Email;

                mailer.Subject = subject;
                mailer.Body = body;
                mailer.IsHtml = true;
                try
                {
                    mailer.Send(p.TipoPremio.Siglas);
                    result = "Mensaje enviado al postulante";
                }
                catch (Exception ex)
                {
                    result = "Mensaje no enviado al postulante. Error:" + ex.Message;
                }

                TempData["MensajeEmail"] = result;
            }
            //Enviar email



            if (p.TipoPremio.Siglas == "PIMP")
            {
                // Each known acronym, PIMP, PPC or PNC, has its own configured recipient key.
                mailer.ToEmail = ConfigurationManager.AppSettings["PIMPToEmail"].ToString();
            }
            if (p.TipoPremio.Siglas == "PPC")
            {
                mailer.ToEmail = ConfigurationManager.AppSettings["PPCToEmail"].ToString();
            }
            if (p.TipoPremio.Siglas == "PNC")
            {
                mailer.ToEmail = ConfigurationManager.AppSettings["PNCToEmail"].ToString();
            }


            // The same mailer is reused, so the subject and body are replaced before the
            // coordination notice is sent.
            mailer.Subject = "Nueva Institución Inscrita en el SGP";
            mailer.Body = "Hemos recibido la postulación de la institución con el nombre de: " + org.Nombre + " ingrese al SGP_Admin para procesar la institución";
            mailer.IsHtml = true;
            try
            {
                mailer.Send(p.TipoPremio.Siglas);
                result = "Mensaje enviado al postulante";
            }
            catch (Exception ex)
            {
                result = "Mensaje no enviado al postulante. Error:" + ex.Message;
            }

            TempData["MensajeEmail"] = result;
        }

        /// <summary>
        /// Fills bracketed placeholders in an email template. Only "[nombre de la unidad]" is
        /// recognized, and it becomes the organism name. Any other bracketed text stays as it is.
        /// </summary>
        private string replaceTextInEmailTemplate(string emailBody, Organismo org)
        {

            // The lazy .*? stops at the first closing bracket. In "[a] y [b]" it yields two
            // matches, "[a]" and "[b]", not one match spanning both.
            string pattern = @"\[(.*?)\]";//con esta expresion captura los espacios
            Regex reg = new Regex(pattern);

            foreach (Match item in reg.Matches(emailBody))
            {

                // Replace changes every copy of the token at once. Later matches of the same token
                // then find nothing left to replace, so the result stays the same.
                if (item.Value == "[nombre de la unidad]"){ emailBody = emailBody.Replace(item.Value, org.Nombre); }



            }

            return emailBody;
        }
    }
}
