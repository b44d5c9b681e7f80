using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;
using WebPublico.WebUI.Models;
using Microsoft.AspNet.Identity;


namespace WebPublico.WebUI.Controllers
{
    /// <summary>
    /// Every action here needs a signed-in user, except the two list endpoints marked
    /// AllowAnonymous.
    /// </summary>
    [Authorize]
    public class OrganismoController : Controller
    {
        private IInstitucionPublicaRepository InstitucionPublicaRepository;
        private IFuncionariosRepository FuncionarioRepository;
        private readonly IInstitucionPostulanteRepository InstitucionPostulanteRepository;
        private readonly IProvinciaRepository ProvinciaRepository;
        private readonly IDireccionRegionalRepository DireccionRegionalRepository;
        private readonly IDistritoEducativoRepository DistritoEducativoRepository;
        private readonly IMunicipioRepository MunicipioRepository;
        private readonly ISRSRepository SRSRepository;
        private readonly IDPSRepository DPSRepository;
        private readonly IUsuariosRepository UsuarioRepository;
        private readonly IPremioRepository PremioRepository;
        private const string pais = "República Dominicana";



        public OrganismoController(IInstitucionPublicaRepository institucionPublicaRepository,
                                   IProvinciaRepository provinciaRepository,
                                   IMunicipioRepository municipioRepository,
                                   IFuncionariosRepository funcionarioRepository,
                                   IInstitucionPostulanteRepository institucionPostulanteRepository,
                                   IProvinciaRepository provinciaRepositoryrovin,
                                   IDireccionRegionalRepository direccionRegionalRepository,
                                   IDistritoEducativoRepository distritoEducativoRepository,
                                   ISRSRepository srsRepository,
                                   IDPSRepository dpsRepository,
                                   IUsuariosRepository usuarioRepository,
                                   IPremioRepository premioRepository)
        {
            InstitucionPublicaRepository = institucionPublicaRepository;
            ProvinciaRepository = provinciaRepository;
            MunicipioRepository = municipioRepository;
            FuncionarioRepository = funcionarioRepository;
            InstitucionPostulanteRepository = institucionPostulanteRepository;
            ProvinciaRepository = provinciaRepositoryrovin;
            DistritoEducativoRepository = distritoEducativoRepository;
            DireccionRegionalRepository = direccionRegionalRepository;
            MunicipioRepository = municipioRepository;
            SRSRepository = srsRepository;
            DPSRepository = dpsRepository;
            UsuarioRepository = usuarioRepository;
            PremioRepository = premioRepository;
        }

        /// <summary>
        /// Loads every institution into memory before rendering, with no paging or filtering.
        /// </summary>
        public ActionResult Index()
        {
            List<Organismo> organismos = InstitucionPublicaRepository.Instituciones.ToList();
            return View(organismos);
        }

        /// <summary>
        /// The institution comes from the signed-in user's InstitucionPublicaID, not from siglas.
        /// Siglas only picks which Premio the profile shows.
        /// </summary>
        public ActionResult Perfil(string siglas)
        {
            var user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());

            var organismo = InstitucionPublicaRepository.GetInstitucionById(user.InstitucionPublicaID);
            // A user not linked to any institution is sent home with an error instead of seeing an
            // empty profile.
            if (organismo == null)
            {
                return RedirectToAction("Index", "Home", new { mensaje = "Institución no encontrada", texto = "No está vinculado a una institución", tipo = "error" });
            }
            IQueryable<InstitucionPostulante> postulantes = InstitucionPostulanteRepository.GetAllInstitucionPostulanteByOrganismoId(organismo.OrganismoID);

            var organismoVM = new OrganismoViewModel()
            {
                Organismo = organismo,
                InstitucionesPostulantes = postulantes.ToList(),
                Premio = PremioRepository.GetPremioGetBySiglas(siglas)
            };

            return View(organismoVM);
        }

