/*
 * Runs the public registration and editing of organisms (institutions) through one shared form.
 * The GET actions fill ViewBag select lists for province, municipality, regional office, SRS and
 * DPS, then render the EditarRegistroOrganismo view. The POST action copies the posted record into
 * a fresh entity and rejects duplicate RNC or centre codes on creation. It then resolves or
 * creates the responsible official, saves the record as pending validation and sends a notice
 * email. OrganismoID is the flag throughout: zero means a new record, any other value means an
 * edit of an existing one.
 */
using Ninject;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Concrete;
using ProyectoCalidad.Domain.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using ProyectoCalidad.Models;
using Microsoft.AspNet.Identity;
using System.Web.UI;

namespace WebPublico.WebUI.Controllers
{
    /// <summary>
    /// Every action needs a signed-in user unless it carries AllowAnonymous, so only Index here
    /// actually requires login.
    /// </summary>
    [Authorize]
    public class RegistroOrganismoController : Controller
    {
        /// <summary>
        /// Data sources for the lists and lookups below; all are handed in through the constructor.
        /// </summary>
        private IInstitucionPublicaRepository InstitucionPublicaRepository;
        private readonly IRegistroOrganismoRepository RegistroOrganismoRepository;
        private IFuncionariosRepository FuncionarioRepository;
        private readonly IInstitucionPostulanteRepository InstitucionPostulanteRepository;
        private readonly IProvinciaRepository ProvinciaRepository;
        private readonly IDireccionRegionalRepository DireccionRegionalRepository;
        private readonly IDistritoEducativoRepository DistritoEducativoRepository;
        private readonly IMunicipioRepository MunicipioRepository;
        private readonly ISRSRepository SRSRepository;
        private readonly IDPSRepository DPSRepository;
        private const string pais = "República Dominicana";

        public RegistroOrganismoController(IInstitucionPublicaRepository institucionPublicaRepository,
                                            IProvinciaRepository provinciaRepository,
                                            IMunicipioRepository municipioRepository,
                                            IFuncionariosRepository funcionarioRepository,
                                            IInstitucionPostulanteRepository institucionPostulanteRepository,
                                            IProvinciaRepository provinciaRepositoryrovin,
                                            IDireccionRegionalRepository direccionRegionalRepository,
                                            IDistritoEducativoRepository distritoEducativoRepository,
                                            ISRSRepository srsRepository,
                                            IDPSRepository dpsRepository,
                                            IRegistroOrganismoRepository registroOrganismoRepository)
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
            RegistroOrganismoRepository = registroOrganismoRepository;
        }

        /// <summary>
        /// Passes the full set of public institutions to the view, materialised into a list before
        /// rendering.
        /// </summary>
        public ActionResult Index()
        {
            List<Organismo> lista = InstitucionPublicaRepository.Instituciones.ToList();
            return View(lista);
        }

        /// <summary>
        /// Creation reuses the edit view with an empty RegistroOrganismo, whose OrganismoID
        /// defaults to 0; the POST treats that 0 as "create".
        /// </summary>
        [AllowAnonymous]
        public ActionResult CrearRegistroOrganismo()
        {
            // No preselected values are passed, so every dropdown starts unselected.
            ProvinciaDropDownList();
            MunicipioDropDownList();
            DireccionRegionalDropDownList();
            SRSDropDownList();
            DPSDropDownList();
            return View("EditarRegistroOrganismo", new RegistroOrganismo());
        }
        /// <summary>
        /// Resolves the record in two steps: the applicant's InstitucionID is the key of the
        /// RegistroOrganismo to load.
        /// </summary>
        [AllowAnonymous]
        public ActionResult EditarRegistroOrganismo(int InstitucionPostulanteID)
        {
            InstitucionPostulante institucionPostulante = InstitucionPostulanteRepository.GetInstitucionPostulanteById(InstitucionPostulanteID);

            // Both a missing applicant and a missing record send the user back to the applicant
            // profile with the same "institucionNoExiste" message.
            if (institucionPostulante == null)
            {
                return RedirectToAction("Perfil", "InstitucionPostulante", new { id = InstitucionPostulanteID, mensaje = "institucionNoExiste" });
            }
            RegistroOrganismo registroOrganismo = RegistroOrganismoRepository.GetrRegistroOrganismoById(institucionPostulante.InstitucionID);
            if (registroOrganismo == null)
            {
                return RedirectToAction("Perfil", "InstitucionPostulante", new { id = InstitucionPostulanteID, mensaje = "institucionNoExiste" });
            }
            // Province, municipality and regional office are preselected from the stored record;
            // SRS and DPS are rebuilt without a selection.
            ProvinciaDropDownList(registroOrganismo.ProvinciaID);
            MunicipioDropDownList(registroOrganismo.MunicipioId);
            DireccionRegionalDropDownList(registroOrganismo.DireccionRegionalID);
            SRSDropDownList();
            DPSDropDownList();
            ViewBag.editarTitle = "Formulario para editar la institución";
            return View("EditarRegistroOrganismo", registroOrganismo);
        }

