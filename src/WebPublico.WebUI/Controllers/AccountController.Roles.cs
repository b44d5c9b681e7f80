/*
 * Lets a signed-in user take on an extra role for a prize (Premio) and switch which of their
 * assigned roles is active. The GET AgregarRol builds the form model from the user and two prize
 * lookups, and fills one of two dropdowns by prize type. The POST checks that the caller owns the
 * account and that the role is in RolesDeRegistro. It adds the Identity role if it is missing,
 * then creates the prize-specific record (evaluator, applicant, jury or secretary) unless one
 * already exists for that user and prize. CambiarRol renders the role picker, and CambiarRolPost
 * stores the chosen role as the user's active Role; every outcome is reported through route values
 * on Home/Index.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using Microsoft.Owin.Security;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security.Cookies;
using Ninject;
using WebPublico.WebUI.Models;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.WebUI.Models;

namespace WebPublico.WebUI.Controllers
{
    public partial class AccountController : Controller 
    {
        //
        // GET: /Account/AgregarRol
        public ActionResult AgregarRol(string id, string rolSeleccionado, int premioID, string mensaje = "", string texto = "", string tipo ="")
        {
            // The incoming mensaje, texto and tipo are copied into a Mensajes object so a message
            // passed along by an earlier redirect can be shown again through ViewBag.msj.
            Mensajes nuevoMensaje = new Mensajes();
            nuevoMensaje.mensaje = mensaje;
            nuevoMensaje.texto = texto;
            nuevoMensaje.tipo = tipo;

            // Only zero is rejected here. Any other id goes straight to GetPremioGetById, and the
            // premio.TipoPremio access further down relies on it returning a prize.
            if (premioID == 0)
            {
                nuevoMensaje.mensaje = "Premio No encontrado";
                nuevoMensaje.texto = "El premio ID: "+ premioID +" no existe";
                nuevoMensaje.tipo = "error";

                return RedirectToAction("Index", "Home", new { usuario = id, mensaje = nuevoMensaje.mensaje, tipo = nuevoMensaje.tipo, texto = nuevoMensaje.texto });
            }

            var user = UserManager.FindById(id);
            Premio premio = PremioRepository.GetPremioGetById(premioID);
            // This second lookup is the prize currently tied to the user, which the view shows as
            // PremioActual next to the requested one.
            Premio premioU = PremioRepository.GetPremioGetById(obtenerPremioIDDelUsuario(user));

            ViewBag.msj = nuevoMensaje;
            var model = new AgregarRolViewModel
            {
                Email = user.Email,
                NombreCompleto = user.Nombre +" "+ user.Apellido,
                RoleActual = user.Role,
                UsuarioID = user.Id,
                RoleSeleccionado = rolSeleccionado,
                Premio = premio
            };

            model.PremioActual = premioU == null ? null : premioU;
            // A prize whose type code is "PIMP" gets the internal participating unit dropdown;
            // every other prize type gets the full applicant-institution list.
            if (premio.TipoPremio.Siglas != "PIMP")
            {
                InstitucionPostulanteAllDropDownList();
            }
            else
            {
                UnidadInternaParticipanteDropDownList();
            }
            return View(model);
        }

        //
        // POST: /Account/AgregarRol
        [HttpPost]
        public async Task<ActionResult> AgregarRol(AgregarRolViewModel model)
        {
            // This stays empty until one of the success paths fills it; the error redirects build
            // their messages inline.
            Mensajes nuevoMensaje = new Mensajes();

            // solo el propio usuario, y solo un rol de los que se piden al registrarse
            if (model.UsuarioID != User.Identity.GetUserId() || !RolesDeRegistro.Contains(model.RoleSeleccionado))
                return RedirectToAction("Index", "Home", new { mensaje = "Permiso Denegado", texto = "No puede agregar ese rol a esa cuenta", tipo = "error" });

            // This splits the work in two. If the role is new, it is added and the profile fields
            // are saved. If the user already holds it, the code jumps to the else branch, which
            // only creates the missing per-prize records.
            if (!UserManager.GetRoles(model.UsuarioID).Contains(model.RoleSeleccionado))
            {
                IdentityResult result = await UserManager.AddToRoleAsync(model.UsuarioID, model.RoleSeleccionado);

            
                // On failure the code falls through to AddErrors. No profile or per-prize data is
                // written in that case.
                if (result.Succeeded)
                {
                    // The acceptance flags, the coordinator flag and the organization chosen in
                    // the form are saved only here, when the role is newly granted.
                    var editarUsuario = usuariosRepository.GetUsuariosById(model.UsuarioID);

                    try
                    {
                  
                        editarUsuario.PoliticaPrivacidad = model.PoliticaPrivacidad;
                        editarUsuario.IsCoordinador = model.IsCoordinador;
                        editarUsuario.PoliticaUso = model.PoliticaUso;
                        editarUsuario.InstitucionPublicaID = model.OrganismoID;

                        usuariosRepository.GuardarUsuarios(editarUsuario);
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged and rethrown, so the request fails while the
                        // Identity role added above stays assigned.
                        Console.WriteLine(ex);
                        throw;
                    }


                    // The match is a case-insensitive substring test, so any role name containing
                    // "EVALUADOR" takes this path.
                    if (model.RoleSeleccionado.ToUpper().Contains("EVALUADOR"))
                    {
                        // One evaluator row per user and prize: if a row already exists, nothing
                        // is inserted.
                        if (EvaluadorPremioRepository.EvaluadoresPorPremio.FirstOrDefault(x => x.UsuarioID == model.UsuarioID && x.PremioID == model.Premio.PremioID) == null)
                        {

                            try
                            {
                                // On a newly granted role the evaluator row starts with IsActive
                                // false. The already-assigned branch below inserts it with
                                // IsActive true.
                                EvaluadorPremio ev = new EvaluadorPremio
                                {
                                    PremioID = model.Premio.PremioID,
                                    UsuarioID = model.UsuarioID,
                                    IsActive = false

                                };
                                 // The acting user's id is passed along with the record.
                                 EvaluadorPremioRepository.GuardarEvaluadorPermio(ev, User.Identity.GetUserId());
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex);
                                throw;
                            }

                      
                        }

                    }

                    if (model.RoleSeleccionado.ToUpper().Contains("POSTULANTE"))
                    {
                        // The single & evaluates both comparisons. For bools the result equals &&
                        // and only skips short-circuiting.
                        if (PostulanteRepository.Postulantes.FirstOrDefault(x => x.UserID == model.UsuarioID & x.PremioID == model.Premio.PremioID) == null)
                        {

                            try
                            {

                                // IsCoordinador marks the applicant as manager for this prize.
                                Postulante postulanteInsert = new Postulante
                                {
                                    PremioID = model.Premio.PremioID,
                                    UserID = model.UsuarioID,
                                    IsActive = true,
                                    IsManager = model.IsCoordinador

                                };

                               PostulanteRepository.Guardar(postulanteInsert);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex);
                                throw;
                            }

                   
                        }

                    }

                    // "SECRETARIA-JURADO" also contains "JURADO". Without the second test, a
                    // secretary role would create a Jurado row here as well as a Secretaria row
                    // below.
                    if (model.RoleSeleccionado.ToUpper().Contains("JURADO") && !model.RoleSeleccionado.ToUpper().Contains("SECRETARIA-JURADO"))
                    {
                        if (JuradoRepository.Jurado.FirstOrDefault(x => x.UsuarioId == model.UsuarioID & x.PremioID == model.Premio.PremioID) == null)
                        {
                            // For jury members the coordinator flag is stored as Presidente.
                            Jurado JuradoInsert = new Jurado
                            {
                                PremioID = model.Premio.PremioID,
                                UsuarioId = model.UsuarioID,
                                Estado = true,
                                Presidente = model.IsCoordinador
                            };
                            JuradoRepository.GuardarJurado(JuradoInsert);
                        }
                    }

                    if (model.RoleSeleccionado.ToUpper().Contains("SECRETARIA-JURADO"))
                    {
                        // This is the same per-user, per-prize duplicate guard as above, here on
                        // the secretaries table.
                        if (SecretariaRepository.Secretarias.FirstOrDefault(x => x.UsuarioID == model.UsuarioID & x.PremioID == model.Premio.PremioID) == null)
                        {
                            Secretaria SecretariaInsert = new Secretaria
                            {
                                PremioID = model.Premio.PremioID,
                                UsuarioID = model.UsuarioID,
                                Estado = true
                            };
                            SecretariaRepository.GuardarSecretaria(SecretariaInsert);
                        }
                    }

                    nuevoMensaje.mensaje = "Rol Asignado";
                    nuevoMensaje.texto = "Rol asignado satisfactoriamente";
                    nuevoMensaje.tipo = "success";
                    // This path returns here, so the shared jury block further down never runs for
                    // a newly added role.
                    return RedirectToAction("Index", "Home", new { usuario = model.UsuarioID, rol = model.RoleSeleccionado, premioID = model.Premio.PremioID, mensaje = nuevoMensaje.mensaje, tipo = nuevoMensaje.tipo, texto = nuevoMensaje.texto });
                }
                AddErrors(result);
                // View() is returned without the model, so the form re-renders from ModelState and
                // the errors added by AddErrors.
                return View();
            }
            else
            {
                // The user already holds the role. The profile fields are not saved again; only
                // missing evaluator or applicant rows for this prize are created.
                if (model.RoleSeleccionado.ToUpper().Contains("EVALUADOR"))
                {
                    if (EvaluadorPremioRepository.EvaluadoresPorPremio.FirstOrDefault(x => x.UsuarioID == model.UsuarioID && x.PremioID == model.Premio.PremioID) == null)
                    {

                        try
                        {

                            // Unlike the newly granted path, the evaluator row is created active
                            // here.
                            EvaluadorPremio ev = new EvaluadorPremio
                            {
                                PremioID = model.Premio.PremioID,
                                UsuarioID = model.UsuarioID,
                                IsActive = true

                            };
                            EvaluadorPremioRepository.GuardarEvaluadorPermio(ev, User.Identity.GetUserId());
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex);
                            throw;
                        }

            
                    }

                }

                if (model.RoleSeleccionado.ToUpper().Contains("POSTULANTE"))
                {
                    if (PostulanteRepository.Postulantes.FirstOrDefault(x => x.UserID == model.UsuarioID & x.PremioID == model.Premio.PremioID) == null)
                    {

                        try
                        {

                            Postulante postulanteInsert = new Postulante
                            {
                                PremioID = model.Premio.PremioID,
                                UserID = model.UsuarioID,
                                IsActive = true,
                                IsManager = model.IsCoordinador

                            };

                           PostulanteRepository.Guardar(postulanteInsert);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex);
                            throw;
                        }

                  
                    }

                }
            }

            // This block is reached only from the already-assigned branch. It covers jury and
            // secretary, which that branch does not handle itself.
            if (model.RoleSeleccionado.ToUpper().Contains("JURADO"))
            {
                // The nesting decides which table receives the row. For example,
                // "SECRETARIA-JURADO" contains "JURADO" and so enters the outer if, but then goes
                // to Secretaria rather than Jurado.
                if (model.RoleSeleccionado.ToUpper().Contains("SECRETARIA-JURADO"))
                {
                    if (SecretariaRepository.Secretarias.FirstOrDefault(x => x.UsuarioID == model.UsuarioID & x.PremioID == model.Premio.PremioID) == null)
                    {
                        Secretaria SecretariaInsert = new Secretaria
                        {
                            PremioID = model.Premio.PremioID,
                            UsuarioID = model.UsuarioID,
                            Estado = true
                        };
                        SecretariaRepository.GuardarSecretaria(SecretariaInsert);
                    }
                }
                else
                {
                    if (JuradoRepository.Jurado.FirstOrDefault(x => x.UsuarioId == model.UsuarioID & x.PremioID == model.Premio.PremioID) == null)
                    {
                        Jurado JuradoInsert = new Jurado
                        {
                            PremioID = model.Premio.PremioID,
                            UsuarioId = model.UsuarioID,
                            Estado = true,
                            Presidente = model.IsCoordinador
                        };
                        JuradoRepository.GuardarJurado(JuradoInsert);
                    }
                }
            }

            nuevoMensaje.mensaje = "Rol Asignado";
            nuevoMensaje.texto = "Rol asignado satisfactoriamente";
            nuevoMensaje.tipo = "success";

            // The redirect carries the user, role, prize and message so Home/Index can show the
            // result.
            return RedirectToAction("Index", "Home", new { usuario = model.UsuarioID, rol = model.RoleSeleccionado, premioID = model.Premio.PremioID, mensaje = nuevoMensaje.mensaje, tipo = nuevoMensaje.tipo, texto = nuevoMensaje.texto });
        }


        
        
        // GET: Account/CambiarRol
        [ChildActionOnly]
        public ActionResult CambiarRol(string id, int? premioId)
        {
            // The partial lists only the roles Identity reports for the given id. CambiarRolPost
            // accepts only one of these same roles.
            ViewBag.roles = UserManager.GetRoles(id);

            CambiarRolViewModel link = new CambiarRolViewModel
            {
                UserId = id
            };
            // This is a child action, so it can only be rendered inside another view, never
            // requested directly.
            return PartialView("_CambiarRol", link);
        }

        // POST: Account/CambiarRolPost
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult CambiarRolPost(CambiarRolViewModel model)
        {
            // The user is loaded before the permission check. It is only used once the check has
            // passed.
            var usuario = UserManager.FindById(model.UserId);
            // The caller can change only their own account, and only to a role they already hold.
            // For example, a user holding roles A and B who posts role C is redirected with
            // "Permiso Denegado".
            if (model.UserId != User.Identity.GetUserId() || !UserManager.GetRoles(model.UserId).Contains(model.RoleToAssign))
                return RedirectToAction("Index", "Home", new { mensaje = "Permiso Denegado", texto = "Solo puede cambiar a un rol que tiene asignado", tipo = "error" });
            // Role holds the active role. It is a field on the user record and is separate from
            // the Identity role assignments, which are left unchanged.
            usuario.Role = model.RoleToAssign;
            try
            {
                usuariosRepository.GuardarUsuarios(usuario);

                return RedirectToAction("Index", "Home", new { mensaje = "Ahora tiene el rol de: "+ model.RoleToAssign, texto = "", tipo = "success"});
            }
            catch (Exception ex)
            {
                // Save errors are not rethrown. They are logged and the exception message is shown
                // to the user as an error notice.
                Console.WriteLine(ex);
                return RedirectToAction("Index", "Home", new { mensaje = "Ha ocurrido un error", texto = "Descripción: "+ ex.Message, tipo = "error" });
            }
        }
    }
}