        /// <summary>
        /// InstitucionPostulanteID is the postulante key. The institution itself is then found
        /// through the postulante's InstitucionID.
        /// </summary>
        public ActionResult EditarOrganismo(int InstitucionPostulanteID)
        {
            var institucionPostulante = InstitucionPostulanteRepository.GetInstitucionPostulanteById(InstitucionPostulanteID);

            if (institucionPostulante == null)
            {
                return RedirectToAction("Perfil", "InstitucionPostulante", new { id = InstitucionPostulanteID, mensaje = "institucionNoExiste" });
            }

            var organismo = InstitucionPublicaRepository.GetInstitucionById(institucionPostulante.InstitucionID);

            // A missing postulante and a postulante whose institution is gone both produce the
            // same "institucionNoExiste" redirect.
            if (organismo == null)
                return RedirectToAction("Perfil", "InstitucionPostulante", new { id = InstitucionPostulanteID, mensaje = "institucionNoExiste" });

            // Province, municipality and regional direction are preselected with the stored
            // values. The SRS and DPS lists start with nothing selected.
            ProvinciaDropDownList(organismo.ProvinciaID);
            MunicipioDropDownList(organismo.MunicipioId);
            DireccionRegionalDropDownList(organismo.DireccionRegionalID);
            SRSDropDownList();
            DPSDropDownList();

            ViewBag.editarTitle = "Formulario de edición";

            return View("EditarOrganismo", organismo);
        }

        /// <summary>
        /// Same form, reached by institution key. A null or unknown organismoId returns to Perfil
        /// with siglas kept, so the same award is shown again.
        /// </summary>
        public ActionResult EditarOrganismoByOrganismoId(int? organismoId, string siglas)
        {
            if (organismoId == null)
            {
                return RedirectToAction("Perfil", new { siglas = siglas });
            }

            var organismo = InstitucionPublicaRepository.GetInstitucionById(organismoId);

            if (organismo == null)
            {
                return RedirectToAction("Perfil", new { siglas = siglas });
            }

            ProvinciaDropDownList(organismo.ProvinciaID);
            MunicipioDropDownList(organismo.MunicipioId);
            DireccionRegionalDropDownList(organismo.DireccionRegionalID);
            SRSDropDownList();
            DPSDropDownList();

            ViewBag.editarTitle = "Formulario de edición";

            return View("EditarOrganismo", organismo);
        }