        /// <summary>
        /// Handles both creation and editing; premioID is only carried along into the redirects
        /// back to the registration page.
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        public ActionResult EditarRegistroOrganismo(RegistroOrganismo model, int premioID)
        {
            // una institución ya registrada solo la edita quien pertenece a ella
            if (model.OrganismoID != 0 && InstitucionPublicaRepository.GetOrganismoByUserId(User.Identity.GetUserId())?.OrganismoID != model.OrganismoID)
            {
                // Reached when the record is an existing one and the signed-in user's organism
                // differs; a user with no organism gets null from the lookup, so editing is denied
                // to them too.
                return RedirectToAction("Index", "Home", new { mensaje = "Permiso Denegado", texto = "Solo puede editar la institución a la que pertenece", tipo = "error" });
            }
            // Builds a new entity rather than saving the bound model, so only the properties
            // copied below reach the repository.
            RegistroOrganismo organismo = new RegistroOrganismo();
            organismo.OrganismoID = model.OrganismoID;
            // Text fields are stored uppercase; the null-conditional keeps a missing value as null
            // instead of throwing. Email, phones, RNC and codes are copied unchanged.
            organismo.Nombre = model.Nombre?.ToUpper();
            organismo.FuncionarioNombre = model.FuncionarioNombre?.ToUpper();
            organismo.FuncionarioApellido = model.FuncionarioApellido?.ToUpper();
            organismo.Email = model.Email;
            organismo.DireccionFisica = model.DireccionFisica?.ToUpper();
            // When the classification is null or empty the property is left at its default rather
            // than set.
            if (!string.IsNullOrEmpty(model.ClasificacionSectorEducativo))
                organismo.ClasificacionSectorEducativo = model.ClasificacionSectorEducativo.ToUpper();
            organismo.FechaCreacion = model.FechaCreacion;
            organismo.FuncionarioCargo = model.FuncionarioCargo?.ToUpper();
            organismo.MunicipioId = model.MunicipioId;
            organismo.ProvinciaID = model.ProvinciaID;
            organismo.TelefonoOrganismo1 = model.TelefonoOrganismo1;
            organismo.TelefonoOrganismo2 = model.TelefonoOrganismo2;
            organismo.RNC = model.RNC;
            organismo.CodigoCentroEducativo = model.CodigoCentroEducativo;
            organismo.DireccionRegionalID = model.DireccionRegionalID;
            organismo.SRSID = model.SRSID;
            organismo.DPSID = model.DPSID;
            organismo.Sector = model.Sector?.ToUpper();
            organismo.Longitud = model.Longitud;
            organismo.FechaUltModificacion = model.FechaUltModificacion;
            organismo.FechaCierre = model.FechaCierre;
            ViewBag.editar = "Editar";
            //checando si existe un RNC igual
            RegistroOrganismo checandoRNC = RegistroOrganismoRepository.RegitroOrganismoLista.FirstOrDefault(x => x.RNC == organismo.RNC);
            // Example: posting RNC "101" with OrganismoID 0 while a record with RNC "101" exists
            // redirects to the registration page with the "ya existe" message.
            if (checandoRNC != null && organismo.OrganismoID == 0)
            {
                var mensajeTipo = "existe";
                var mensaje = "Una institucíon con este numero de RNC: " + organismo.RNC + " ya existe";
                return RedirectToAction("Register", "Account", new { perfil = "postulante", tipo = mensajeTipo, mensaje = mensaje, premioID = premioID });
            }
            //checando si existe un Codigo igual
            RegistroOrganismo checandoCodigo = RegistroOrganismoRepository.RegitroOrganismoLista.FirstOrDefault(x => x.CodigoCentroEducativo == organismo.CodigoCentroEducativo);
            // The extra emptiness check lets several records share a blank centre code, so
            // organisms without a code are not treated as duplicates.
            if (checandoCodigo != null && !String.IsNullOrEmpty(checandoCodigo.CodigoCentroEducativo) && organismo.OrganismoID == 0)
            {
                var mensajeTipo = "existe";
                var mensaje = "Una institucíon con este código: " + organismo.CodigoCentroEducativo + " ya existe";
                return RedirectToAction("Register", "Account", new { perfil = "postulante", tipo = mensajeTipo, mensaje = mensaje, premioID = premioID });
            }

            // Duplicate checks run before validation, so a duplicate is reported even when other
            // fields are invalid.
            if (ModelState.IsValid)
            {
                // The official is matched on exact name and surname, both already uppercased
                // above, so casing differences in the posted form still reuse the same official.
                Funcionario funcionario = FuncionarioRepository.Funcionarios.FirstOrDefault(x => x.Nombre == organismo.FuncionarioNombre && x.Apellidos == organismo.FuncionarioApellido);
                if (funcionario == null)
                {
                    Funcionario nuevoFuncionario = new Funcionario();
                    nuevoFuncionario.Apellidos = organismo.FuncionarioApellido;
                    nuevoFuncionario.Cargo = organismo.FuncionarioCargo;
                    nuevoFuncionario.FullName = organismo.FuncionarioNombre + " " + organismo.FuncionarioApellido;
                    nuevoFuncionario.Nombre = organismo.FuncionarioNombre;
                    // The new official is saved first and its ID is then read from the same object
                    // to link the organism to it.
                    FuncionarioRepository.GuardarFuncionario(nuevoFuncionario);
                    organismo.FuncionarioID = nuevoFuncionario.FuncionarioID;
                }
                else
                {
                    organismo.FuncionarioID = funcionario.FuncionarioID;
                }
                // Edits record the user as last modifier; creations record them as the owner.
                if (organismo.OrganismoID != 0)
                {
                    organismo.UsuarioUltModificacion = User.Identity.GetUserId();
                }
                else
                {
                    organismo.UsuarioID = User.Identity.GetUserId();
                }
                // Every save, including an edit, puts the record back into the pending-validation
                // state.
                organismo.Estado = "PENDIENTE-VALIDACION";    
 
                RegistroOrganismoRepository.GuardarRegistroOrganismo(organismo);

                try
                {
                    // The helper catches its own send failures and reports them through
                    // TempData["MensajeEmail"]; this catch turns any other exception into an error
                    // redirect to Home.
                    NuevaInstitucionInstricaEmail(organismo);
                }
                catch (Exception ex)
                {
                    var tipoMensaje = "error";
                    var mensaje = "Hubo un error: " + ex.Message;
                    return RedirectToAction("Index", "Home", new { tipoMensaje = tipoMensaje, premioActivo = "postulante", mensaje = mensaje });
                }
                // On success the user goes back to the postulante registration page with a success
                // message and the same premioID.
                return RedirectToAction("Register", "Account", new { premioId = premioID, premioActivo = "Institución Registrada!", tipo = "success", perfil = "postulante", mensaje = "La coordinación estará revisando los detalles, pronto recibirá un correo con los detalles de la revisión" });
            }
            else
            {
                // On invalid input the applicant linked to this organism decides where to return;
                // a new record (ID 0) normally has none and goes back to registration.
                InstitucionPostulante postulanteBuscado = InstitucionPostulanteRepository.InstitucionPostulantes.FirstOrDefault(x => x.InstitucionID == organismo.OrganismoID);
                if (postulanteBuscado == null)
                {
                    var tipoMensaje = "error";
                    var mensaje = "Uno de los valores está incorrecto";
                    return RedirectToAction("Register", "Account", new { perfil = "postulante", tipo = tipoMensaje, mensaje = mensaje, premioID = premioID });
                }
                // The profile page receives the error both through TempData and through the route
                // values.
                TempData["mensaje"] = "error";
                return RedirectToAction("Perfil", "InstitucionPostulante", new { id = postulanteBuscado.InstitucionPostulanteID, mensaje = "Uno de los valores está incorrecto", tipo = "error" });
            }
        }

