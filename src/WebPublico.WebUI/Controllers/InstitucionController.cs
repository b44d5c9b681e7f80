/*
 * Declares a controller whose actions all require a signed-in user through [Authorize]; it defines
 * no actions itself.
 */
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Concrete;
using ProyectoCalidad.WebUI.Models;
using ProyectoCalidad.Domain.Entities;

namespace WebPublico.WebUI.Controllers
{
    [Authorize]
    public class InstitucionController : Controller
    {
    }
}
