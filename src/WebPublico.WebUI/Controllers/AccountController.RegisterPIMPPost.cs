/*
 * Handles the public registration form post. It skips validation for fields this form does not
 * supply and rejects roles outside RolesDeRegistro. It stores an optional profile image and an
 * optional PDF résumé in folders named after the document number, then builds an ApplicationUser
 * and creates it through UserManager. On success the user gets the requested role, is signed in
 * and sent to Home; otherwise the role dropdowns are rebuilt and the form is shown again. Files
 * are written before the account is created, so they stay on disk if creation fails.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Threading.Tasks;
using System.Web.Security;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Collections.Generic;
using System.IO;
using Ninject;
using ProyectoCalidad.Domain.Entities;
using WebPublico.WebUI.Models;

namespace WebPublico.WebUI.Controllers
{
    [Authorize]
    public partial class AccountController : Controller
    {
        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> RegisterPIMP(RegisterViewModel model, HttpPostedFileBase imagen, HttpPostedFileBase curriculum)
        {
            // La imagen llega como archivo y los datos de trabajo son solo de evaluadores: esos no se validan aquí.
            foreach (var campo in new[] { "Imagen", "SectorTrabajo", "LugarTrabajo" }) ModelState.Remove(campo);
            // Adding this error makes ModelState.IsValid false, so a disallowed role skips all
            // file and account work and falls through to redisplay the form.
            if (!RolesDeRegistro.Contains(model.Role))
                ModelState.AddModelError("Role", "El rol " + model.Role + " no se puede solicitar al registrarse");

            if (ModelState.IsValid)
            {
                #region Imagen

                // Both paths stay empty when nothing usable is uploaded; the image path is later
                // replaced by the default picture, while the résumé path is stored empty.
                string imagenGuardar = string.Empty;
                string curriculumGuardar = string.Empty;

                try
                {
                    if (imagen != null)
                    {
                        int tamanio = imagen.ContentLength;
                        // The image must be 1 to 3,999,999 bytes; a zero-byte or 4,000,000-byte
                        // upload redirects back to the empty form.
                        if (imagen != null && tamanio < 4000000 && tamanio > 0)
                        {
                            FilePath file = new FilePath()
                            {
                                FileName = Path.GetFileName(imagen.FileName),
                                Extension = Path.GetExtension(imagen.FileName)
                            };
                            // Replaces any incoming Files list with just the image entry; the
                            // résumé branch appends to this list.
                            model.Files = new List<FilePath>
                            {
                                file
                            };
                            string gui = System.Guid.NewGuid().ToString();
                            string path = Server.MapPath("~/Usuarios/Imagenes/" + model.NumeroDocumentoIdentidad);
                            // The resolved folder must sit strictly inside Usuarios/Imagenes; a
                            // document number such as "../x" resolves to Usuarios/x, fails the
                            // prefix test and redirects without saving anything.
                            if (!Path.GetFullPath(path).StartsWith(Server.MapPath("~/Usuarios/Imagenes") + Path.DirectorySeparatorChar))
                                return RedirectToAction("RegisterPIMP", "Account");
                            Directory.CreateDirectory(path);
                            var extension = Path.GetExtension(imagen.FileName);
                            // The stored name is a fresh GUID plus the original extension, so
                            // repeated uploads never overwrite each other; the original name
                            // survives only in the FilePath entry.
                            imagenGuardar = Path.Combine(path, gui + extension);

                            // Extensions are compared in upper case, so ".Png" is accepted; any
                            // other type is not saved, yet its FilePath entry remains and the
                            // folder has already been created.
                            if (extension.ToUpper() == ".JPG" || extension.ToUpper() == ".JPEG" || extension.ToUpper() == ".PNG")
                            {
                                imagen.SaveAs(imagenGuardar);
                            }
                            else
                            {
                                imagenGuardar = Server.MapPath("~/Usuarios/Imagenes/Default.jpg");
                            }
                        }
                        else
                        {
                            return RedirectToAction("RegisterPIMP", "Account");
                        }
                    }
                    else
                    {
                        imagenGuardar = Server.MapPath("~/Usuarios/Imagenes/Default.jpg");
                    }

                    if (curriculum != null)
                    {
                        int tamanio2 = curriculum.ContentLength;
                        // Unlike the image check, exactly 4,000,000 bytes is accepted here.
                        if (curriculum != null && tamanio2 <= 4000000 && tamanio2 > 0)
                        {
                            FilePath file2 = new FilePath()
                            {
                                FileName = Path.GetFileName(curriculum.FileName),
                                Extension = Path.GetExtension(curriculum.FileName)
                            };
                            // Copies the existing list, or an empty one, and appends the résumé,
                            // so with both uploads Files holds the image entry first and the
                            // résumé second.
                            model.Files = new List<FilePath>(model.Files ?? new List<FilePath>())
                            {
                                file2
                            };
                            string guid = System.Guid.NewGuid().ToString();
                            string path = Server.MapPath("~/Usuarios/Documentos/cv/" + model.NumeroDocumentoIdentidad);
                            if (!Path.GetFullPath(path).StartsWith(Server.MapPath("~/Usuarios/Documentos/cv") + Path.DirectorySeparatorChar))
                                return RedirectToAction("RegisterPIMP", "Account");
                            Directory.CreateDirectory(path);
                            var extension = Path.GetExtension(curriculum.FileName);
                            curriculumGuardar = Path.Combine(path, guid + extension);
                            // A non-PDF résumé returns the RegisterPIMP view with the
                            // mensajeRegister flag and no model, leaving any image saved above on
                            // disk.
                            if (extension.ToUpper() == ".PDF")
                            {
                                curriculum.SaveAs(curriculumGuardar);
                            }
                            else
                            {
                                ViewBag.mensajeRegister = true;
                                return View("RegisterPIMP");
                            }
                        }
                        else
                        {
                            return RedirectToAction("RegisterPIMP", "Account");
                        }
                    }
                }
                catch (DataException)
                {
                    // Execution continues after this error because ModelState.IsValid is not
                    // checked again before creating the user.
                    ModelState.AddModelError(string.Empty, "El tipo de imagen seleccionado no es permitido, por favor seleccione un tipo de imagen: JPG O PNG");
                }
                #endregion


                // The email is used as both UserName and Email.
                var user = new ApplicationUser
                {
                    UserName = model.Email,
                    Cargo = model.Cargo,
                    Email = model.Email,
                    Nombre = model.Nombre,
                    Apellido = model.Apellido,
                    NumeroDocumentoIdentidad = model.NumeroDocumentoIdentidad,
                    Telefono = model.Telefono,
                    TelefonoSecundario = model.TelefonoSecundario,
                    Genero = model.Genero,
                    Estado = model.Estado,
                    Role = model.Role,
                    Files = model.Files,
                    InstitucionPublicaID = model.OrganismoID,
                    TipoCuenta = model.TipoCuenta,
                    PoliticaPrivacidad = model.PoliticaPrivacidad,
                    PoliticaUso = model.PoliticaUso,
                    Imagen = imagenGuardar,
                    CargoComiteID = model.CargoComiteID,
                    cv = curriculumGuardar,
                    IsCoordinador = model.IsCoordinador
                };
                // Only POSTULANTE and ADMIN accounts start active; every other role is created
                // inactive.
                if (user.Role == "POSTULANTE" | user.Role == "ADMIN")
                {
                    user.IsActive = true;
                }
                else
                {
                    user.IsActive = false;
                }
                // The three evaluator roles are marked as Aspirante in addition to their active
                // state.
                if (user.Role == "EVALUADOR-INTERNO" || user.Role == "EVALUADOR-EXTERNO" || user.Role == "COORDINADOR-EVALUADOR-EXTERNO")
                {
                    user.Aspirante = true;
                }

                try
                {
                    // CreateAsync applies the manager's user and password validation; a duplicate
                    // email or weak password yields an unsuccessful result rather than an
                    // exception.
                    var result = await UserManager.CreateAsync(user, model.Password);
                    if (result.Succeeded)
                    {
                        // The role is assigned only after the user exists, because it needs the
                        // generated Id; the result of this call is not inspected.
                        await UserManager.AddToRoleAsync(user.Id, model.Role);
                        await SignInManager.SignInAsync(user, isPersistent: false, rememberBrowser: false);
                        TempData["mensaje"] = "usuarioCreado";
                        return RedirectToAction("Index", "Home");
                    }
                    else
                    {
                        // Returning the view needs the dropdown data again, because the post does
                        // not carry it back.
                        UnidadInternaParticipanteDropDownList(null);

                        // Matching uses the lower-cased role, so "EVALUADOR-INTERNO" becomes
                        // "evaluador-interno", matches no case and falls to the default list.
                        switch (user.Role.ToLower())
                        {
                            case "postulante":
                                RolePostulanteDropDownList(1, null);

                                break;
                            case "evaluador":
                                RoleEvaluadorDropDownList(null);

                                break;
                            case "comision":
                                RoleJuradoDropDownList(null);

                                break;
                            case "secretario":
                                RoleSecretarioDropDownList(null);

                                break;
                            default:
                                RoleDropDownList(null);
                                break;
                        }

                        ViewBag.perfil = user.Role.ToLower();

                        CargoComiteDropDownList(null);
                        // The duplicate-email message is set for any unsuccessful result; the
                        // result's own Errors are not copied into ModelState.
                        TempData["mensaje"] = "existe";
                        TempData["texto"] = "Ya existe un usuario con este correo electrónico";
                    }

                    return View(model);
                }
                catch (DbEntityValidationException dbEx)
                {
                    // Entity validation errors are flattened into ModelState keyed by property
                    // name, then control falls through to redisplay the form.
                    foreach (var error in dbEx.EntityValidationErrors.SelectMany(x => x.ValidationErrors))
                        ModelState.AddModelError(error.PropertyName, error.ErrorMessage);
                }
            }

            // Reached when validation failed up front or after entity validation errors were
            // recorded.
            return View(model);
        }


    }
}
