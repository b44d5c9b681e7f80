/*
 * An MVC controller that lists, edits, creates and deactivates detail rows of a guide, each
 * linking a guide to a criterion, subcriterion and example. Form actions load or build a
 * GuiaDetalle, then fill ViewBag select lists from the active rows (Estado true) of each lookup
 * table, sorted by Descripcion. Each list goes under a ViewBag key named after the matching ID
 * property. Successful saves and deactivations redirect to Index for the parent guide and carry a
 * TempData message. Cascading lookup actions return either partial views or JSON holding only the
 * subcriteria of one criterion, or the examples of one subcriterion.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.WebUI.Models;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.WebUI.Controllers
{
    /// <summary>
    /// Every action here, including the JSON lookups, requires an authenticated user.
    /// </summary>
    [Authorize]
    public class GuiaDetalleController : Controller
    {
        private IGuiaDetalleRepository guiaDetalleRepository;
        private IGuiaRepository guiaRepository;

        private const int defaultPageSize = 10;
        public int PageSize = 4;

        public GuiaDetalleController(IGuiaDetalleRepository guiaDetalleRepo, IGuiaRepository guiaRepo)
        {
            guiaRepository = guiaRepo;
            guiaDetalleRepository = guiaDetalleRepo;
        }


        public ViewResult Index(int guiaID)
        {
            var guiadetalle = guiaRepository.GuiaCompleta(guiaID);

            return View(guiadetalle);
        }

        public ViewResult EditarGuiaDetalle(int guiaDetalleID)
        {
            // FirstOrDefault yields null when no detail has this id, which routes to the NoExiste
            // view instead of failing.
            var guiadetalle = guiaDetalleRepository.GuiaDetalle.FirstOrDefault(p => p.GuiaDetalleID == guiaDetalleID);
            if (guiadetalle == null)
            {
                return View("NoExiste");
            }

            // Both dates are the server's current time at page load, as strings, not values read
            // from the entity.
            ViewBag.FechaCreada = DateTime.Now.ToString();
            ViewBag.FechaModificada = DateTime.Now.ToString();

            PoblarGuiasDropDownList(guiadetalle.GuiaID);
            PoblarCriteriosDropDownList(guiadetalle.CriterioID);
            // Subcriterion and example lists start empty here, unlike the POST path, which loads
            // every active row; the cascading lookup actions further down supply filtered options
            // by parent id.
            ViewBag.SubCriterioID = new SelectList("");
            ViewBag.EjemploID = new SelectList("");
            return View(guiadetalle);
        }

        [HttpPost]
        public ActionResult EditarGuiaDetalle(GuiaDetalle guiaDetalle)
        {
            if (ModelState.IsValid)
            {
                PoblarGuiasDropDownList(guiaDetalle.GuiaID);
                PoblarCriteriosDropDownList(guiaDetalle.CriterioID);
                PoblarSubCriteriosDropDownList(guiaDetalle.SubCriterioID);
                PoblarEjemplosDropDownList(guiaDetalle.EjemploID);

                // TempData survives the redirect, so the message is shown on the Index page of the
                // detail's parent guide.
                guiaDetalleRepository.GuardarGuiaDetalle(guiaDetalle);
                TempData["message"] = string.Format("El {0} ha sido actualizado correctamente", guiaDetalle.GuiaDetalleID);
                return RedirectToAction("Index", new { guiaID = guiaDetalle.GuiaID });
            }

            // The model was invalid, so all four lists are rebuilt with the submitted selections
            // to let the redisplayed form keep the user's choices.
            PoblarGuiasDropDownList(guiaDetalle.GuiaID);
            PoblarCriteriosDropDownList(guiaDetalle.CriterioID);
            PoblarSubCriteriosDropDownList(guiaDetalle.SubCriterioID);
            PoblarEjemplosDropDownList(guiaDetalle.EjemploID);

            TempData["message"] = string.Format("Ha sucedido un inconveniente al intentar actualizar el Criterio");
            return View(guiaDetalle);
        }

        public ViewResult CrearGuiaDetalle(int id)
        {
            PoblarGuiasDropDownList();
            PoblarCriteriosDropDownList();
            PoblarSubCriteriosDropDownList();
            PoblarEjemplosDropDownList();

            ViewBag.FechaCreada = DateTime.Now.ToString();
            ViewBag.FechaModificada = DateTime.Now.ToString();

            // Here id is the parent guide's id; it is the only value preset, and the editor view
            // is reused for creation.
            GuiaDetalle guiaDetalle = new GuiaDetalle {GuiaID = id};
            return View("EditarGuiaDetalle", guiaDetalle);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult InactivarGuiaDetalle (int guiadetalleID)
        {
            if (ModelState.IsValid)
            {
                guiaDetalleRepository.InactivarGuiaDetalle (guiadetalleID);
                TempData["message"] = string.Format("El Estado {0} ha sido actualizada correctamente", guiadetalleID);
            }
            else
            {
                TempData["message"] = string.Format("El Estado {0} no ha podido ser actualizada", guiadetalleID);
            }
            // First throws if no detail has this id; the lookup runs after the repository call, so
            // the redirect relies on the row still being found.
            return RedirectToAction("Index", new { guiaID = guiaDetalleRepository.GuiaDetalle.First(x => x.GuiaDetalleID == guiadetalleID).GuiaID });
        }

        /// <summary>
        /// The argument becomes the SelectList's selected value; null leaves nothing preselected.
        /// Guides are read through the detail repository, not guiaRepository.
        /// </summary>
        private void PoblarGuiasDropDownList(object guiaSeleccionado = null)
        {
            var guiaQuery = guiaDetalleRepository.Guia.Where(e => e.Estado == true).OrderBy(e => e.Descripcion);
            ViewBag.GuiaID = new SelectList(guiaQuery, "GuiaID", "Descripcion", guiaSeleccionado);
        }

        private void PoblarCriteriosDropDownList(object criterioSeleccionado = null)
        {
            var criterioQuery = guiaDetalleRepository.Criterios.Where(e => e.Estado == true).OrderBy(e => e.Descripcion);
            ViewBag.CriterioID = new SelectList(criterioQuery, "CriterioID", "Descripcion", criterioSeleccionado);
        }

        /// <summary>
        /// Returns a partial view, not JSON, and its options are not sorted, unlike
        /// GetSubCriterios.
        /// </summary>
        public ActionResult GetSubCriterio(int criterioid)
        {
            var lstsubcriterios = guiaDetalleRepository.SubCriterios
                            .Where(a => a.Estado == true)
                            .Where(a => a.CriterioID == criterioid).ToList();
            ViewBag.SubCriterioID = new SelectList(lstsubcriterios, "SubCriterioID", "Descripcion");
            return PartialView("MostrarSubCriterios");
        }

        public ActionResult GetEjemplos(int subcriterioid)
        {
            var lstejemplos = guiaDetalleRepository.Ejemplos
                        .Where(a => a.Estado == true)
                        .Where(a => a.SubCriterioID == subcriterioid).ToList();
            ViewBag.EjemploID = new SelectList(lstejemplos, "EjemploID", "Descripcion");
            return PartialView("MostrarEjemplos");
        }

        /// <summary>
        /// For example, criterioid 3 yields the active subcriteria whose CriterioID is 3, sorted by
        /// Descripcion, as anonymous objects; AllowGet is needed because MVC's Json refuses GET
        /// requests by default.
        /// </summary>
        public JsonResult GetSubCriterios(int criterioid)
        {
            var subcriterios = guiaDetalleRepository.SubCriterios
                                .Where(e => e.Estado == true)
                                .Where(e => e.CriterioID == criterioid)
                                .OrderBy(e => e.Descripcion)
                                .Select(e => new { e.SubCriterioID, e.Descripcion, e.CriterioID });

            return Json(subcriterios, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Lists every active subcriterion, whatever its criterion, so a saved selection is always
        /// among the options.
        /// </summary>
        private void PoblarSubCriteriosDropDownList(object subcriterioSeleccionado = null)
        {
            var subcriterioQuery = guiaDetalleRepository.SubCriterios.Where(e => e.Estado == true).OrderBy(e => e.Descripcion);
            ViewBag.SubCriterioID = new SelectList(subcriterioQuery, "SubCriterioID", "Descripcion", subcriterioSeleccionado);
        }

        /// <summary>
        /// Same pattern as GetSubCriterios, keyed on SubCriterioID and returning EjemploID,
        /// Descripcion and SubCriterioID per example.
        /// </summary>
        public JsonResult GetEjemploJson(int subcriterioid)
        {
            var ejemplos = guiaDetalleRepository.Ejemplos
                        .Where(e => e.Estado == true)
                        .Where(e => e.SubCriterioID == subcriterioid)
                        .OrderBy(e => e.Descripcion)
                        .Select(e => new { e.EjemploID, e.Descripcion, e.SubCriterioID });

            return Json(ejemplos, JsonRequestBehavior.AllowGet);
        }


        /// <summary>
        /// Like the subcriterion list, this includes every active example, not only those of the
        /// selected subcriterion.
        /// </summary>
        private void PoblarEjemplosDropDownList(object ejemploSeleccionado = null)
        {
            var ejemploQuery = guiaDetalleRepository.Ejemplos.Where(e => e.Estado == true).OrderBy(e => e.Descripcion);
            ViewBag.EjemploID = new SelectList(ejemploQuery, "EjemploID", "Descripcion", ejemploSeleccionado);
        }
    }
}
