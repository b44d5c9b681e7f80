/*
 * Handles the profile-edit form post, where the signed-in user updates their own account, may
 * upload a photo and, for external evaluators, PDF documents, and may request a role for the
 * current award. It loads the stored user, checks that it is the caller, saves accepted files
 * under a new GUID name, copies the posted fields onto the stored user, then branches on whether
 * the chosen role is new or already held before saving through the users repository. Each outcome,
 * success or error, ends in a redirect to Perfil that carries the user id, premioID and a
 * mensaje/tipo/texto triple for the page to show. ConfirmEmail separately validates an e-mail
 * confirmation token.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Concrete;
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.WebUI.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.IO;


namespace WebPublico.WebUI.Controllers
{
    public partial class AccountController : Controller
    {
        [Authorize]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EditUsuario(ApplicationUser usuario, HttpPostedFileBase imagen, HttpPostedFileBase curriculum, HttpPostedFileBase etico, int? premioID)
        {
            var cxt = new EFDbContext();
            // The award may be null when premioID is absent or unknown; it is only read inside the
            // role branches. In the EVALUADOR branch a null award throws on TipoPremioID, and the
            // outer catch turns that into an error redirect.
            Premio premioActual = PremioRepository.GetPremioGetById(premioID);
            // This manager sits on the fresh context and is used only for FindById; role reads and
            // writes below go through the UserManager property instead.
            var userManager = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(cxt));

            string mensaje, texto, tipo;

            // The posted model is only a source of values: every change is applied to this stored
            // instance, which is what gets saved.
            ApplicationUser user = userManager.FindById(usuario.Id);
            EvaluadorPremio evaluador = new EvaluadorPremio();
            string path1 = string.Empty;
            string cv = string.Empty;
            string name = "";
            string extension = "";

            // Ownership rule: a missing user, or a posted Id that differs from the signed-in
            // user's Id, stops the edit before any file is written.
            if (user == null || user.Id != User.Identity.GetUserId())
            {
                tipo = "error";
                mensaje = "Usuario no existe";
                texto = "El usuario que intenta buscar no exxiste o está desactivado";
                return RedirectToAction("Perfil", new { id = usuario.Id, premioID, mensaje, tipo, texto });
            }


            try
            {
                //Subo imagen
                if (imagen != null)
                {
                    var fileSize = imagen.ContentLength;
                    // Accepted sizes are 1 to 3,999,999 bytes; an empty or larger file falls to
                    // the else branch and redirects to Register.
                    if (imagen != null && fileSize < 4000000 && fileSize > 0)
                    {
                        var path = new FilePath
                        {
                            FileName = Path.GetFileName(imagen.FileName),
                            Extension = Path.GetExtension(imagen.FileName)
                        };
                        usuario.Files = new List<FilePath> { path };
                        Guid miGuid = Guid.NewGuid();
                        // The stored file name is a new GUID plus the original extension, so
                        // uploads with the same client file name never overwrite each other.
                        name = miGuid.ToString();
                        var pathImagenes = Server.MapPath("~/Usuarios/Imagenes");
                        // CreateDirectory does nothing when the folder already exists, so it is
                        // safe to call on every upload.
                        Directory.CreateDirectory(pathImagenes);
                        extension = System.IO.Path.GetExtension(imagen.FileName);
                        path1 = Path.Combine(pathImagenes, name + extension);

                        // ToUpper makes the check case-insensitive: "foto.Png" gives ".PNG" and is
                        // saved, while "foto.gif" redirects with the JPG/PNG error before anything
                        // is written to disk.
                        if (extension.ToUpper() == ".JPG" || extension.ToUpper() == ".JPEG" || extension.ToUpper() == ".PNG")
                        {
                            imagen.SaveAs(path1);
                            user.Imagen = name + extension;
                        }
                        else
                        {
                            return RedirectToAction("Perfil", new { id = usuario.Id, premioID, mensaje = "Archivo Inválido", texto = "El tipo de imagen permitido es JPG o PNG", tipo = "error" });
                        }
                    }
                    else
                    {
                        return RedirectToAction("Register", "Account");
                    }
                }
                else
                {
                    // With no upload, user.Imagen is left as stored, so an existing photo is kept.
                    path1 = Server.MapPath("~/Usuarios/Imagenes/Default.jpg");
                }
            }
            catch (DataException)
            {
                ModelState.AddModelError("", "El tipo de imagen seleccionado no es permitido, por favor seleccione un tipo de imagen: JPG O PNG");
            }

            // Role is matched by substring here and below, so a role string containing
            // "EVALUADOR-EXTERNO" also satisfies the later Contains("EVALUADOR") test.
            if (usuario.Role.Contains("EVALUADOR-EXTERNO"))
            {
                #region EVALUADOR-EXTERNO
                // Forcing Aspirante to true means the aspirant save-and-notify block further down
                // depends only on the posted Aspirante flag for these users.
                user.Aspirante = true;
                user.IsEmpleado = usuario.IsEmpleado;
                user.LugarTrabajo = usuario.LugarTrabajo;
                user.SectorTrabajo = usuario.SectorTrabajo;
                user.Cargo = usuario.Cargo;
                user.Extension = usuario.Extension;
                // EVALUADOR-EXTERNO tiene otro comporotamiento con el sistema

                if (curriculum != null)
                {
                    var fileSizehv = curriculum.ContentLength;
                    // Unlike the image check, this bound is inclusive: exactly 4,000,000 bytes is
                    // accepted.
                    if (fileSizehv <= 4000000 && fileSizehv > 0)
                    {
                        var path = new FilePath
                        {
                            FileName = Path.GetFileName(curriculum.FileName),
                            Extension = Path.GetExtension(curriculum.FileName)
                        };
                        usuario.Files = new List<FilePath> { path };
                        Guid miGuid = Guid.NewGuid();
                        name = miGuid.ToString();
                        var Pathv = Server.MapPath("~/Usuarios/Documentos/cv");
                        Directory.CreateDirectory(Pathv);
                        
                        extension = System.IO.Path.GetExtension(curriculum.FileName);
                        cv = Path.Combine(Pathv, name + extension);//Guardará en la ruta indicada

                        if (extension.ToUpper() == ".PDF")
                        {
                            curriculum.SaveAs(cv);
                            // Only the stored file name goes on the user; the folder is rebuilt
                            // from ~/Usuarios/Documentos/cv when needed.
                            user.cv = name + extension;
                        }
                        else
                        {
                            var msg2 = new Mensajes
                            {
                                mensaje = "Archivo Inválido",
                                tipo = "error",
                                texto = "El tipo de documento permitido es .pdf"
                            };
                            // The dropdown is filled before redirecting; the redirect still
                            // returns the caller to Perfil with the message.
                            RoleEvaluadorDropDownList(usuario.Role);
                            return RedirectToAction("Perfil", new { id = usuario.Id, premioID, mensaje = msg2.mensaje, texto = msg2.texto, tipo = msg2.tipo });
                        }
                    }
                    else
                    {
                        var msg3 = new Mensajes
                        {
                            mensaje = "Archivo Inválido",
                            tipo = "error",
                            texto = "El archivo debe ser de 5 MB o menos"
                        };
                        RoleEvaluadorDropDownList(usuario.Role);
                        return RedirectToAction("Perfil", new { id = usuario.Id, premioID, mensaje = msg3.mensaje, texto = msg3.texto, tipo = msg3.tipo });
                    }
                }
                if (etico != null)
                {
                    var fileSizehv = etico.ContentLength;
                    if (fileSizehv <= 4000000 && fileSizehv > 0)
                    {
                        var path = new FilePath
                        {
                            FileName = Path.GetFileName(etico.FileName),
                            Extension = Path.GetExtension(etico.FileName)
                        };
                        usuario.Files = new List<FilePath> { path };
                        Guid miGuid = Guid.NewGuid();
                        name = miGuid.ToString();
                        // The ethics document goes to the same cv folder as the curriculum; its
                        // GUID name is unique, so the two cannot collide.
                        var Pathv = Server.MapPath("~/Usuarios/Documentos/cv");
                        Directory.CreateDirectory(Pathv);
                        
                        extension = System.IO.Path.GetExtension(etico.FileName);
                        cv = Path.Combine(Pathv, name + extension);//Guardará en la ruta indicada

                        if (extension.ToUpper() == ".PDF")
                        {
                            etico.SaveAs(cv);
                            // The name is kept on the EvaluadorPremio object, which is only
                            // persisted when the EVALUADOR branch below calls
                            // GuardarEvaluadorPermio.
                            evaluador.compromiso = name + extension;
                        }
                        else
                        {
                            var msg4 = new Mensajes
                            {
                                mensaje = "Archivo Inválido",
                                tipo = "error",
                                texto = "El tipo de documento permitido es .pdf"
                            };
                            RoleEvaluadorDropDownList(usuario.Role);
                            return RedirectToAction("Perfil", new { id = usuario.Id, premioID, mensaje = msg4.mensaje, texto = msg4.texto, tipo = msg4.tipo });
                        }
                    }
                    else
                    {
                        var msg5 = new Mensajes
                        {
                            mensaje = "Archivo Inválido",
                            tipo = "error",
                            texto = "El archivo debe ser de 5 MB o menos"
                        };
                        RoleEvaluadorDropDownList(usuario.Role);
                        return RedirectToAction("Perfil", new { id = usuario.Id, premioID, mensaje = msg5.mensaje, texto = msg5.texto, tipo = msg5.tipo });
                    }
                }
                #endregion
            }
            // Actualización de datos
            user.Email = usuario.Email;
            user.Nombre = usuario.Nombre;
            user.Apellido = usuario.Apellido;
            user.NumeroDocumentoIdentidad = usuario.NumeroDocumentoIdentidad;
            user.Telefono = usuario.Telefono;
            user.TelefonoSecundario = usuario.TelefonoSecundario;
            // UserName is set from the posted Email, so the login name always follows the e-mail
            // address.
            user.UserName = usuario.Email;
            user.IsCoordinador = usuario.IsCoordinador;

            //Asigna fecha de cración en caso de no existir
            if (usuario.FechaCreacion != null)
            {
                // A posted creation date is kept as sent; only a null one is replaced with the
                // current time, while FechaModificacion is stamped on every save.
                user.FechaCreacion = usuario.FechaCreacion;
            }
            else
            {
                user.FechaCreacion = DateTime.Now;
            }

            user.FechaModificacion = DateTime.Now;
            try
            {
                // This is a snapshot of the roles held before this request; a role added below is
                // not in it, so the "new role" and "existing role" blocks never both run for the
                // same request.
                var roles = UserManager.GetRoles(user.Id);
                ViewBag.roles = roles;
                if (roles != null)
                {
                    // List Contains is an exact match, unlike the substring tests on usuario.Role
                    // inside this block.
                    if (!roles.Contains(usuario.Role))
                    {
                        #region POSTULANTE
                        if (usuario.Role.Contains("POSTULANTE"))
                        {
                            ViewBag.roles = roles;
                            RolePostulanteDropDownList(1);

                            // Both 0 and null count as "no institution"; a postulant must pick one
                            // before the role is granted.
                            if (usuario.InstitucionPublicaID == 0 || usuario.InstitucionPublicaID == null)
                            {
                                tipo = "error";
                                mensaje = "Institución Pública No Seleccionada";
                                texto = "Es necesario estar vinculado a la Institución Pública a la que pertenece";
                                return RedirectToAction("Perfil", new { id = user.Id, premioID, mensaje, tipo, texto });
                            }

                            // Counts active stored users already linked to the institution, the
                            // current user included if already linked and active. With 2 the
                            // request goes on; with 3 it is refused as a full team.
                            var inst = usuariosRepository.Usuarios.Where(x => x.InstitucionPublicaID == usuario.InstitucionPublicaID && x.IsActive == true).ToList().Count;
                            if (inst >= 3)
                            {
                                tipo = "warning";
                                mensaje = "Equipo Completo!";
                                texto = "Lo sentimos, esta institución tiene su equipo completo";
                                return RedirectToAction("Perfil", new { id = user.Id, premioID, mensaje, tipo, texto });
                            }

                            user.InstitucionPublicaID = usuario.InstitucionPublicaID;
                            try
                            {
                                // The role is granted before the user record is saved; if this
                                // throws, nothing below in the block runs and the exception text
                                // is shown.
                                UserManager.AddToRole(user.Id, usuario.Role);
                            }
                            catch (Exception ex)
                            {
                                tipo = "error";
                                mensaje = "Operación Inválida";
                                texto = "No se pudo agregar el nuevo rol. Mas detalle: " + ex.Message;
                                return RedirectToAction("Perfil", new { id = user.Id, premioID, mensaje, tipo, texto });
                            }
                        }
                        #endregion
                        #region EVALUADOR
                        if (usuario.Role.Contains("EVALUADOR"))
                        {
                            // Setting Aspirante here routes the save through the aspirant path
                            // further down.
                            user.Aspirante = true; // Para que al guardar utilice la rutina de aspitantes
                            evaluador.UsuarioID = user.Id;
                            // The link stores the award's TipoPremioID, not premioID, and starts
                            // inactive.
                            evaluador.PremioID = premioActual.TipoPremioID;
                            evaluador.IsActive = false;
                            try
                            {
                                EvaluadorPremioRepository.GuardarEvaluadorPermio(evaluador, User.Identity.GetUserId());
                                NuevoAspiranteEvaluador(user, premioActual);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex);
                                // The rethrow is caught by the outer catch, which redirects to
                                // Perfil with the exception message.
                                throw;
                            }
                            // This overload also receives the requested role string, after the
                            // two-argument call inside the try.
                            NuevoAspiranteEvaluador(user, premioActual, usuario.Role);
                            RoleEvaluadorDropDownList(null);
                        }

                        #endregion
                        #region JURADO
                        if (usuario.Role.Contains("JURADO"))
                        {
                            user.IsJurado = true;
                            // Marks the stored user as a jury member before notifying and saving;
                            // no role is added through UserManager in this branch.
                            NuevoAspiranteJurado(user, premioActual);
                            RoleJuradoDropDownList(null);
                        }
                        // One save covers all role branches; it runs even when the role matched
                        // none of them.
                        usuariosRepository.GuardarUsuarios(user);
                        #endregion
                    }
                    #region Si existen los roles
                    if (roles.Contains(usuario.Role) == true)
                    {
                        // The role is already held, so only the field changes are saved.
                        usuariosRepository.GuardarUsuarios(user);
                        #region Mensajes según roles
                        // With several roles only the role list is exposed; with one, the dropdown
                        // matching the posted role is filled.
                        if (roles.ToList().Count > 1)
                        {
                            ViewBag.roles = roles;
                        }
                        else
                        {
                            #region RolePostulanteDropDownList(1);
                            if (usuario.Role.Contains("POSTULANTE"))
                            {
                                RolePostulanteDropDownList(1);
                            }
                            if (usuario.Role.Contains("EVALUADOR"))
                            {
                                RoleEvaluadorDropDownList(null);
                            }
                            if (usuario.Role.Contains("JURADO"))
                            {
                                RoleJuradoDropDownList(null);
                            }
                            #endregion
                        }
                        #endregion
                    }
                    #endregion
                    #region Envío de correos para usuario registrados como asprantes
                    //Si los usuarios tienen rol aspirante
                    //fue aspirante en su momento
                    if (user.Aspirante == true && usuario.Aspirante == true)
                    {
                        // Runs only when both the stored and the posted Aspirante flags are true;
                        // the user is saved again and ActualizacionDatosAspirantes is called with
                        // the current award.
                        usuariosRepository.GuardarUsuarios(user);
                        ActualizacionDatosAspirantes(user, premioActual);
                        #region Mensajes según roles
                        if (roles.ToList().Count > 1)
                        {
                            ViewBag.roles = roles;
                        }
                        else
                        {
                            #region RolePostulanteDropDownList(null);
                            if (usuario.Role.Contains("POSTULANTE"))
                            {
                                RolePostulanteDropDownList(1);
                            }
                            if (usuario.Role.Contains("EVALUADOR"))
                            {
                                RoleEvaluadorDropDownList(null);
                            }
                            if (usuario.Role.Contains("JURADO"))
                            {
                                RoleJuradoDropDownList(null);
                            }
                            #endregion
                        }
                        #endregion
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Any failure in the role or save steps lands here, including errors rethrown from
                // the evaluator branch; the message is put both in TempData and in the redirect
                // values.
                TempData["mensaje"] = "error";
                TempData["texto"] = "Hubo un error: " + ex.Message;
                return RedirectToAction("Perfil", new { id = usuario.Id, premioID, mensaje = "Hubo un error: " + ex.Message, texto = "Operación Inválida", tipo = "error" });
            }
            // Reached only when no branch returned early.
            tipo = "success";
            mensaje = "Actualización exitosa";
            texto = "Usuario y rol Actualizados correctamente";
            return RedirectToAction("Perfil", new { id = user.Id, premioID, mensaje, tipo, texto });
        }
        [AllowAnonymous]
        public async Task<ActionResult> ConfirmEmail(string userId, string code)
        {
            // Both the user id and the token are required; either missing shows the Error view
            // without calling Identity.
            if (userId == null || code == null)
            {
                return View("Error");
            }
            // Identity checks the token against the user and marks the e-mail as confirmed on
            // success; the view shown depends only on Succeeded.
            var result = await UserManager.ConfirmEmailAsync(userId, code);
            return View(result.Succeeded ? "ConfirmEmail" : "Error");
        }
    }
}
