/*
 * Lists, edits and navigates the guide entries (GuiaPostulantes) of an applicant institution, and
 * attaches, shows, copies and soft-deletes their evidence files and links. Every action reads and
 * writes through the injected repositories, stores uploads under ~/Evidencias and reads memorias
 * from ~/Memorias via Server.MapPath. Entry-to-entry navigation orders one applicant's entries by
 * criterion, subcriterion and example code, and the Siguiente/Anterior actions redirect back into
 * EditarEjemplo with the neighbouring ID. Outcomes reach the views through ViewBag flags,
 * TempData, and mensaje/texto/tipo or variableID values in redirect query strings, which Index and
 * EditarEjemplo read back.
 */
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Concrete;
using ProyectoCalidad.WebUI.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using ProyectoCalidad.Domain.Entities;

using Microsoft.Ajax.Utilities;
using System.Net.Mail;
using System.Net.Mime;

namespace ProyectoCalidad.WebUI.Controllers
{
    /// <summary>
    /// Applied at class level, so every action requires a signed-in user except those marked
    /// [AllowAnonymous].
    /// </summary>
    [Authorize]
    public class GuiaPostulantesController : Controller
    {
        /// <summary>
        /// Set once in the constructor and not reassigned afterwards; every action works only
        /// through these repositories.
        /// </summary>
        IGuiaPostulantesRepository guiapostulantesRepository;
        IPremioRepository PremioRepository;
        IInstitucionPostulanteRepository InstitucionPostulanteRepository;
        IGuiaRepository GuiaRepository;
        IUsuariosRepository UsuarioRepository;
        IEvaluadorPremioRepository EvaluadorPremioRepository;
        IEquipoEvaluadorRepository EquipoEvaluadorRepopsitory;
        IMemoriaGuiaPostulanteRepository MemoriaGuiaPostulanteRepository;
        IEvidenciasRepository EvidenciaRepository;
        IInstitucionPublicaRepository InstitucionPublicaRepository;
        private const int defaultPageSize = 10;
        public int PageSize = 4;
        /* enums*/
        enum TipoDocumento { Documento, Imagen, Video, Url };

        /// <summary>
        /// All ten repositories arrive as parameters and are stored as given, so the controller
        /// cannot be built without each of them.
        /// </summary>
        public GuiaPostulantesController(IGuiaRepository GuiaRepo , IGuiaPostulantesRepository guiapostulantesRepo, IPremioRepository PremioRepo, IInstitucionPostulanteRepository InstitucionPostulanteRepo,
            IUsuariosRepository usuarioRepository, IEvaluadorPremioRepository evaluadorPremioRepository,IEquipoEvaluadorRepository equipoEvaluadorRepopsitory, IMemoriaGuiaPostulanteRepository memoriaGuiaPostulanteRepository,
            IEvidenciasRepository evidenciaRepository , IInstitucionPublicaRepository institucionPublicaRepository
            )
        {
            this.guiapostulantesRepository = guiapostulantesRepo;
            this.PremioRepository = PremioRepo;
            this.InstitucionPostulanteRepository = InstitucionPostulanteRepo;
            this.GuiaRepository = GuiaRepo;
            this.UsuarioRepository = usuarioRepository;
            this.EvaluadorPremioRepository = evaluadorPremioRepository;
            this.EquipoEvaluadorRepopsitory = equipoEvaluadorRepopsitory;
            this.MemoriaGuiaPostulanteRepository = memoriaGuiaPostulanteRepository;
            this.EvidenciaRepository = evidenciaRepository;
            this.InstitucionPublicaRepository = institucionPublicaRepository;
        }

        /// <summary>
        /// Picks one of two paths by the current user's role. Evaluator roles ignore the
        /// InstitucionPostulanteID argument and see the entries of the applicant their team is
        /// assigned to. Every other role sees the entries of the InstitucionPostulanteID passed in.
        /// Both paths turn variableID into view flags.
        /// </summary>
        [Authorize]
        public ViewResult Index(int? InstitucionPostulanteID, int? variableID, int? criterioId, string criterioSelecionado, int? subcriterioId, int? page, string Busqueda,string mensaje,string texto)
        {


            // The user record decides the branch below and is also handed to the view as
            // ViewBag.user.
            var user = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());


