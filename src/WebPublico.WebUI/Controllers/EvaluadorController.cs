/*
 * Serves the pages that list evaluators, show the awards linked to an evaluator, and create or
 * edit evaluator-award records. Four repositories arrive through the constructor: users come from
 * the user repository and records from the evaluator-award repository, while two dropdown helpers
 * fill ViewBag from the award and evaluator-team repositories. Creating and editing share the
 * EditarEvaluador view, so both GET actions and the invalid POST path call both dropdown helpers
 * before rendering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Net.Mail;
using System.Web.ModelBinding;
using ProyectoCalidad.Domain.Concrete;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.Models;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using ProyectoCalidad.WebUI.Models;
using System.Web.Security;
using Microsoft.AspNet.Identity;
using System.Data.OleDb;
using System.Data.Entity;

namespace ProyectoCalidad.WebUI.Controllers
{
    /// <summary>
    /// Applies to every action in the class, so anonymous requests are rejected before any
    /// repository is touched.
    /// </summary>
    [Authorize]
    public class EvaluadorController : Controller
    {

        private IUsuariosRepository UsuarioRepository;
        private IEvaluadorPremioRepository EvaluadorPremioRepository;
        private IPremioRepository PremioRepository;
        /// <summary>
        /// Holds the IEquipoEvaluadorRepository, which only EquipoEvaluadorDropDownList reads, to
        /// list active teams.
        /// </summary>
        private IEquipoEvaluadorRepository EquipoPostulanteRepository;


        // GET: Evaluador
        public EvaluadorController(IUsuariosRepository usuarioRepository, IEvaluadorPremioRepository evaluadorPremioRepository, IPremioRepository premioRepository, IEquipoEvaluadorRepository equipoPostulanteRepository) { UsuarioRepository = usuarioRepository; EvaluadorPremioRepository = evaluadorPremioRepository; PremioRepository = premioRepository; EquipoPostulanteRepository = equipoPostulanteRepository; }
        public ActionResult Index()
        {
            var evaluadores = EvaluadorPremioRepository.EvaluadoresPorPremio.ToList();
            return View(evaluadores);
        }
        public ActionResult EvaluadoresInternos()
        {
            // The role must equal this literal string exactly; users with any other role value are
            // left out.
            var usuario = UsuarioRepository.Usuarios.Where(x => x.Role == "EVALUADOR-INTERNO").ToList();
            return View(usuario);
        }
        public ActionResult EvaluadoresExternos()
        {
            var usuarios = UsuarioRepository.Usuarios.Where(x => x.Role == "EVALUADOR-EXTERNO").ToList();
            return View(usuarios);
        }
        public ActionResult PremioEvaluador(String UsuarioID)
        {
            var usuario = UsuarioRepository.GetUsuariosById(UsuarioID);
            var premioEvaluador = new List < ProyectoCalidad.Domain.Entities.Premio>();

            // A user that is not found gives a null role through ?., so an unknown ID falls to the
            // default branch and redirects to Inactivo, like any role other than the two evaluator
            // roles.
            switch (usuario?.Role)
            {

              case "EVALUADOR-INTERNO":

                    premioEvaluador = EvaluadorPremioRepository.EvaluadoresInternosPremio(UsuarioID);
                    this.Dispose();
                    break;

              case "EVALUADOR-EXTERNO":

                    premioEvaluador = EvaluadorPremioRepository.EvaluadoresExternosPremio(UsuarioID);
                    this.Dispose();
                    break;

            default: return RedirectToAction("Inactivo");
            }

            return View(premioEvaluador);
        }

        public ActionResult Inactivo()
        {
            return View();
        }

        public ActionResult CrearEvaluador(String UsuarioID)
        {
            var evaluadoPremio = new EvaluadorPremio();
            // The new record starts with only the user ID set; ViewBag.usuario is null when the ID
            // matches no user.
            evaluadoPremio.UsuarioID = UsuarioID;

            var usuario = UsuarioRepository.GetUsuariosById(UsuarioID);
           
            ViewBag.usuario = usuario;
           

            //lista prmiso
            PremiosActivosDropDownList();

            //lista equipo
            EquipoEvaluadorDropDownList();

            ViewBag.Title = "Registro de evaluador";

            // Names the edit view so that creating and editing use one form, here with a new,
            // unsaved record.
            return View("EditarEvaluador", evaluadoPremio);
        }
      
           
        
        public ActionResult EditarEvaluador(int eID )
        {
            
            ViewBag.Title = "Editar evaluador";
            var evaluadorPremio = EvaluadorPremioRepository.GetEvaluadorPremioById(eID);
            // An unknown eID redirects to the list instead of rendering an empty form.
            if (evaluadorPremio == null)
            {
                return RedirectToAction("Index");
            }
            PremiosActivosDropDownList(evaluadorPremio.PremioID);
             EquipoEvaluadorDropDownList(evaluadorPremio.EquipoEvaluadorID);

            return View(evaluadorPremio);
        }



        [Authorize]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EditarEvaluador(EvaluadorPremio evaluadorPremio)
        {
            // Set after model binding, so every record saved here is stored as inactive whatever
            // the form posted; ModelState was already built and is not affected.
            evaluadorPremio.IsActive = false;
            if (ModelState.IsValid)
            { 
                // The current user's identity ID is passed as the second argument.
                EvaluadorPremioRepository.GuardarEvaluadorPermio(evaluadorPremio,User.Identity.GetUserId());
            }
            else
            {

                // ViewBag does not survive between requests, so both dropdowns are rebuilt with
                // the posted selections before the form is shown again.
                PremiosActivosDropDownList(evaluadorPremio.PremioID);
                EquipoEvaluadorDropDownList(evaluadorPremio.EquipoEvaluadorID);
               
                return View(evaluadorPremio);
            }

            return RedirectToAction("Index","Home");
        }

        private void PremiosActivosDropDownList(object PremioSeleccionado = null)
        {


           
            var PremioQuery = from d in PremioRepository.Premio
                              
                                where d.Estado == true
                                orderby d.Descripcion
                                select d;
            // The query is not materialized here; the SelectList holds it, and it runs when the
            // list is enumerated. The value is PremioID, the text is Descripcion, and
            // PremioSeleccionado, when given, is preselected.
            ViewBag.PremioID = new SelectList(PremioQuery, "PremioID", "Descripcion", PremioSeleccionado);
        }
        private void EquipoEvaluadorDropDownList(object EquipoPostulacionSeleccionado = null)
        {




            var equipoEvaluador = from d in EquipoPostulanteRepository.EquipoEvaluador

                                  where d.Estado == true
                                  orderby d.EquipoEvaluadorID
                                  select d;
            // Value and text are both EquipoEvaluadorID, so each option shows the numeric ID;
            // views read this list under the ViewBag key EquipoPostulancionesID.
            ViewBag.EquipoPostulancionesID = new SelectList(equipoEvaluador, "EquipoEvaluadorID", "EquipoEvaluadorID", EquipoPostulacionSeleccionado);
        }
    }
}