        /// <summary>
        /// Returns only the municipalities of the given province as a partial view, for reloading
        /// the municipality list after a province is chosen.
        /// </summary>
        [AllowAnonymous]
        public ActionResult GetMunicipioList(int? provinciaId, object MunicipioSeleccionado = null)
        {
            List<Municipios> listaMunicipios = MunicipioRepository.Municipios.Where(x => x.ProvinciaID == provinciaId).ToList();
            ViewBag.MunicipiosList = new SelectList(listaMunicipios, "MunicipioId", "MunicipioNombre", MunicipioSeleccionado);
            return PartialView("_MostrarMunicipios");
        }

        /// <summary>
        /// Unlike GetMunicipioList, this list holds the municipalities of all provinces, sorted by
        /// name.
        /// </summary>
        private void MunicipioDropDownList(object municipioSeleccionado = null)
        {
            var MunicipioQuery = MunicipioRepository.Municipios.OrderBy(d => d.MunicipioNombre);
            // Each list is stored in ViewBag under the name of the matching model property; the
            // optional argument is the value shown as selected.
            ViewBag.MunicipioID = new SelectList(MunicipioQuery, "MunicipioID", "MunicipioNombre", municipioSeleccionado);
        }

        private void DireccionRegionalDropDownList(object DireccionRegionalSeleccionada = null)
        {
            var DireccionRegionalQuery = DireccionRegionalRepository.DireccionesRegionales.OrderBy(d => d.Codigo);
            ViewBag.DireccionRegionalID = new SelectList(DireccionRegionalQuery, "DireccionRegionalID", "Nombre", DireccionRegionalSeleccionada);
        }