            // Exact, case-sensitive string comparison, so a role spelled differently falls into
            // the non-evaluator path.
            if(user.Role == "EVALUADOR-INTERNO" || user.Role == "EVALUADOR-EXTERNO" || user.Role == "COORDINADOR-EVALUADOR-EXTERNO")
            {
                // Follows the chain user → EvaluadorPremio → EquipoEvaluador →
                // InstitucionPostulante, using only the first match at each step. The empty-object
                // fallbacks let a missing link end in a null ip rather than a null dereference.
                var evaluador = EvaluadorPremioRepository.EvaluadoresPorPremio.FirstOrDefault(x => x.UsuarioID == user.Id) ?? new EvaluadorPremio();
                var equipo = EquipoEvaluadorRepopsitory.EquipoEvaluador.FirstOrDefault(x => x.EquipoEvaluadorID == evaluador.EquipoEvaluadorID) ?? new EquipoEvaluador();
                var ip = InstitucionPostulanteRepository.InstitucionPostulantes.FirstOrDefault(x => x.InstitucionPostulanteID == equipo.InstitucionPostulanteID);
                if (ip == null)
                    return View(new List<GuiaPostulantes>()); // evaluador aún sin premio ni equipo: ninguna guía que mostrar

                // ViewBag.memoria is set only when a memoria record exists. It is true when its
                // file is present under ~/Memorias and false otherwise. With no record it stays
                // unset.
                var memoria = MemoriaGuiaPostulanteRepository.GetMemoriaByPostulanteId(ip.InstitucionPostulanteID);

                if(memoria != null)
                {
                    
                    if (System.IO.File.Exists(Server.MapPath("~/Memorias/" + memoria.RutaMemoria)))
                         ViewBag.memoria = true;
                    else
                         ViewBag.memoria = false;
                }


               

                // Filtered by both premio and applicant and ordered by CriterioCodigo only. No
                // ToList is applied, so the query runs when the view enumerates it.
                var guiapostulante = guiapostulantesRepository.GuiaPostulantes.Where(x => x.PremioID == ip.PremioID && x.InstitucionPostulanteID == ip.InstitucionPostulanteID).OrderBy(x => x.CriterioCodigo);
               
                // variableID uses the TipoDocumento values: Imagen (1) sets documentoincorrecto,
                // Video (2) sets ejemploFull and Url (3) sets error, while Documento (0) sets
                // nothing. EditarGuiaPostulante redirects here with Imagen after a non-PDF upload
                // and with Url after a DataException.
                if (variableID == (int)TipoDocumento.Imagen)
                {
                    ViewBag.documentoincorrecto = true;
                }
                if (variableID == (int)TipoDocumento.Video)
                {
                    ViewBag.ejemploFull = true;
                }
                if (variableID == (int)TipoDocumento.Url)
                {
                    ViewBag.error = true;
                }

                ViewBag.user = user;

                
                return View(guiapostulante);
            }





            if (variableID == (int)TipoDocumento.Imagen)
            {
                ViewBag.documentoincorrecto = true;
            }
            if (variableID == (int)TipoDocumento.Video)
            {
                ViewBag.ejemploFull = true;
            }
            if (variableID == (int)TipoDocumento.Url)
            {
                ViewBag.error = true;
            }
            // Only in this branch does a missing variableID set all three flags to false
            // explicitly. A value of 0 leaves them unset.
            if (variableID == null)
            {

                ViewBag.documentoincorrecto = false;
                ViewBag.ejemploFull = false;
                ViewBag.error = false;

            }


            ViewBag.user = user;
            // The selected criterion passed in the query string is echoed back, so redirects from
            // EditarGuiaPostulante keep the same criterion open.
            ViewBag.CriterioSeleccionado = criterioSelecionado;