        /// <summary>
        /// Only the fields named in Bind are taken from the form. FuncionarioID, UsuarioID and the
        /// audit dates are set below on the server.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EditarOrganismo([Bind(Include = "Nombre, RNC, DireccionFisica, ClasificacionSectorEducativo, DireccionRegionalID, DistritoEducativoID, Sector," +
                                                            "ClasificacionSecotrSaludID, SRSID, DPSID, TelefonoOrganismo1, TelefonoOrganismo2, Email, Web, FuncionarioNombre, " +
                                                            "FuncionarioApellido, FuncionarioCargo, ProvinciaID, MunicipioID, CodigoCentroEducativo, OrganismoID")] RegistroOrganismo organismo, string vista)
        {
            ViewBag.editar = "Editar";
            // una institución ya registrada solo la edita quien pertenece a ella
            if (organismo.OrganismoID != 0 && organismo.OrganismoID != UsuarioRepository.GetUsuariosById(User.Identity.GetUserId()).InstitucionPublicaID)
            {
                // Reached when a non-zero OrganismoID differs from the signed-in user's
                // InstitucionPublicaID. A zero ID marks a new record and never lands here.
                return RedirectToAction("Index", "Home", new { mensaje = "Permiso Denegado", texto = "Solo puede editar la institución a la que pertenece", tipo = "error" });
            }
            // Looked up before saving because it is needed twice: to copy the new name after the
            // save, and to choose the redirect when validation fails.
            var institucionPostulante = InstitucionPostulanteRepository.InstitucionPostulantes.FirstOrDefault(x => x.InstitucionID == organismo.OrganismoID);

            //Validar si existe una institucion con el RNC 
            var institucionPublica = InstitucionPublicaRepository.Instituciones.FirstOrDefault(x => x.RNC == organismo.RNC && x.OrganismoID != organismo.OrganismoID);
            // The RNC match excludes the record's own OrganismoID, so saving an institution with
            // its unchanged RNC is not treated as a duplicate.
            if (institucionPublica != null)
            {
                TempData["mensaje"] = "existe";
                ViewBag.mensaje = "Una institucíon con este numero de RNC: " + organismo.RNC + " ya existe";
                return RedirectToAction("Register", "Account", new { perfil = "postulante" });
            }

            //Validar si existe una institucíon con este codigo de centro
            var institucionPublica2 = InstitucionPublicaRepository.Instituciones.FirstOrDefault(x => x.CodigoCentroEducativo == organismo.CodigoCentroEducativo && x.OrganismoID != organismo.OrganismoID);
            // A code match counts only when the stored code is non-empty, so institutions without
            // a CodigoCentroEducativo never block each other.
            if (institucionPublica2 != null && !String.IsNullOrEmpty(institucionPublica2.CodigoCentroEducativo))
            {
                TempData["mensaje"] = "existe";
                ViewBag.mensaje = "Una institucíon con este código: " + organismo.CodigoCentroEducativo + " ya existe";
                return RedirectToAction("Register", "Account", new { perfil = "postulante" });
            }
                        
            // The duplicate checks run before ModelState, so a duplicate RNC or code is reported
            // even when other fields are invalid.
            if (ModelState.IsValid)
            {
                //--- primero busco si existe el funcionario
                var funcExiste = FuncionarioRepository.Funcionarios.FirstOrDefault(x => x.Nombre == organismo.FuncionarioNombre &&
                                                                                        x.Apellidos == organismo.FuncionarioApellido);
                // The official is matched on exact Nombre and Apellidos only. The first match is
                // reused, so institutions naming the same person share one Funcionario row, and
                // its Cargo is left as it was.
                if (funcExiste == null)//----si no existe lo creo
                {
                    var funcionario = new Funcionario()
                    {
                        Apellidos = organismo.FuncionarioApellido,
                        Cargo = organismo.FuncionarioCargo,
                        FullName = organismo.FuncionarioNombre + " " + organismo.FuncionarioApellido,
                        Nombre = organismo.FuncionarioNombre
                    };

                    FuncionarioRepository.GuardarFuncionario(funcionario);
                    // FuncionarioID is read back right after saving, so GuardarFuncionario must
                    // leave the generated key on this same instance.
                    organismo.FuncionarioID = funcionario.FuncionarioID;
                }
                else
                {
                    organismo.FuncionarioID = funcExiste.FuncionarioID;
                }

                // OrganismoID 0 marks an insert. Creator and creation date are stamped only then,
                // while edits stamp only the last-modifier fields.
                if (organismo.OrganismoID != 0)
                {
                    organismo.UsuarioUltModificacion = User.Identity.GetUserId();
                    organismo.FechaUltModificacion = DateTime.Now;
                }
                else
                {
                    organismo.UsuarioID = User.Identity.GetUserId();
                    organismo.FechaCreacion = DateTime.Now;
                }
                InstitucionPublicaRepository.GuardarInstitucionPublica(organismo);

                //--actualizo el nombre de la institucion en la institucion postulante
                if (institucionPostulante != null)
                {
                    // Keeps the name stored on the postulante in step with the institution.
                    // Without this, a rename would leave the old name on the postulante.
                    institucionPostulante.InstitucionNombre = organismo.Nombre;
                    institucionPostulante.UltimaActualizacion = System.DateTime.Now;
                    InstitucionPostulanteRepository.GuardarInstitucionPostulante(institucionPostulante);
                }

                //--redirecciono
                TempData["mensaje"] = "guardado";
                return RedirectToAction("Register", "Account", new { perfil = "postulante" });
            }

            TempData["mensaje"] = "error";
            // Without a postulante there is no profile to return to, so the user goes home
            // instead.
            if (institucionPostulante == null)
            {
                return RedirectToAction("Index", "Home", new { mensaje = "Uno de los valores está incorrecto", tipo = "error" });
            }
            return RedirectToAction("Perfil", "InstitucionPostulante", new { id = institucionPostulante.InstitucionPostulanteID, mensaje = "Uno de los valores está incorrecto", tipo = "error" });

        }

        //-----------------------lista de municipios ----------
        [AllowAnonymous]
        public ActionResult GetMunicipioList(int? provinciaId, object MunicipioSeleccionado = null)
        {
            // Only municipalities of the given province are listed. MunicipioSeleccionado is
            // passed through as the preselected value.
            List<Municipios> municipios = MunicipioRepository.Municipios.Where(x => x.ProvinciaID == provinciaId).ToList();

            ViewBag.MunicipiosList = new SelectList(municipios, "MunicipioId", "MunicipioNombre", MunicipioSeleccionado);
            return PartialView("_MostrarMunicipios");
        }
        //------- cargar el dropdown de municipios ---------
        private void MunicipioDropDownList(object municipioSeleccionado = null)
        {
            // The ViewBag key matches the model property name, which is how an MVC DropDownList of
            // that name picks up its list and selection.
            var municipiosQuery = MunicipioRepository.Municipios.OrderBy(d => d.MunicipioNombre);
            ViewBag.MunicipioID = new SelectList(municipiosQuery, "MunicipioID", "MunicipioNombre", municipioSeleccionado);
        }
        //------- cargar el dropdown de Direccion Regional ---------
        private void DireccionRegionalDropDownList(object DireccionRegionalSeleccionada = null)
        {
            // Ordered by Codigo rather than by name.
            var listaQuery = DireccionRegionalRepository.DireccionesRegionales.OrderBy(d => d.Codigo);
            ViewBag.DireccionRegionalID = new SelectList(listaQuery, "DireccionRegionalID", "Nombre", DireccionRegionalSeleccionada);
        }

        //-----------------------lista de Distritos Edicativos ----------
        [AllowAnonymous]
        public ActionResult GetDistritosEducativosList(int DireccionRegionalID, object DistritoEducativoSeleccionado = null)
        {
            var direccion = DireccionRegionalRepository.GetDireccionRegionalByID(DireccionRegionalID);

            // Districts hang off a regional direction by code: CodigoPadre must equal the
            // direction's Codigo, not its ID.
            List<DistritoEducativo> distritos = DistritoEducativoRepository.DistritosEducativos.Where(x => x.CodigoPadre == direccion.Codigo).OrderBy(x => x.Nombre).ToList();

            ViewBag.DistritosList = new SelectList(distritos, "DistritoEducativoID", "Nombre", DistritoEducativoSeleccionado);
            return PartialView("_MostrarDistritosEducativos");
        }
        //------- cargar el dropdown de SRS ---------
        private void SRSDropDownList(object SRSSeleccionada = null)
        {
            var listaQuery = SRSRepository.SRS.OrderBy(s => s.NombreEstablecimiento);
            ViewBag.SRSID = new SelectList(listaQuery, "SRSID", "NombreEstablecimiento", SRSSeleccionada);
        }
        //------- cargar el dropdown de DPS ---------
        private void DPSDropDownList(object DPSSeleccionada = null)
        {
            var listaQuery = DPSRepository.DPS.OrderBy(s => s.NombreEstablecimiento);
            ViewBag.DPSID = new SelectList(listaQuery, "DPSID", "NombreEstablecimiento", DPSSeleccionada);
        }

        //------- cargar el dropdown de Provincia ---------
        private void ProvinciaDropDownList(object ProvinciaSeleccionada = null)
        {
            var listaQuery = ProvinciaRepository.Provincias.OrderBy(c => c.Provincia);
            ViewBag.ProvinciaID = new SelectList(listaQuery, "ProvinciaID", "Nombre", ProvinciaSeleccionada);
        }
    }
}