        /// <summary>
        /// Districts are linked to a regional office by code, not by ID: a district belongs to the
        /// office whose Codigo equals the district's CodigoPadre.
        /// </summary>
        [AllowAnonymous]
        public ActionResult GetDistritosEducativosList(int DireccionRegionalID, object DistritoEducativoSeleccionado = null)
        {
            // The regional office is dereferenced right away, so its ID must exist for the
            // districts query to run.
            DireccionRegional direccion = DireccionRegionalRepository.GetDireccionRegionalByID(DireccionRegionalID);
            // Sorted by name so the partial view shows the districts alphabetically.
            List<DistritoEducativo> listaDistritos = DistritoEducativoRepository.DistritosEducativos.Where(x => x.CodigoPadre == direccion.Codigo).OrderBy(x => x.Nombre).ToList();
            ViewBag.DistritosList = new SelectList(listaDistritos, "DistritoEducativoID", "Nombre", DistritoEducativoSeleccionado);
            return PartialView("_MostrarDistritosEducativos");
        }

        private void SRSDropDownList(object SRSSeleccionada = null)
        {
            // SRS and DPS lists are both sorted by establishment name and start unselected when
            // called without an argument.
            var SRSQuery = SRSRepository.SRS.OrderBy(s => s.NombreEstablecimiento);
            ViewBag.SRSID = new SelectList(SRSQuery, "SRSID", "NombreEstablecimiento", SRSSeleccionada);
        }

        private void DPSDropDownList(object DPSSeleccionada = null)
        {
            var DPSQuery = DPSRepository.DPS.OrderBy(s => s.NombreEstablecimiento);
            ViewBag.DPSID = new SelectList(DPSQuery, "DPSID", "NombreEstablecimiento", DPSSeleccionada);
        }

        private void ProvinciaDropDownList(object ProvinciaSeleccionada = null)
        {
            var ProvinciaQuery = ProvinciaRepository.Provincias.OrderBy(c => c.Provincia);
            ViewBag.ProvinciaID = new SelectList(ProvinciaQuery, "ProvinciaID", "Nombre", ProvinciaSeleccionada);
        }

        /// <summary>
        /// Notifies the coordination mailbox that a new organism was submitted, naming it in an
        /// HTML body.
        /// </summary>
        private void NuevaInstitucionInstricaEmail(RegistroOrganismo Organismo)
        {
            string mensaje = "";

            string body = "Hemos recibido un nuevo registro de Organismo con el nombre de: " +
                          Organismo.Nombre + " ingrese al SGP_Admin para procesar la institución";
            //Communications: se envia un correo electronico avisando la confirmacion del formulario                
            GMailer mailer = new GMailer();
            mailer.ToEmail = "coordinacion@registro.example";
            mailer.Subject = "Nueva Organismo Registrado";
            mailer.Body = body;
            mailer.IsHtml = true;
            // A send failure is not rethrown; the outcome text is the only trace of it.
            try
            {
                mailer.Send();
                mensaje = "Mensaje enviado al postulante";
            }
            catch (Exception e)
            {
                mensaje = "Mensaje no enviado al postulante. Error:" + e.Message;
            }

            // Written after either branch, so the next request can show whether the mail went out.
            TempData["MensajeEmail"] = mensaje;
        }
    }
}