            // Materialised with ToList, unlike the evaluator branch, and ordered by CriterioCodigo
            // alone.
            var guiapostulantes = guiapostulantesRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == InstitucionPostulanteID).OrderBy(x => x.CriterioCodigo).ToList();
            return View(guiapostulantes);        

        }

        /// <summary>
        /// Runs the same per-applicant query as Index's non-evaluator path but renders the
        /// "Fortalezas" view.
        /// </summary>
        public ViewResult VerFortalezas(int? InstitucionPostulanteID)
        {

            var guiapostulantes = guiapostulantesRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == InstitucionPostulanteID).OrderBy(x => x.CriterioCodigo).ToList();

            return View("Fortalezas", guiapostulantes);

        }



        /// <summary>
        /// Resolves the applicant to get its PremioID, then shows that applicant's entries for that
        /// premio in the Index view. EditarGuiaPostulante redirects here after a save made outside
        /// the shared view.
        /// </summary>
        public ViewResult GuiaInstitucion(int InstitucionPostulanteID, int? id, int? criterioId, int? subcriterioId, int? page, string Busqueda,string criterioSeleccionado)
        {

            // GetInstitucionPostulanteById is expected to return a row; its PremioID feeds the
            // filter below.
            InstitucionPostulante ip = InstitucionPostulanteRepository.GetInstitucionPostulanteById(InstitucionPostulanteID);


            var guiapostulante = guiapostulantesRepository.GuiaPostulantes.Where(x => x.PremioID == ip.PremioID &&  x.InstitucionPostulanteID == InstitucionPostulanteID);


            ViewBag.criterioSeleccionado = criterioSeleccionado;

            

            return View("Index", guiapostulante);   

        }



       
        // GET: /GuiaPostulantes/EditarEjemplo
		public ActionResult EditarEjemplo(int? id,int guiaPostulanteID, string criterioSeleccionado, string mensaje, string texto, string tipo)
        {

            ProyectoCalidad.Domain.Entities.GuiaPostulantes ejemplo = new GuiaPostulantes();
            // Message fields are copied only when tipo is non-empty; otherwise the view gets a
            // Mensajes object with default fields through ViewBag.mensaje.
            Mensajes msg = new Mensajes();
            if (!string.IsNullOrEmpty(tipo))
            {
                msg.mensaje = mensaje;
                msg.texto = texto;
                msg.tipo = tipo;
            }

            
            // The null-conditional lets the neighbour search below run even for an unknown ID. The
            // missing entry is reported further down, after the flags are set.
            ejemplo = guiapostulantesRepository.GuiaPostulantes.FirstOrDefault(x=>x.GuiaPostulanteID==guiaPostulanteID);
            var institucionPostulanteID = ejemplo?.InstitucionPostulanteID;

            // Same ordering as SiguienteEjemplo and AnteriorEjemplo, so the siguiente/anterior
            // flags agree with where those actions actually move. Example: with ordered entries
            // [A, B, C] and current B, SkipWhile stops at B and Skip(1) yields C.
            var direcciones = guiapostulantesRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == institucionPostulanteID).OrderBy(x => x.CriterioCodigo).ThenBy(x => x.SubCriterioCodigo).ThenBy(x => x.EmeploCodigo).ToList();

            GuiaPostulantes siguiente = direcciones.SkipWhile(x => x.GuiaPostulanteID != guiaPostulanteID).Skip(1).FirstOrDefault();
			// List.Reverse works in place, so the same list now reads [C, B, A] and the identical
			// search yields A as the previous entry. For the first entry, A, it yields null and
			// ViewBag.anterior becomes false.
			direcciones.Reverse();
            GuiaPostulantes anterior = direcciones.SkipWhile(x => x.GuiaPostulanteID != guiaPostulanteID).Skip(1).FirstOrDefault();



            if (siguiente != null)
                		ViewBag.siguiente = true;
            else
                		ViewBag.siguiente = false;


            if (anterior != null)
                		ViewBag.anterior = true;
            else
               		ViewBag.anterior = false;




          

			// An unknown entry sends the user to Index with an error message carried in the query
			// string, which is the format EditarEjemplo itself reads.
			if (ejemplo == null)
			{

				var error = "error";
				var mensaje1 = "Hubo un error";
				var texto1 = "El ejemplo vinculado con el siguiente id no existe, ID:" + guiaPostulanteID.ToString();
				return RedirectToAction("Index", new { mensaje = mensaje1, texto = texto1, tipo = error });


			}
            var guiapostulante = guiapostulantesRepository.GuiaPostulantes.FirstOrDefault(x => x.GuiaPostulanteID == guiaPostulanteID);

            if (guiapostulante == null)
            {

                var error = "error";
                var mensaje1 = "Hubo un error";
                var texto1 = "La guía con el ID:" + guiaPostulanteID.ToString() + ", no existe";
                return RedirectToAction("Index", new { mensaje = mensaje1, texto = texto1, tipo = error });


            }


			// Live evidences of this entry only; rows marked "eliminado" by EliminarEvidencia are
			// left out.
			var evidencias = EvidenciaRepository.Evidencias.Where(x => x.GuiaPostulanteID == guiaPostulanteID && x.Estado != "eliminado").ToList();

            if (!evidencias.Any())
			{

				var error = "warning";
				var mensaje1 = "Advertencia";
				var texto1 = "La lista de evidencias vinculadas a la guia con el ID: " + guiaPostulanteID.ToString() +", no contieen elementos";
				RedirectToAction("Index", new { mensaje = mensaje1, texto = texto1, tipo = error });

			} 


            // Covers evidences from every entry of the same applicant whose Estado is null, newest
            // first. It feeds the list of files that can be reused.
            var evidenciaspostulante = EvidenciaRepository.Evidencias.Where(x => x.InstitucionPostulanteID == guiapostulante.InstitucionPostulanteID && x.Estado == null).OrderByDescending(x=>x.FechaAgregada);
			
			if (!evidenciaspostulante.Any())
			{

				var error = "warning";
				var mensaje1 = "Advertencia";
				var texto1 = "La lista de evidencias vinculadas a la guia con el ID: " + guiaPostulanteID.ToString() + ", no contieen elementos";
				RedirectToAction("Index", new { mensaje = mensaje1, texto = texto1, tipo = error });

			} 

            // One row per NombreArchivo. AsignarEvidencia copies NombreArchivo onto new rows, so a
            // file shared by several entries appears once.
            var listaEvidencias = evidenciaspostulante.DistinctBy(x => x.NombreArchivo);
			





			ViewBag.evidencias = evidencias;

			ViewBag.mensaje = msg;

            // Two lookups: the applicant row gives InstitucionID, which identifies the public
            // institution. Only the final result is checked for null.
            var ip = InstitucionPublicaRepository.GetInstitucionById(InstitucionPostulanteRepository.GetInstitucionPostulanteById(ejemplo.InstitucionPostulanteID).InstitucionID);


			if (ip == null)
			{

				var error = "error";
				var mensaje1 = "Hubo un error";
				var texto1 = "La Insitución con el ID:" + ejemplo.InstitucionPostulanteID.ToString() + ", no existe";
				return RedirectToAction("Index", new { mensaje = mensaje1, texto = texto1, tipo = error });


			}            
            
			ViewBag.ip = ip;


			ViewBag.listaEvidencias = listaEvidencias;

			ViewBag.criterioSeleccionado = criterioSeleccionado;

            return View("EditarEjemplo",ejemplo);

        }

		/// <summary>
		/// Rebuilds the ordered list used by EditarEjemplo and moves to the entry after the current
		/// one. The next entry's CriterioID becomes criterioSeleccionado, so the view opens that
		/// entry's criterion.
		/// </summary>
		[AllowAnonymous]
		public ActionResult SiguienteEjemplo(int guiaPostulanteID,int institucionPostulanteID, string criterioSelecionado)
		{


            var direcciones = guiapostulantesRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == institucionPostulanteID).OrderBy(x => x.CriterioCodigo).ThenBy(x => x.SubCriterioCodigo).ThenBy(x => x.EmeploCodigo).ToList();

	

			GuiaPostulantes siguiente = direcciones.SkipWhile(x => x.GuiaPostulanteID != guiaPostulanteID).Skip(1).FirstOrDefault();

			// Past the last entry, or for an ID not in the list, the user stays on the same entry
			// with the criterion they came with.
			if (siguiente == null)
			{

				return RedirectToAction("EditarEjemplo", new { guiaPostulanteID = guiaPostulanteID, criterioSeleccionado = criterioSelecionado});
			}



			return RedirectToAction("EditarEjemplo", new { guiaPostulanteID = siguiente.GuiaPostulanteID, criterioSeleccionado = siguiente.CriterioID.ToString()});
		}


		/// <summary>
		/// Mirror of SiguienteEjemplo. The list is reversed before the search, so the entry found
		/// here (still named siguiente) is the previous one in criterion/subcriterion/example
		/// order.
		/// </summary>
		[AllowAnonymous]
		public ActionResult AnteriorEjemplo(int guiaPostulanteID, int institucionPostulanteID, string criterioSelecionado)
		{


			var direcciones = guiapostulantesRepository.GuiaPostulantes.Where(x => x.InstitucionPostulanteID == institucionPostulanteID).OrderBy(x => x.CriterioCodigo).ThenBy(x => x.SubCriterioCodigo).ThenBy(x => x.EmeploCodigo).ToList();
			direcciones.Reverse();

			GuiaPostulantes siguiente = direcciones.SkipWhile(x => x.GuiaPostulanteID != guiaPostulanteID).Skip(1).FirstOrDefault();

			// Example: for ordered [A, B, C] and current A, the reversed list [C, B, A] has
			// nothing after A, so the redirect keeps A.
			if (siguiente == null)
			{

				return RedirectToAction("EditarEjemplo", new { guiaPostulanteID = guiaPostulanteID, criterioSeleccionado = criterioSelecionado });


			}


				return RedirectToAction("EditarEjemplo", new { guiaPostulanteID = siguiente.GuiaPostulanteID, criterioSeleccionado = siguiente.CriterioID.ToString() });
		}

		
		/// <summary>
		/// Soft-deletes one evidence and answers with a JSON Mensajes object whose tipo is
		/// "warning", "error" or "success". It must be posted with the anti-forgery token.
		/// </summary>
		[System.Web.Mvc.HttpPost]
		[ValidateAntiForgeryToken]
        public JsonResult EliminarEvidencia(int evidenciaID,int InstitucionPostulanteID,int? guiaPostulanteID)
        {


			// When an entry is named, the request is refused if that entry has exactly one live
			// evidence, so an example never ends with none. A null or non-positive
			// guiaPostulanteID skips this check.
			if (guiaPostulanteID !=null && guiaPostulanteID > 0)
			{

				var evidenciasParaBorrar = EvidenciaRepository.Evidencias.Where(x => x.GuiaPostulanteID == guiaPostulanteID && x.Estado != "eliminado").ToList();
				if (evidenciasParaBorrar.Count == 1)
				{


					Mensajes mensajes = new Mensajes
					{

						texto = "El ejemplo no puede quedarse sin evidencias",
						mensaje = "Proceso Inválido",
						tipo = "warning"

					};


					return Json(mensajes, JsonRequestBehavior.AllowGet);
				}
			}






			var evidencia = EvidenciaRepository.GetEvidenciaById(evidenciaID);
            InstitucionPostulante ip = InstitucionPostulanteRepository.GetInstitucionPostulanteById(evidencia.InstitucionPostulanteID);
			// Ownership rule: the signed-in user's InstitucionPublicaID must equal the
			// InstitucionID of the applicant that owns the evidence.
			if (ip.InstitucionID != UsuarioRepository.GetUsuariosById(User.Identity.GetUserId()).InstitucionPublicaID)
			{
				return Json(new Mensajes { texto = "Solo la institución postulante puede eliminar sus evidencias", mensaje = "Permiso Denegado", tipo = "error" });
			}
			
			// The row is kept and only marked "eliminado". The live-evidence queries in
			// EditarEjemplo and in the check above filter on that value. The timestamp and user
			// record who removed it.
			evidencia.Estado = "eliminado";
			evidencia.UltimaActualizacion = DateTime.Now;
			evidencia.UsuarioID = User.Identity.GetUserId();
			


			EvidenciaRepository.GuardarEvidencia(evidencia, User.Identity.GetUserId());

			Mensajes mensaje = new Mensajes
			{
				
				texto = "La evdencia fue eliminada",
				mensaje = "Proceso completo",
				tipo = "success"

			}; 


            return Json(mensaje, JsonRequestBehavior.AllowGet);
        }


        /// <summary>
        /// Prepares an unsaved GuiaPostulantePuntuacion for the _EditarCriterio partial. It is
        /// prefilled with the subcriterion, the evaluator's team and EvaluadorPremio ID, and the
        /// evaluator's full name. The evaluator is the one named by the userID argument, not the
        /// signed-in identity.
        /// </summary>
        public ActionResult puntuarSubCriterio(int SubcriterioID,int institucionPostulanteID,string userID) {


            InstitucionPostulante ip = InstitucionPostulanteRepository.GetInstitucionPostulanteById(institucionPostulanteID);

            // The first entry matching this subcriterion and applicant is handed to the partial
            // through ViewBag.subcriterio.
            var subcriterio = guiapostulantesRepository.GuiaPostulantes.FirstOrDefault(x => x.SubCriterioID == SubcriterioID && x.InstitucionPostulanteID == institucionPostulanteID);
            ViewBag.subcriterio = subcriterio; 
           
            var evaluadorpremio = EvaluadorPremioRepository.EvaluadoresPorPremio.FirstOrDefault(x => x.UsuarioID == userID);

            var user = UsuarioRepository.GetUsuariosById(userID);
			GuiaPostulantePuntuacion ep = new GuiaPostulantePuntuacion();
            ep.SubCriterioID = SubcriterioID;
            ep.EquipoEvaluadorID = evaluadorpremio.EquipoEvaluadorID;
            ep.EvaluadorID = evaluadorpremio.EvaluadorPremioID;
            ep.NombreEvaluador = user.Nombre + " " + user.Apellido;
            
            
            return PartialView("_EditarCriterio", ep);

        }


		/* Metodo para mostrar las evidencias */
		[System.Web.Mvc.HttpGet]
		public ActionResult VerEvidencia( int evidenciaID)
		{


			// Serves one evidence file inline. It is shown only to users of the applicant's own
			// institution or to members of an evaluator team assigned to that applicant, and only
			// when the file lies inside ~/Evidencias.
			var evidencia= EvidenciaRepository.GetEvidenciaById(evidenciaID);
            InstitucionPostulante ip = InstitucionPostulanteRepository.GetInstitucionPostulanteById(evidencia.InstitucionPostulanteID);
			Organismo org = InstitucionPublicaRepository.GetInstitucionById(ip.InstitucionID);

			// la ven la institución postulante y los evaluadores de sus equipos, y solo archivos de la carpeta de evidencias
			var usuario = UsuarioRepository.GetUsuariosById(User.Identity.GetUserId());
			// Team IDs are gathered into an in-memory list first, and the team query below checks
			// membership with Contains.
			var equipos = EvaluadorPremioRepository.EvaluadoresPorPremio.Where(x => x.UsuarioID == usuario.Id).Select(x => x.EquipoEvaluadorID).ToList();
			string path = Server.MapPath("~/Evidencias/"+evidencia.RutaEvidencia);
			// The second condition resolves the mapped path. A RutaEvidencia such as
			// "../Web.config" resolves outside the Evidencias folder, fails StartsWith on the
			// folder plus separator, and gets the NoExiste view.
			if ((usuario.InstitucionPublicaID != ip.InstitucionID && !EquipoEvaluadorRepopsitory.EquipoEvaluador.Any(x => equipos.Contains(x.EquipoEvaluadorID) && x.InstitucionPostulanteID == ip.InstitucionPostulanteID))
				|| !Path.GetFullPath(path).StartsWith(Server.MapPath("~/Evidencias") + Path.DirectorySeparatorChar))
			{
				ViewBag.error = true;
				return View("NoExiste");
			}
		



			// The extension is lower-cased, so ".PNG" and ".png" match alike. Anything other than
			// .jpg or .png is sent as application/pdf, the only format the upload path stores.
			if (System.IO.File.Exists(path))
			{


				//Obtenemos la extension 
				string extension = System.IO.Path.GetExtension(path);
				string NombreArchivo = Path.GetFileName(path);
				extension = extension.ToLower();
				if (extension.ToLower() == ".jpg" ||
					extension.ToLower() == ".png")

				{

					// "inline" asks the browser to display the file rather than download it, while
					// still suggesting the stored file name.
					Response.AddHeader("Content-Disposition", "inline; filename=" + NombreArchivo);
					return File(path, extension == ".png" ? "image/png" : "image/jpeg");



				}
				else
				{




					Response.AddHeader("Content-Disposition", "inline; filename=" + NombreArchivo);
					return File(path, "application/pdf");
				}


			}else
			{
				ViewBag.error = true;
				return View("NoExiste");
			}
		}

        /// <summary>
        /// Streams the applicant's memoria PDF from ~/Memorias. A missing record, a memoria marked
        /// "eliminado" or a missing file all end in NoExiste, and only the missing-file case sets
        /// ViewBag.error.
        /// </summary>
        public ActionResult VerMemoria(int InstitucionPostulanteID)
        {


            var memoria = MemoriaGuiaPostulanteRepository.GetMemoriaByPostulanteId(InstitucionPostulanteID);

            if(memoria != null)
            {

                if(memoria.Estado != "eliminado")
                {
                    string path = Server.MapPath("~/Memorias/" + memoria.RutaMemoria);

                    if (System.IO.File.Exists(path))
                    {


                        //Obtenemos la extension 
                        string extension = System.IO.Path.GetExtension(path);
                        string NombreArchivo = Path.GetFileName(path);
                        
                        Response.AddHeader("Content-Disposition", "inline; filename=" + NombreArchivo);
                        return File(path, "application/pdf");

                    }
                    else
                    {
                        ViewBag.error = true;
                        return View("NoExiste");
                    }

                }

            }


            return View("NoExiste");

        }




		/* Controller para ver la vista compartida   */
		public ViewResult EditarGuiaPostulante(int id)
        {
            // Fills every drop-down with the entry's current values preselected. FechaCreada and
            // FechaModificada show the current time, not dates stored on the entry.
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


		/* Metodo para mostrar la lista de evidencias */
		public ActionResult listasEvidencias(int EjemploID,int guiaPostulanteID)
		{

			// Collects one evidence per file name across all entries of the applicant and renders
			// them with the _ListaEvidencias view. EjemploID is passed through ViewBag for that
			// view.
			var guiapostulante = guiapostulantesRepository.GuiaPostulantes.FirstOrDefault(x => x.GuiaPostulanteID == guiaPostulanteID);
			var listaDistintasEvidencias = EvidenciaRepository.Evidencias.Where(x => x.InstitucionPostulanteID == guiapostulante.InstitucionPostulanteID).DistinctBy(x => x.NombreArchivo);
            


            // PARCHE : se puso para que la variable se ocupa en la vista 
            ViewBag.EjemploID = EjemploID;
			return View("_ListaEvidencias", listaDistintasEvidencias);
		}


		/* Asocia la vista a un nuevo ejemplo  */
		[System.Web.Mvc.HttpGet]

		public bool AsignarEvidencia(int evidenciaID,int guiaPostulanteID,int ejemploID)
		{

			// Copies an evidence onto the applicant's entry for ejemploID by adding a new row, not
			// by moving the old one. The bool result is written to the response as text by MVC,
			// "True" when the save succeeded.
			var evidencia = EvidenciaRepository.GetEvidenciaById(evidenciaID);


			var ejemploPorpostulante = guiapostulantesRepository.GuiaPostulantes.FirstOrDefault(x => x.GuiaPostulanteID == guiaPostulanteID);

			// The target entry must belong to the same applicant as the entry named by
			// guiaPostulanteID; only the first such entry is used.
			var ejemplo = guiapostulantesRepository.GuiaPostulantes.FirstOrDefault(x => x.EjemploID == ejemploID && x.InstitucionPostulanteID == ejemploPorpostulante.InstitucionPostulanteID);

			if (ejemplo != null && ejemploPorpostulante.GuiaPostulanteID != 0)
			{



				string nombreArchivo = System.IO.Path.GetFileNameWithoutExtension(evidencia.RutaEvidencia);

				// The copy reuses RutaEvidencia, so both rows point at the same stored file and no
				// file is duplicated on disk. NumeroEvidencia records the source entry's ID.
				Evidencia nuevaEvidencia = new Evidencia
				{

					Descripcion = evidencia.Descripcion,
					EjemploID = ejemploID,
					FechaAgregada = DateTime.Now,
					GuiaPostulanteID = ejemplo.GuiaPostulanteID,
					InstitucionPostulanteID = ejemploPorpostulante.InstitucionPostulanteID,
					NombreArchivo = evidencia.NombreArchivo,
					NombreExtension = evidencia.NombreExtension,
					RutaEvidencia = evidencia.RutaEvidencia,
					UsuarioID = User.Identity.GetUserId(),
                    NumeroEvidencia = guiaPostulanteID

				};

				// A failed save yields false instead of an error page, so the caller only learns
				// success or failure.
				try
				{
					EvidenciaRepository.GuardarEvidencia(nuevaEvidencia, User.Identity.GetUserId());

					return true;
				}
				catch (Exception)
				{

					return false;
				}


			}


			return false;



		}


		/* Metodo para editar el ejemplo de la guiapostulante  */
		[System.Web.Mvc.HttpPost]

		public ActionResult EditarGuiaPostulante(GuiaPostulantes guiapostulante, List<HttpPostedFileBase> EvidenciaDocumento,List<string> EvidenciaEnlace,
		List<int> tipoDocumento,string criterioSeleccionado, string vista)
		{


		
			// Saves uploaded PDFs and links as evidences, then saves the entry itself. The size
			// limit comes from the "evidenciasToBytes" app setting; if that key is absent,
			// Convert.ToInt32(null) gives 0 and every file fails the size test below.
			var size = Convert.ToInt32(ConfigurationManager.AppSettings["evidenciasToBytes"]);






			// An invalid model skips all saving and re-renders the form with the drop-downs
			// refilled.
			if (ModelState.IsValid)
			{

				String filePath = string.Empty;
				ProyectoCalidad.Domain.Entities.InstitucionPostulante ip = InstitucionPostulanteRepository.GetInstitucionPostulanteById(guiapostulante.InstitucionPostulanteID);

                var org = InstitucionPublicaRepository.GetInstitucionById(ip.InstitucionID);
				guiapostulante.UltimaActualizacion = DateTime.Now;



				// Only the file loop is covered. A DataException from it redirects to Index with
				// the Url code, which shows the error flag.
				try
				{
					if (EvidenciaDocumento != null)
					{
						foreach (HttpPostedFileBase file in EvidenciaDocumento)
						{

							Evidencia evidencia = new Evidencia();

							if (file != null)
							{

								int fileSize = file.ContentLength;

								// Accepts 1 to size−1 bytes, so a file of exactly size bytes
								// counts as too large. An empty or oversized file goes to the else
								// branch.
								if (file != null && fileSize < size && fileSize > 0)
								{

									


									// A GUID gives each stored file a unique name. The disk name
									// becomes GUID + "IP-" + applicant ID + "GP-" + entry ID +
									// ".pdf", for example "<guid>IP-7GP-42.pdf", while the user's
									// original name is kept in NombreArchivo for display.
									string fileName = System.Guid.NewGuid().ToString();

									//Obtenemos el tipo de archivo
									string extension = System.IO.Path.GetExtension(file.FileName);
									evidencia.Descripcion = "Documento";
									evidencia.EjemploID = guiapostulante.EjemploID;
									evidencia.FechaAgregada = DateTime.Now;
									evidencia.UsuarioID = User.Identity.GetUserId();
									evidencia.NombreArchivo = file.FileName;
									evidencia.NombreExtension = System.IO.Path.GetExtension(file.FileName);


									// The PDF check ignores case. Any other extension aborts the
									// whole post with the Imagen code, so files saved earlier in
									// the loop remain but the links and the entry edits are not
									// saved.
									if (extension.ToUpper() == ".PDF")
									{


										String dirPath = Server.MapPath("~/Evidencias/");
										System.IO.Directory.CreateDirectory(dirPath);
										filePath = Path.Combine(dirPath, fileName + "IP-" + ip.InstitucionPostulanteID.ToString() + "GP-" + guiapostulante.GuiaPostulanteID.ToString() + ".pdf");

										evidencia.GuiaPostulanteID = guiapostulante.GuiaPostulanteID;
										evidencia.RutaEvidencia = @fileName + "IP-" + ip.InstitucionPostulanteID.ToString() + "GP-" + guiapostulante.GuiaPostulanteID.ToString() + ".pdf";
										evidencia.InstitucionPostulanteID = guiapostulante.InstitucionPostulanteID;
										// Each accepted file is written to disk and recorded at
										// once, before the remaining files are checked.
										file.SaveAs(filePath);
										
                                        EvidenciaRepository.GuardarEvidencia(evidencia, User.Identity.GetUserId());
										continue;

									}
									else
									{
										return RedirectToAction("Index", new { InstitucionPostulanteID = guiapostulante.InstitucionPostulanteID, criterioSelecionado=criterioSeleccionado, variableID = (int)TipoDocumento.Imagen });
									}


								}
								else
								{

									/* Controlamos cuando viene de la vista compartida */
									if (!String.IsNullOrEmpty(vista))
									{
										// Coming from the shared view, a rejected size returns to
										// EditarEjemplo with a warning. Without vista the file is
										// skipped and the loop goes on.
										return RedirectToAction("EditarEjemplo", new { guiaPostulanteID = guiapostulante.GuiaPostulanteID, mensaje = "Documento Inválido", texto = "El documento que intenta cargar es muy grande, intente cargar uno más pequeño o suministre una dirección URL o Enlace para poder ver esta evidencia", tipo = "warning" });
										
									}

								}


							}

						}// for each 
					}



				}
				catch (DataException)
				{
					ModelState.AddModelError("", "El tipo de imagen seleccionado no es permitigo, por favor seleccione un tipo de imagen: JPG O PNG");
					return RedirectToAction("Index", new { InstitucionPostulanteID = guiapostulante.InstitucionPostulanteID, criterioSelecionado = criterioSeleccionado, variableID = (int)TipoDocumento.Url });
				}

                // One Url evidence per non-empty link. j counts every position, including skipped
                // blanks, so EvidenciaEnlace[j] is always the current link.
                if(EvidenciaEnlace != null)
                {
                    Evidencia evidencia = new Evidencia();

                    var j = 0;

                    foreach(string enlace in EvidenciaEnlace)
                    {

                        if (!string.IsNullOrEmpty(enlace))
                        {
                            evidencia = new Evidencia();
                            evidencia.Descripcion = "Url";
                            evidencia.EjemploID = guiapostulante.EjemploID;
                            evidencia.InstitucionPostulanteID = guiapostulante.InstitucionPostulanteID;
                            evidencia.FechaAgregada = DateTime.Now;
                            evidencia.RutaEvidencia = EvidenciaEnlace[j];
                            evidencia.NombreArchivo = EvidenciaEnlace[j];
                            evidencia.UsuarioID = User.Identity.GetUserId();
                            evidencia.GuiaPostulanteID = guiapostulante.GuiaPostulanteID;

                            EvidenciaRepository.GuardarEvidencia(evidencia, User.Identity.GetUserId());
                        }

                        j++;

                    }


                }








                // A non-empty vista marks a post from the shared EditarEjemplo view; it saves and
                // returns there with a success message. Otherwise the entry is saved and the user
                // goes to GuiaInstitucion with a TempData message. Evidences are stored before the
                // entry in both cases.
                if (!String.IsNullOrEmpty(vista))
                {


                    guiapostulantesRepository.GuardarGuiaPostulante(guiapostulante, User.Identity.GetUserId());

                    return RedirectToAction("EditarEjemplo", new { guiaPostulanteID = guiapostulante.GuiaPostulanteID, criterioSeleccionado = criterioSeleccionado, mensaje = "Ejemplo Actualizado", texto = "", tipo = "success" });
                    
                }




                guiapostulantesRepository.GuardarGuiaPostulante(guiapostulante, User.Identity.GetUserId());
                TempData["message"] = string.Format("El {0} ha sido actualizado correctamente", guiapostulante.GuiaPostulanteID);
                return RedirectToAction("GuiaInstitucion", new { InstitucionPostulanteID = guiapostulante.InstitucionPostulanteID });




            }

			
            // Reached only when model validation failed; the selections posted by the user are
            // preselected again.
            PoblarGuiasDropDownList(guiapostulante.GuiaID);
            PoblarPremioDropDownList(guiapostulante.PremioID);
            PoblarEjemploDropDownList(guiapostulante.EjemploID);
            PoblarEquipoPostulancionesDropDownList(guiapostulante.EquipoEvaluadorID);
            PoblarPremioPersonaDropDownList(guiapostulante.PremioPersonaID);
            TempData["message"] = string.Format("Ha sucedido un inconveniente al intentar actualizar el Criterio");

            return View(guiapostulante);
        }


       
        /// <summary>
        /// Reuses the EditarGuiaPostulante view with an empty entity and no preselected values.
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

        // Pobla el menú des
        private void PoblarGuiasDropDownList(object guiaSeleccionado = null)
        {
            // Each drop-down helper offers only rows whose Estado is true and stores a SelectList
            // in ViewBag under the key the view reads. The optional argument picks the preselected
            // value.
            var guiaQuery = from d in guiapostulantesRepository.Guia
                                     where d.Estado == true
                                     orderby d.Descripcion
                                     select d;
            ViewBag.GuiaID = new SelectList(guiaQuery, "GuiaID", "Descripcion", guiaSeleccionado);
        }

        // Pobla Menú des
        private void PoblarPremioDropDownList(object premioSeleccionado = null)
        {
            var premioQuery = from d in guiapostulantesRepository.Premio
                                      where d.Estado == true
                                      orderby d.Descripcion
                                      select d;
            ViewBag.PremioID = new SelectList(premioQuery, "PremioID", "Descripcion", premioSeleccionado);
        }

        // Pobla Menú des
        private void PoblarEjemploDropDownList(object ejemploSeleccionado = null)
        {
            var ejemploQuery = from d in guiapostulantesRepository.Ejemplos
                              where d.Estado == true
                              orderby d.Descripcion
                              select d;
            ViewBag.EjemploID = new SelectList(ejemploQuery, "EjemploID", "Descripcion", ejemploSeleccionado);
        }

        // Pobla Menú des
        private void PoblarEquipoPostulancionesDropDownList(object EquipoEvaluadorSeleccionado = null)
        {
            // Team options use EquipoEvaluadorID as both value and visible text, ordered by that
            // ID.
            var EquipoPostulacionesQuery = from d in guiapostulantesRepository.EquipoEvaluador
                                           where d.Estado == true
                                           orderby d.EquipoEvaluadorID
                                           select d;
            ViewBag.EquipoPostulancionesID = new SelectList(EquipoPostulacionesQuery, "EquipoEvaluadorID", "EquipoEvaluadorID", EquipoEvaluadorSeleccionado);
        }

        // Pobla Menú des
        private void PoblarPremioPersonaDropDownList(object premioPersonaSeleccionado = null)
        {
            // Same pattern as the team list: PremioPersonaID serves as both value and visible
            // text.
            var premioPersonaQuery = from d in guiapostulantesRepository.PremioPersonas
                                     where d.Estado == true
                                     orderby d.PremioPersonaID
                                     select d;
            ViewBag.PremioPersonaID = new SelectList(premioPersonaQuery, "PremioPersonaID", "PremioPersonaID", premioPersonaSeleccionado);
        }
    }
}
