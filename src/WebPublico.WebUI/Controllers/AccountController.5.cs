using System.Web;
using System.Web.Mvc;
using Microsoft.Owin.Security;
using Microsoft.AspNet.Identity;
using Microsoft.Owin.Security.Cookies;
using Microsoft.AspNet.Identity.Owin;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Concrete;
using ProyectoCalidad.WebUI.Models;
using WebPublico.WebUI.Models;

namespace WebPublico.WebUI.Controllers
{
    public partial class AccountController : Controller
    {
    }
}
