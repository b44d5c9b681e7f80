/*
 * Serves applicants' guide entries (GuiaPostulantes), which are examples grouped by criterion and
 * subcriterion, together with their per-criterion scores, evidence files and links, and memoria
 * PDFs. Index branches on the user's role: evaluators see the guide of the applicant tied to their
 * team, and everyone else sees the guide for a given InstitucionPostulanteID with score totals.
 * The save actions redirect back to Index or EditarEjemplo, carrying criterioSelecionado and
 * variableID, which Index turns into ViewBag flags. Example navigation depends on one shared
 * ordering by CriterioCodigo, SubCriterioCodigo and EmeploCodigo. Evidence files live under
 * ~/Evidencias and memorias under ~/Memorias, and each record stores only the relative file name.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Concrete;
using ProyectoCalidad.Domain.Entities;
using System.IO;
using Microsoft.AspNet.Identity;
using System.Configuration;
using Ninject;
using ProyectoCalidad.Domain;
using WebPublico.WebUI.Models;
using ProyectoCalidad.WebUI.Models;
using Microsoft.Ajax.Utilities;

namespace ProyectoCalidad.WebUI.Controllers
{
    /// <summary>
    /// Class-level Authorize requires an authenticated user for every action here, except
    /// SiguienteEjemplo and AnteriorEjemplo, which carry AllowAnonymous.
    /// </summary>
    [Authorize]
    public class GuiaPostulantePPCController : Controller
    {
        private IGuiaPostulantesRepository guiapostulantesRepository;
        /// <summary>
        /// Holds the per-criterion scoring rows. Index reads them through Lista, and the two
        /// GuardarPuntuacion actions write them through Guardar.
        /// </summary>
        private readonly IGuiaPostulantePuntuacionPPCRepository GuiaPPC;
        private IPremioRepository PremioRepository;
        private IInstitucionPostulanteRepository InstitucionPostulanteRepository;
        private IGuiaRepository GuiaRepository;
        private IUsuariosRepository UsuarioRepository;
        private IEvaluadorPremioRepository EvaluadorPremioRepository;
        private IEquipoEvaluadorRepository EquipoEvaluadorRepopsitory;
        private IMemoriaGuiaPostulanteRepository MemoriaGuiaPostulanteRepository;
        private IEvidenciasRepository EvidenciaRepository;
        private IInstitucionPublicaRepository InstitucionPublicaRepository;
        private ISubCriterioRepository SubCriterioRepository;
        private ICriteriosRepository CriterioRepository;
        private const int defaultPageSize = 10;
        public int PageSize = 4;

        /// <summary>
        /// Stores the thirteen injected repositories and does nothing else. Every action reads its
        /// data only through these fields.
        /// </summary>
        public GuiaPostulantePPCController(
            IGuiaRepository GuiaRepo,
            IGuiaPostulantesRepository guiapostulantesRepo,
            IPremioRepository PremioRepo,
            IGuiaPostulantePuntuacionPPCRepository guiaPPC,
            IInstitucionPostulanteRepository InstitucionPostulanteRepo,
            IUsuariosRepository usuarioRepository,
            IEvaluadorPremioRepository evaluadorPremioRepository,
            IEquipoEvaluadorRepository equipoEvaluadorRepopsitory,
            IMemoriaGuiaPostulanteRepository memoriaGuiaPostulanteRepository,
            IEvidenciasRepository evidenciaRepository,
            ISubCriterioRepository subCriterioRepository,
            ICriteriosRepository criteroRepository,
            IInstitucionPublicaRepository institucionPublicaRepository)
        {
            guiapostulantesRepository = guiapostulantesRepo;
            PremioRepository = PremioRepo;
            InstitucionPostulanteRepository = InstitucionPostulanteRepo;
            GuiaRepository = GuiaRepo;
            GuiaPPC = guiaPPC;
            UsuarioRepository = usuarioRepository;
            CriterioRepository = criteroRepository;
            EvaluadorPremioRepository = evaluadorPremioRepository;
            EquipoEvaluadorRepopsitory = equipoEvaluadorRepopsitory;
            MemoriaGuiaPostulanteRepository = memoriaGuiaPostulanteRepository;
            EvidenciaRepository = evidenciaRepository;
            SubCriterioRepository = subCriterioRepository;
            InstitucionPublicaRepository = institucionPublicaRepository;
        }

        /// <summary>
        /// Picks one of two views of the same Index page by the user's Role. Of the parameters,
        /// only InstitucionPostulanteID, variableID and criterioSelecionado affect the result.
        /// </summary>
        [Authorize]
        public ViewResult Index(int? InstitucionPostulanteID,int? variableID,int? criterioId,string criterioSelecionado, int? subcriterioId, int? page, string Busqueda, string mensaje, string texto)
        {
            // The Role string of this record decides the branch, and the record is also passed to
            // the view as ViewBag.user in both branches.
            ApplicationUser user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
            if (user.Role == "EVALUADOR-INTERNO" || user.Role == "EVALUADOR-EXTERNO" || user.Role == "COORDINADOR-EVALUADOR-EXTERNO")
            {
                // The chain goes from the user to their first EvaluadorPremio row, then to its
                // team, then to that team's applicant. The ?? fallbacks let a user with no
                // evaluator row or no team continue with default ids instead of throwing. The
                // applicant lookup then normally finds nothing, and the method returns the empty
                // list.
                EvaluadorPremio evaluador = EvaluadorPremioRepository.EvaluadoresPorPremio.FirstOrDefault(x => x.UsuarioID == user.Id) ?? new EvaluadorPremio();
                EquipoEvaluador equipo = EquipoEvaluadorRepopsitory.EquipoEvaluador.FirstOrDefault(x => x.EquipoEvaluadorID == evaluador.EquipoEvaluadorID) ?? new EquipoEvaluador();
                InstitucionPostulante ip = InstitucionPostulanteRepository.InstitucionPostulantes.FirstOrDefault(x => x.InstitucionPostulanteID == equipo.InstitucionPostulanteID);
                if (ip == null)
                {
                    return View(new List<GuiaPostulantes>()); // evaluador aún sin premio ni equipo: ninguna guía que mostrar
                }
                MemoriaGuiaPostulante memoria = MemoriaGuiaPostulanteRepository.GetMemoriaByPostulanteId(ip.InstitucionPostulanteID);
                // ViewBag.memoria is set only when a memoria row exists. Without one it stays
                // unset, which differs from false.
                if (memoria != null)
                {
                    // RutaMemoria is a name relative to ~/Memorias, the same folder VerMemoria
                    // reads from, so this flag tells the view whether that action will find the
                    // file.
                    if (System.IO.File.Exists(Server.MapPath("~/Memorias/" + memoria.RutaMemoria)))
                    {
                        ViewBag.memoria = true;
                    }
                    else
                    {
                        ViewBag.memoria = false;
                    }
                }
                // The query is filtered by both premio and applicant and left deferred, so it runs
                // when the view enumerates it.
                var GuiaPostulante = guiapostulantesRepository.GuiaPostulantes.Where(x => x.PremioID == ip.PremioID && x.InstitucionPostulanteID == ip.InstitucionPostulanteID).OrderBy(x => x.CriterioCodigo);
                // The variableID codes come from EditarGuiaPostulante redirects: 1 means a non-PDF
                // upload and 3 means a DataException. Code 2 only sets ejemploFull. In this
                // branch, unmatched flags stay unset rather than false.
                if (variableID == 1)
                {
                    ViewBag.documentoincorrecto = true;
                }
                if (variableID == 2)
                {
                    ViewBag.ejemploFull = true;
                }
                if (variableID == 3)
                {
                    ViewBag.error = true;
                }
                ViewBag.user = user;
                return View(GuiaPostulante);
            }
            else
            {
                if (variableID == 1)
                {
                    ViewBag.documentoincorrecto = true;
                }
                if (variableID == 2)
                {
                    ViewBag.ejemploFull = true;
                }
                if (variableID == 3)
                {
                    ViewBag.error = true;
                }
                // Explicit false values are set only when variableID is absent. With an unknown
                // code such as 5, all three flags stay unset.
                if (!variableID.HasValue)
                {
                    ViewBag.documentoincorrecto = false;
                    ViewBag.ejemploFull = false;
                    ViewBag.error = false;
                }
                // The list is materialized so that GuiaID can be read from it and the same list
                // can be handed to the view.
                var GuiaPostulante = guiapostulantesRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == InstitucionPostulanteID).OrderBy(x => x.CriterioCodigo).ToList();
                // The guide is taken from the first entry. If the applicant has no entries, guiaID
                // is 0 and the loop below sees only criteria whose GuiaID is 0.
                int guiaID = GuiaPostulante.Select(x => x.GuiaID).FirstOrDefault();
                // This query stays deferred, so each Any and Sum in the loop, and the ToList for
                // ViewBag.guiaPPC, runs it again.
                var GuiaPPCPuntuacion = GuiaPPC.Lista.Where(x => x.InstitucionPostulanteID == InstitucionPostulanteID);
                List<PuntuacionPostulantePPCModel> puntuacion = new List<PuntuacionPostulantePPCModel>();
                foreach (var p in CriterioRepository.Criterios.Where(x => x.GuiaID == guiaID))
                {
                    // A criterion gets a summary only when it has at least one scoring row.
                    // Unscored criteria are absent from ViewBag.puntuacionTotal rather than shown
                    // as zero.
                    if (GuiaPPCPuntuacion.Any(x => x.CriterioID == p.CriterioID))
                    {
                        // Rows are saved per subcriterion, each tagged with its CriterioID, so
                        // these sums add up every subcriterion score of the criterion. Criterio is
                        // fetched again by the same id.
                        PuntuacionPostulantePPCModel puntuacionCriterio = new PuntuacionPostulantePPCModel()
                        {
                            TotalPre = GuiaPPCPuntuacion.Where(x => x.CriterioID == p.CriterioID).Sum(x => x.PuntuacionPostulantePre),
                            TotalPost = GuiaPPCPuntuacion.Where(x => x.CriterioID == p.CriterioID).Sum(x => x.PuntuacionPostulantePost),
                            Criterio = CriterioRepository.Criterios.FirstOrDefault(x => x.CriterioID == p.CriterioID),

                        };
                        // The post phase opens only when TotalPre is strictly above 50. For
                        // example, rows of 30 and 20 give 50, which leaves it off, while 30 and 25
                        // give 55, which turns it on.
                        puntuacionCriterio.AtivarPost = puntuacionCriterio.TotalPre > 50 ? true : false;
                        puntuacion.Add(puntuacionCriterio);
                    }
                }
                // The view receives both the per-criterion totals and the raw rows, so it can show
                // subcriterion scores next to the sums.
                ViewBag.puntuacionTotal = puntuacion;
                ViewBag.guiaPPC = GuiaPPCPuntuacion.ToList();
                ViewBag.user = user;
                // Sending the criterion back lets the view reopen the section the user was working
                // in before the redirect.
                ViewBag.CriterioSeleccionado = criterioSelecionado;
                return View(GuiaPostulante);
            }
        }

        #region CRUD DE EJEMPLOS POR GUIA
        /// <summary>
        /// Records the pre-phase score of one subcriterion and returns to Index with the same
        /// applicant, criterion and variableID. Only PuntuacionPostulantePre is filled, and
        /// guiaPpcId is passed through as the row's id to Guardar.
        /// </summary>
        public ActionResult GuardarPuntuacionPPCPostulantePre(int puntuacionPre,int guiaPpcId,int? ipId,int? scId,int? guiaPostulanteId,string criterioSelecionado,int? variableID)
        {
            // Without an applicant or a guide entry nothing is saved, but the redirect still keeps
            // the criterion and flags.
            if (!ipId.HasValue || !guiaPostulanteId.HasValue)
            {
                return RedirectToAction("Index", new {InstitucionPostulanteID = ipId,variableID = variableID, criterioSelecionado = criterioSelecionado});
            }
            // CriterioID is copied from the subcriterion so that Index can group this row under
            // its criterion when summing. A null scId becomes SubCriterioID 0 through
            // GetValueOrDefault.
            GuiaPostulantePuntuacionPPC gpppc = new GuiaPostulantePuntuacionPPC() { GuiaPostulantePuntuacionPPCID = guiaPpcId, InstitucionPostulanteID = ipId.Value, PuntuacionPostulantePre = puntuacionPre, Creacion = DateTime.Now, Modificacion = DateTime.Now, Estado = true, GuiaPostulanteID = guiaPostulanteId.Value, UserId = User.Identity.GetUserId(), CriterioID = SubCriterioRepository.SubCriterios.FirstOrDefault(x => x.SubCriterioID == scId).CriterioID,SubCriterioID = scId.GetValueOrDefault() };
            GuiaPPC.Guardar(gpppc);
            return RedirectToAction("Index", new { InstitucionPostulanteID = ipId, variableID = variableID, criterioSelecionado = criterioSelecionado });
        }

        /// <summary>
        /// This is the post-phase twin of the method above. The score arrives in the parameter
        /// named puntuacionPre and is stored as PuntuacionPostulantePost, while the pre field is
        /// left at its default.
        /// </summary>
        public ActionResult GuardarPuntuacionPPCPostulantePost(int puntuacionPre, int guiaPpcId, int? ipId, int? scId, int? guiaPostulanteId, string criterioSelecionado,int? variableID)
        {
            if (!ipId.HasValue || !guiaPostulanteId.HasValue)
            {
                return RedirectToAction("Index", new { InstitucionPostulanteID = ipId, variableID = variableID, criterioSelecionado = criterioSelecionado });
            }
            GuiaPostulantePuntuacionPPC gpppc = new GuiaPostulantePuntuacionPPC() { GuiaPostulantePuntuacionPPCID = guiaPpcId, InstitucionPostulanteID = ipId.Value, PuntuacionPostulantePost = puntuacionPre, Creacion = DateTime.Now, Modificacion = DateTime.Now, Estado = true, GuiaPostulanteID = guiaPostulanteId.Value, UserId = User.Identity.GetUserId(), CriterioID = SubCriterioRepository.SubCriterios.FirstOrDefault(x => x.SubCriterioID == scId).CriterioID,SubCriterioID = scId.GetValueOrDefault() };
            GuiaPPC.Guardar(gpppc);
            return RedirectToAction("Index", new { InstitucionPostulanteID = ipId, variableID = variableID, criterioSelecionado = criterioSelecionado });
        }
        
        /// <summary>
        /// Builds the same ordered entry list that the non-evaluator Index branch uses, and renders
        /// it with the Fortalezas view.
        /// </summary>
        public ViewResult VerFortalezas(int? InstitucionPostulanteID)
        {
            var GuiaPostulante = guiapostulantesRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == InstitucionPostulanteID).OrderBy(x => x.CriterioCodigo).ToList();
            return View("Fortalezas", GuiaPostulante);
        }

        /// <summary>
        /// Reuses the Index view for one applicant's entries under its own premio, and is the
        /// redirect target after a plain save in EditarGuiaPostulante. Unlike Index, it sets no
        /// ViewBag.user and no score data.
        /// </summary>
        public ViewResult GuiaInstitucion(int InstitucionPostulanteID,int? id, int? criterioId, int? subcriterioId, int? page, string Busqueda, string criterioSeleccionado)
        {
            InstitucionPostulante ip = InstitucionPostulanteRepository.GetInstitucionPostulanteById(InstitucionPostulanteID);
            var GuiaPostulante = guiapostulantesRepository.GuiaPostulantes.Where(x => x.PremioID == ip.PremioID && x.InstitucionPostulanteID == InstitucionPostulanteID);
            ViewBag.criterioSeleccionado = criterioSeleccionado;
            return View("Index", GuiaPostulante);
        }

        /// <summary>
        /// Shows one example with its evidence, its applicant's institution and previous/next
        /// flags. The mensaje, texto and tipo values become the alert only when tipo is given, as
        /// in the redirects from EditarGuiaPostulante.
        /// </summary>
        public ActionResult EditarEjemplo(int? id, int guiaPostulanteID,string criterioSeleccionado,string mensaje,string texto,string tipo)
        {
            GuiaPostulantes ejemplo = new GuiaPostulantes();
            Mensajes alerta = new Mensajes();
            if (!string.IsNullOrEmpty(tipo))
            {
                alerta.mensaje = mensaje;
                alerta.texto = texto;
                alerta.tipo = tipo;
                
            }
            ejemplo = guiapostulantesRepository.GuiaPostulantes.FirstOrDefault(x => x.GuiaPostulanteID == guiaPostulanteID);
            // The null-conditional means a missing example gives a null applicant id, so the
            // neighbour list below comes out empty before the existence check redirects.
            var institucionPostulanteID = ejemplo?.InstitucionPostulanteID;
            // This ordering must match SiguienteEjemplo and AnteriorEjemplo, or the flags would
            // disagree with where those actions actually go.
            var ejemplos = guiapostulantesRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == institucionPostulanteID).OrderBy(x => x.CriterioCodigo).ThenBy(x => x.SubCriterioCodigo).ThenBy(x => x.EmeploCodigo).ToList();
            // Skipping up to the current entry and then one more gives the next entry. For the
            // order A, B, C with current B, this yields C. If B is last, the result is null and
            // siguiente is false.
            var siguienteejemplo = ejemplos.SkipWhile(x => !(x.GuiaPostulanteID == guiaPostulanteID)).Skip(1).FirstOrDefault();
            // Reverse works in place, so the same skip on the reversed list gives the previous
            // entry. For C, B, A with current B, this yields A.
            ejemplos.Reverse();
            var anteriorejemplo = ejemplos.SkipWhile(x => !(x.GuiaPostulanteID == guiaPostulanteID)).Skip(1).FirstOrDefault();
            if (siguienteejemplo != null) { ViewBag.siguiente = true; } else { ViewBag.siguiente = false; }
            if (anteriorejemplo != null) { ViewBag.anterior = true; } else { ViewBag.anterior = false; }
            // The error redirect goes to Index without an InstitucionPostulanteID, so only the
            // alert values travel with it.
            if (ejemplo == null)
            {
                texto = "El ejemplo vinculado con el siguiente id no existe, ID:" + guiaPostulanteID.ToString();
                tipo = "error";
                mensaje = "Hubo un error";
                return RedirectToAction("Index", new { mensaje = mensaje, texto = texto, tipo = tipo });
            }
            GuiaPostulantes guiapostulante = guiapostulantesRepository.GuiaPostulantes.FirstOrDefault(x => x.GuiaPostulanteID == guiaPostulanteID);
            if (guiapostulante == null)
            {
                tipo = "error";
                mensaje = "Hubo un error";
                texto = "La guía con el ID:" + guiaPostulanteID.ToString() + ", no existe";
                return RedirectToAction("Index", new { mensaje = mensaje, texto = texto, tipo = tipo });
            }
            // Evidence linked to this example. Deletion is soft, done by setting Estado to
            // "eliminado", so such rows are filtered out here.
            List<Evidencia> evidencias = EvidenciaRepository.Evidencias.Where(x => x.GuiaPostulanteID == guiaPostulanteID && x.Estado != "eliminado").ToList();
            if(evidencias.Any() == false)
            {
                tipo = "warning";
                mensaje = "Advertencia";
                texto = "La lista de evidencias vinculadas a la guia con el ID: " + guiaPostulanteID.ToString()+ ", no contieen elementos";
                RedirectToAction("Index", new { mensaje = mensaje, texto = texto, tipo = tipo });
            }
            // This is the applicant's whole evidence library, newest first, which the view offers
            // for reuse. It uses a different filter from the list above: only rows whose Estado is
            // null.
            var listaEvidencias = EvidenciaRepository.Evidencias.Where(x => x.InstitucionPostulanteID == guiapostulante.InstitucionPostulanteID && x.Estado == null).OrderByDescending(x => x.FechaAgregada);
            if (listaEvidencias.Any() == false)
            {
                tipo = "warning";
                mensaje = "Advertencia";
                texto = "La lista de evidencias vinculadas a la guia con el ID: " + guiaPostulanteID.ToString() + ", no contieen elementos";
                RedirectToAction("Index", new { mensaje = mensaje, texto = texto, tipo = tipo });
            }
            // AsignarEvidencia copies rows while keeping NombreArchivo, so the same file can
            // appear several times. This reduces the library to one entry per file name.
            var evidenciases = listaEvidencias.DistinctBy(x => x.NombreArchivo);
            InstitucionPostulante ip = InstitucionPostulanteRepository.GetInstitucionPostulanteById(ejemplo.InstitucionPostulanteID);
            if(ip == null)
            {
                tipo = "error";
                mensaje = "Hubo un error";
                texto = "La Insitución con el ID:" + ejemplo.InstitucionPostulanteID.ToString() + ", no existe";
                return RedirectToAction("Index", new { mensaje = mensaje, texto = texto, tipo = tipo });
            }
            // The public institution (Organismo) behind the applicant is what the view receives as
            // ViewBag.ip.
            Organismo entidad = InstitucionPublicaRepository.GetInstitucionById(ip.InstitucionID);
            if(entidad == null)
            {
                tipo = "error";
                mensaje = "Hubo un error";
                texto = "La Insitución con el ID:" + ejemplo.InstitucionPostulanteID.ToString() + ", no existe";
                return RedirectToAction("Index", new { mensaje = mensaje, texto = texto, tipo = tipo });
            }
            ViewBag.evidencias = evidencias;
            ViewBag.mensaje = alerta;
            ViewBag.ip = entidad;
            ViewBag.listaEvidencias = evidenciases;
            ViewBag.criterioSeleccionado = criterioSeleccionado;
            return View(ejemplo);
        }

        /// <summary>
        /// Redirects to the entry after the current one in the shared ordering, switching the
        /// selected criterion to that entry's CriterioID. When the current entry is last or not
        /// found, it reopens the same entry with the incoming criterion. The parameter spelled
        /// criterioSelecionado is sent on as criterioSeleccionado.
        /// </summary>
        [AllowAnonymous]
        public ActionResult SiguienteEjemplo(int guiaPostulanteID,int institucionPostulanteID, string criterioSelecionado)
        {
            GuiaPostulantes ejemplo = guiapostulantesRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == institucionPostulanteID).OrderBy(x => x.CriterioCodigo).ThenBy(x => x.SubCriterioCodigo).ThenBy(x => x.EmeploCodigo).ToList().SkipWhile(x => !(x.GuiaPostulanteID == guiaPostulanteID)).Skip(1).FirstOrDefault();
            if (ejemplo == null)
            {
                return RedirectToAction("EditarEjemplo", new { guiaPostulanteID = guiaPostulanteID, criterioSeleccionado = criterioSelecionado });
            }
            return RedirectToAction("EditarEjemplo", new { guiaPostulanteID = ejemplo.GuiaPostulanteID, criterioSeleccionado = ejemplo.CriterioID.ToString() });
        }
        /// <summary>
        /// Mirrors SiguienteEjemplo on the reversed list to find the previous entry. At the first
        /// entry it falls back to reopening the current one.
        /// </summary>
        [AllowAnonymous]
        public ActionResult AnteriorEjemplo(int guiaPostulanteID,int institucionPostulanteID, string criterioSelecionado)
        {
            var ejemplos = guiapostulantesRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == institucionPostulanteID).OrderBy(x => x.CriterioCodigo).ThenBy(x => x.SubCriterioCodigo).ThenBy(x => x.EmeploCodigo).ToList();
            ejemplos.Reverse();
            GuiaPostulantes ejemplo = ejemplos.SkipWhile(x => !(x.GuiaPostulanteID == guiaPostulanteID)).Skip(1).FirstOrDefault();
            if (ejemplo == null)
            {
                return RedirectToAction("EditarEjemplo", new { guiaPostulanteID = guiaPostulanteID, criterioSeleccionado = criterioSelecionado });
            }
            return RedirectToAction("EditarEjemplo", new { guiaPostulanteID = ejemplo.GuiaPostulanteID, criterioSeleccionado = ejemplo.CriterioID.ToString() });
        }

        /// <summary>
        /// Soft-deletes one evidence row and answers with a Mensajes JSON whose tipo is warning,
        /// error or success, for the page's script to display.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult EliminarEvidencia(int evidenciaID,int InstitucionPostulanteID,int? guiaPostulanteID)
        {
            // The last-evidence guard applies only when a positive guiaPostulanteID is sent.
            if (guiaPostulanteID != null && guiaPostulanteID > 0)
            {
                var evidenciasList = EvidenciaRepository.Evidencias.Where(x => x.GuiaPostulanteID == guiaPostulanteID && x.Estado != "eliminado").ToList();
                // Exactly one active item means deleting would leave the example empty, so the
                // request is refused. With two items, the deletion proceeds and one remains.
                if (evidenciasList.Count == 1)
                {
                    Mensajes mensajeError = new Mensajes { texto = "El ejemplo no puede quedarse sin evidencias", mensaje = "Proceso Inválido", tipo = "warning" };
                    return Json(mensajeError, JsonRequestBehavior.AllowGet);
                }
            }
            Evidencia evidencia = EvidenciaRepository.GetEvidenciaById(evidenciaID);
            InstitucionPostulante ip =  InstitucionPostulanteRepository.GetInstitucionPostulanteById(evidencia.InstitucionPostulanteID);
            // Only a user whose InstitucionPublicaID equals the applicant's InstitucionID may
            // delete, which excludes evaluators.
            if (ip.InstitucionID != UsuarioRepository.GetUsuariosById(User.Identity.GetUserId()).InstitucionPublicaID)
            {
                return Json(new Mensajes { texto = "Solo la institución postulante puede eliminar sus evidencias", mensaje = "Permiso Denegado", tipo = "error" });
            }
            // The row is kept and marked "eliminado", which the EditarEjemplo and
            // EliminarEvidencia queries exclude. The file on disk is left in place.
            evidencia.Estado = "eliminado";
            evidencia.UltimaActualizacion = DateTime.Now;
            evidencia.UsuarioID = User.Identity.GetUserId();
            EvidenciaRepository.GuardarEvidencia(evidencia, User.Identity.GetUserId());
            Mensajes mensaje = new Mensajes { texto = "La evdencia fue eliminada", mensaje = "Proceso completo", tipo = "success" };
            return Json(mensaje,JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Prefills a scoring form for one subcriterion and returns the _EditarCriterio partial.
        /// The evaluator is the one named by the userID argument, not the signed-in user, and their
        /// first EvaluadorPremio row supplies the team and evaluator ids.
        /// </summary>
        public ActionResult puntuarSubCriterio(int SubcriterioID,int institucionPostulanteID,string userID)
        {
            InstitucionPostulante ip = InstitucionPostulanteRepository.GetInstitucionPostulanteById(institucionPostulanteID);
            GuiaPostulantes guiapostulante = guiapostulantesRepository.GuiaPostulantes.FirstOrDefault(x => x.SubCriterioID == SubcriterioID && x.InstitucionPostulanteID == institucionPostulanteID);
            // The subcriterion's guide entry is passed separately so the partial can show the
            // example being scored.
            ViewBag.subcriterio = guiapostulante;
            EvaluadorPremio evaluador = EvaluadorPremioRepository.EvaluadoresPorPremio.FirstOrDefault(x => x.UsuarioID == userID);
            ApplicationUser user = UsuarioRepository.GetUsuariosById(userID);
            // NombreEvaluador joins first and last name with one space. For example, "Ana" and
            // "Ruiz" give "Ana Ruiz".
            GuiaPostulantePuntuacion puntuacion = new GuiaPostulantePuntuacion()
            {
                SubCriterioID = SubcriterioID,
                EquipoEvaluadorID = evaluador.EquipoEvaluadorID,
                EvaluadorID = evaluador.EvaluadorPremioID,
                NombreEvaluador = user.Nombre + " " + user.Apellido
            };
            return PartialView("_EditarCriterio",puntuacion);
        }

        /// <summary>
        /// Streams one evidence file inline after the access check below, or renders NoExiste with
        /// ViewBag.error when access fails or the file is missing.
        /// </summary>
        [HttpGet]
        public ActionResult VerEvidencia(int evidenciaID)
        {
            Evidencia evidencia = EvidenciaRepository.GetEvidenciaById(evidenciaID);
            InstitucionPostulante ip = InstitucionPostulanteRepository.GetInstitucionPostulanteById(evidencia.InstitucionPostulanteID);
            Organismo institucion = InstitucionPublicaRepository.GetInstitucionById(ip.InstitucionID);
            // RutaEvidencia is the relative name saved by EditarGuiaPostulante, so the file is
            // resolved under ~/Evidencias.
            string path = Server.MapPath("~/Evidencias/" + evidencia.RutaEvidencia);
            // la ven la institución postulante y los evaluadores de sus equipos, y solo archivos de la carpeta de evidencias
            ApplicationUser usuario = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
            // These are the teams the user belongs to, one per EvaluadorPremio row. A team grants
            // access when it is assigned to this applicant.
            List<int?> equipos = EvaluadorPremioRepository.EvaluadoresPorPremio.Where(x => x.UsuarioID == usuario.Id).Select(x => x.EquipoEvaluadorID).ToList();
            // GetFullPath resolves any ".." segments before the prefix test. The appended
            // separator makes a sibling folder whose name only begins with "Evidencias" fail the
            // test.
            if ((usuario.InstitucionPublicaID != ip.InstitucionID && !EquipoEvaluadorRepopsitory.EquipoEvaluador.Any(x => equipos.Contains(x.EquipoEvaluadorID) && x.InstitucionPostulanteID == ip.InstitucionPostulanteID))
                || !Path.GetFullPath(path).StartsWith(Server.MapPath("~/Evidencias") + Path.DirectorySeparatorChar))
            {
                ViewBag.error = true;
                return View("NoExiste");
            }
            if (System.IO.File.Exists(path))
            {
                string extension = System.IO.Path.GetExtension(path);
                string nombreArchivo = System.IO.Path.GetFileName(path);
                // The extension is lowercased once so that names like ".PNG" and ".JPG" still
                // match below.
                extension = extension.ToLower();
                // Only .jpg and .png are sent as images. Every other extension, including .jpeg,
                // is sent as application/pdf.
                if (extension.ToLower() == ".jpg" || extension.ToLower() == ".png")
                {
                    // Inline disposition asks the browser to display the file rather than download
                    // it. The name shown is the stored name, not the original upload name.
                    Response.AddHeader("Content-Disposition", "inline; filename=" + nombreArchivo);
                    return File(path, extension == ".png" ? "image/png" : "image/jpeg");
                }
                else
                {
                    Response.AddHeader("Content-Disposition", "inline; filename=" + nombreArchivo);
                    return File(path, "application/pdf");
                }
            }
            else
            {
                ViewBag.error = true;
                return View("NoExiste");
            }
        }

        /// <summary>
        /// Streams the applicant's memoria PDF when a row exists, is not marked "eliminado" and its
        /// file is on disk. In all other cases it renders NoExiste, and sets ViewBag.error only
        /// when the file is missing.
        /// </summary>
        public ActionResult VerMemoria(int InstitucionPostulanteID)
        {
            MemoriaGuiaPostulante memoria = MemoriaGuiaPostulanteRepository.GetMemoriaByPostulanteId(InstitucionPostulanteID);
            if (memoria != null && memoria.Estado != "eliminado")
            {
                string path = Server.MapPath("~/Memorias/" + memoria.RutaMemoria);
                if (System.IO.File.Exists(path))
                {
                    string nombreArchivo = System.IO.Path.GetFileName(path);
                    Response.AddHeader("Content-Disposition", "inline; filename=" + nombreArchivo);
                    return File(path, "application/pdf");
                }
                else
                {
                    ViewBag.error = true;
                }
            }
            return View("NoExiste");
        }

        #endregion
        #region EDITAR EJEMPLO
        /// <summary>
        /// Loads an entry for the edit form and fills the five dropdowns with its current
        /// selections. FechaCreada and FechaModificada show the current time, not stored values.
        /// </summary>
        public ViewResult EditarGuiaPostulante(int id)
        {
            GuiaPostulantes guiapostulante = guiapostulantesRepository.GuiaPostulantes.FirstOrDefault(p => p.GuiaPostulanteID == id);
            ViewBag.FechaCreada = DateTime.Now.ToString();
            ViewBag.FechaModificada = DateTime.Now.ToString();
            PoblarGuiasDropDownList(guiapostulante.GuiaID);
            PoblarPremioDropDownList(guiapostulante.PremioID);
            PoblarEjemploDropDownList(guiapostulante.EjemploID);
            PoblarEquipoPostulancionesDropDownList(guiapostulante.EquipoEvaluadorID);
            PoblarPremioPersonaDropDownList(guiapostulante.PremioPersonaID);
            return View(guiapostulante);
        }

        /// <summary>
        /// Lists the applicant's evidence, one per file name, for picking. EjemploID goes to
        /// ViewBag so the picker can pass it on to AsignarEvidencia.
        /// </summary>
        public ActionResult listasEvidencias(int EjemploID,int guiaPostulanteID)
        {
            GuiaPostulantes guiapostulante = guiapostulantesRepository.GuiaPostulantes.FirstOrDefault(x => x.GuiaPostulanteID == guiaPostulanteID);
            var evidencias = EvidenciaRepository.Evidencias.Where(x => x.InstitucionPostulanteID == guiapostulante.InstitucionPostulanteID).DistinctBy(x => x.NombreArchivo);
            ViewBag.EjemploID = EjemploID;
            return View("_ListaEvidencias",evidencias);
        }

        /// <summary>
        /// Links an existing evidence row to the applicant's guide entry for ejemploID by saving a
        /// copy of the row. The file itself is not duplicated, because the copy keeps the same
        /// RutaEvidencia. MVC writes the bool result as the response text.
        /// </summary>
        [HttpGet]
        public bool AsignarEvidencia(int evidenciaID, int guiaPostulanteID,int ejemploID)
        {
            Evidencia evidencia = EvidenciaRepository.GetEvidenciaById(evidenciaID);
            GuiaPostulantes guiapostulante = guiapostulantesRepository.GuiaPostulantes.FirstOrDefault(x => x.GuiaPostulanteID == guiaPostulanteID);

            // The target is the entry of the same applicant whose EjemploID matches. If none
            // exists, the method returns false.
            GuiaPostulantes guiaEjemplo = guiapostulantesRepository.GuiaPostulantes.FirstOrDefault(x => x.EjemploID == ejemploID && x.InstitucionPostulanteID == guiapostulante.InstitucionPostulanteID);

            if (guiaEjemplo != null && guiapostulante.GuiaPostulanteID != 0)
            {
                Evidencia guardarEvidencia = new Evidencia()
                {
                    Descripcion = evidencia.Descripcion,
                    EjemploID = ejemploID,
                    FechaAgregada = DateTime.Now,
                    GuiaPostulanteID = guiaEjemplo.GuiaPostulanteID,
                    InstitucionPostulanteID = guiapostulante.InstitucionPostulanteID,
                    NombreArchivo = evidencia.NombreArchivo,
                    NombreExtension = evidencia.NombreExtension,
                    RutaEvidencia = evidencia.RutaEvidencia,
                    UsuarioID = User.Identity.GetUserId(),
                    NumeroEvidencia = guiaPostulanteID
                };

                // A save failure is turned into false so the caller gets a plain result instead of
                // an error page.
                try
                {
                    EvidenciaRepository.GuardarEvidencia(guardarEvidencia, User.Identity.GetUserId());
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Saves uploaded PDF evidence, link evidence and the guide entry itself, then redirects.
        /// The destination depends on vista and on which check fails.
        /// </summary>
        [HttpPost]
        public ActionResult EditarGuiaPostulante(GuiaPostulantes guiapostulante, List<HttpPostedFileBase> EvidenciaDocumento, List<string> EvidenciaEnlace,List<int> tipoDocumento,string criterioSeleccionado,string vista)
        {
            // This is the upload size limit in bytes, taken from appSettings. A missing key
            // converts to 0, and then no file can pass the size check.
            int size = Convert.ToInt32(ConfigurationManager.AppSettings["evidenciasToBytes"]);

            if (ModelState.IsValid)
            {
                string path = string.Empty;
                InstitucionPostulante ip = InstitucionPostulanteRepository.GetInstitucionPostulanteById(guiapostulante.InstitucionPostulanteID);
                Organismo entidad = InstitucionPublicaRepository.GetInstitucionById(ip.InstitucionID);
                // The timestamp is set before any early return, but it is only persisted when the
                // entry is saved at the end.
                guiapostulante.UltimaActualizacion = DateTime.Now;
                try
                {
                    if (EvidenciaDocumento != null)
                    {
                        foreach (HttpPostedFileBase file in EvidenciaDocumento)
                        {
                            Evidencia guardarEvidencia = new Evidencia();
                            if (file != null)
                            {
                                int tamano = file.ContentLength;
                                // A file must be non-empty and strictly below the limit. With a
                                // limit of 1000, a 1000-byte file is rejected and a 999-byte file
                                // is accepted.
                                if (file != null && tamano < size && tamano > 0)
                                {
                                    // The GUID prefix keeps stored names unique. For applicant 7
                                    // and entry 42, the file becomes "<guid>IP-7GP-42.pdf", and
                                    // only that name goes into RutaEvidencia.
                                    Guid guId = Guid.NewGuid();
                                    string extension = Path.GetExtension(file.FileName);
                                    guardarEvidencia.Descripcion = "Documento";
                                    guardarEvidencia.EjemploID = guiapostulante.EjemploID;
                                    guardarEvidencia.FechaAgregada = DateTime.Now;
                                    guardarEvidencia.UsuarioID = User.Identity.GetUserId();
                                    guardarEvidencia.NombreArchivo = file.FileName;
                                    guardarEvidencia.NombreExtension = Path.GetExtension(file.FileName);
                                    // The comparison ignores case, so ".pdf" and ".PDF" both pass.
                                    // The first non-PDF file stops the loop and redirects with
                                    // variableID 1 without saving the entry, while files processed
                                    // before it stay saved.
                                    if(extension.ToUpper() == ".PDF")
                                    {
                                        string serverFolder = Server.MapPath("~/Evidencias/");
                                        // CreateDirectory does nothing when the folder already
                                        // exists, so calling it for every file is harmless.
                                        System.IO.Directory.CreateDirectory(serverFolder);
                                        path = Path.Combine(serverFolder + guId + "IP-" + ip.InstitucionPostulanteID.ToString() + "GP-" + guiapostulante.GuiaPostulanteID.ToString() + ".pdf");
                                        guardarEvidencia.GuiaPostulanteID = guiapostulante.GuiaPostulanteID;
                                        guardarEvidencia.RutaEvidencia = guId + "IP-" + ip.InstitucionPostulanteID.ToString() + "GP-" + guiapostulante.GuiaPostulanteID.ToString() + ".pdf";
                                        guardarEvidencia.InstitucionPostulanteID = guiapostulante.InstitucionPostulanteID;
                                        // The file is written before its row is saved, so the row
                                        // points to a file already on disk.
                                        file.SaveAs(path);
                                        EvidenciaRepository.GuardarEvidencia(guardarEvidencia, User.Identity.GetUserId());
                                    }
                                    else
                                    {
                                        return RedirectToAction("Index",new { InstitucionPostulanteID = guiapostulante.InstitucionPostulanteID,criterioSelecionado = criterioSeleccionado,variableID = 1});
                                    }
                                }
                                else
                                {
                                    // An empty or oversized file redirects to EditarEjemplo with a
                                    // warning only when vista is set. Otherwise it is skipped and
                                    // the loop continues.
                                    if (!string.IsNullOrEmpty(vista))
                                    {
                                        return RedirectToAction("EditarEjemplo", new { guiaPostulanteID = guiapostulante.GuiaPostulanteID, mensaje = "Documento Inválido", texto = "El documento que intenta cargar es muy grande, intente cargar uno más pequeño o suministre una dirección URL o Enlace para poder ver esta evidencia", tipo = "warning" });
                                    }
                                }
                            }
                        }
                    }
                }
                catch (DataException)
                {
                    ModelState.AddModelError("", "El tipo de imagen seleccionado no es permitigo, por favor seleccione un tipo de imagen: JPG O PNG");
                    // Code 3 makes Index set ViewBag.error.
                    return RedirectToAction("Index", new { InstitucionPostulanteID = guiapostulante.InstitucionPostulanteID, criterioSelecionado = criterioSeleccionado, variableID = 3 });
                }
                //Enlaces / Url
                if (EvidenciaEnlace != null)
                {
                    Evidencia guardarEvidencia = new Evidencia();
                    // The index advances for every entry, including empty ones, so
                    // EvidenciaEnlace[index] always equals enlace.
                    int index = 0;
                    foreach (string enlace in EvidenciaEnlace)
                    {
                        if (!string.IsNullOrEmpty(enlace))
                        {
                            guardarEvidencia = new Evidencia();
                            guardarEvidencia.Descripcion = "Url";
                            guardarEvidencia.EjemploID = guiapostulante.EjemploID;
                            guardarEvidencia.InstitucionPostulanteID = guiapostulante.InstitucionPostulanteID;
                            guardarEvidencia.FechaAgregada = DateTime.Now;
                            // A link has no file, so the URL is stored both as the path and as the
                            // display name.
                            guardarEvidencia.RutaEvidencia = EvidenciaEnlace[index];
                            guardarEvidencia.NombreArchivo = EvidenciaEnlace[index];
                            guardarEvidencia.UsuarioID = User.Identity.GetUserId();
                            guardarEvidencia.GuiaPostulanteID = guiapostulante.GuiaPostulanteID;
                            EvidenciaRepository.GuardarEvidencia(guardarEvidencia, User.Identity.GetUserId());
                        }
                        index++;
                    }
                }
                // A non-empty vista means the form was posted from the EditarEjemplo page, so the
                // user goes back there with a success alert. Otherwise they go to GuiaInstitucion
                // with a TempData message.
                if (!string.IsNullOrEmpty(vista))
                {
                    guiapostulantesRepository.GuardarGuiaPostulante(guiapostulante, User.Identity.GetUserId());
                    return RedirectToAction("EditarEjemplo", new { guiaPostulanteID = guiapostulante.GuiaPostulanteID, criterioSeleccionado = criterioSeleccionado, mensaje = "Ejemplo Actualizado", texto = "", tipo ="success" });
                }
                guiapostulantesRepository.GuardarGuiaPostulante(guiapostulante, User.Identity.GetUserId());
                TempData["message"] = string.Format("El {0} ha sido actualizado correctamente", guiapostulante.GuiaPostulanteID);
                return RedirectToAction("GuiaInstitucion", new { InstitucionPostulanteID = guiapostulante.InstitucionPostulanteID });
            }
            else
            {
                //there is something wrong with the data values
                PoblarGuiasDropDownList(guiapostulante.GuiaID);
                PoblarPremioDropDownList(guiapostulante.PremioID);
                PoblarEjemploDropDownList(guiapostulante.EjemploID);
                PoblarEquipoPostulancionesDropDownList(guiapostulante.EquipoEvaluadorID);
                PoblarPremioPersonaDropDownList(guiapostulante.PremioPersonaID);
            }
            // Reached only when ModelState is invalid. The dropdowns have just been refilled so
            // the form can be shown again with the posted values.
            TempData["message"] = string.Format("Ha sucedido un inconveniente al intentar actualizar el Criterio");
            return View(guiapostulante);
        }
        #endregion
        #region CREAR EJEMPLO
        /// <summary>
        /// Opens the same EditarGuiaPostulante view with an empty entry and no dropdown
        /// preselection.
        /// </summary>
        public ViewResult CrearGuiaPostulante()
        {
            PoblarGuiasDropDownList();
            PoblarPremioDropDownList();
            PoblarEjemploDropDownList();
            PoblarEquipoPostulancionesDropDownList();
            PoblarPremioPersonaDropDownList();
            ViewBag.FechaCreada = DateTime.Now.ToString();
            ViewBag.FechaModificada = DateTime.Now.ToString();
            return View("EditarGuiaPostulante", new GuiaPostulantes());
        }

        #endregion

        /// <summary>
        /// Each Poblar helper lists only rows whose Estado is true and stores a SelectList in
        /// ViewBag under the model's property name, preselecting the given value when one is
        /// passed.
        /// </summary>
        private void PoblarGuiasDropDownList(object guiaSeleccionado = null)
        {
            var guiaQuery = from g in guiapostulantesRepository.Guia where g.Estado == true orderby g.Descripcion select g;
            ViewBag.GuiaID = new SelectList(guiaQuery, "GuiaID", "Descripcion", guiaSeleccionado);
        }

        private void PoblarPremioDropDownList(object premioSeleccionado = null)
        {
            var premioQuery = from p in guiapostulantesRepository.Premio where p.Estado == true orderby p.Descripcion select p;
            ViewBag.PremioID = new SelectList(premioQuery, "PremioID", "Descripcion", premioSeleccionado);
        }

        private void PoblarEjemploDropDownList(object ejemploSeleccionado = null)
        {
            var ejemploQuery = from p in guiapostulantesRepository.Ejemplos where p.Estado == true orderby p.Descripcion select p;
            ViewBag.EjemploID = new SelectList(ejemploQuery, "EjemploID", "Descripcion", ejemploSeleccionado);
        }

        /// <summary>
        /// Both text and value are the team id, and the ViewBag key is EquipoPostulancionesID
        /// rather than EquipoEvaluadorID.
        /// </summary>
        private void PoblarEquipoPostulancionesDropDownList(object EquipoEvaluadorSeleccionado = null)
        {
            var EquipoPostulancionesQuery = from p in guiapostulantesRepository.EquipoEvaluador where p.Estado == true orderby p.EquipoEvaluadorID select p;
            ViewBag.EquipoPostulancionesID = new SelectList(EquipoPostulancionesQuery, "EquipoEvaluadorID", "EquipoEvaluadorID", EquipoEvaluadorSeleccionado);
        }

        /// <summary>
        /// Options show the raw PremioPersonaID as both value and text, ordered by that id.
        /// </summary>
        private void PoblarPremioPersonaDropDownList(object premioPersonaSeleccionado = null)
        {
            IQueryable<PremioPersonas> premioPersonasQuery = from p in guiapostulantesRepository.PremioPersonas where p.Estado == true orderby p.PremioPersonaID select p;
            ViewBag.PremioPersonaID = new SelectList(premioPersonasQuery, "PremioPersonaID", "PremioPersonaID", premioPersonaSeleccionado);
        }
    }
}
