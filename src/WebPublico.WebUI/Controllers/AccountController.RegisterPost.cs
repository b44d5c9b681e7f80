/*
 * Handles the registration form post and creates an identity account with an optional profile
 * image. For external evaluators and jury members it also takes an optional CV and a signed ethics
 * document, both saved as PDFs. Uploaded files are stored under ~/Usuarios with GUID names, and
 * those stored names are copied onto the user or onto the role record. After UserManager creates
 * the account, the role is assigned and a role-specific record (postulante, evaluador, jurado or
 * secretaria) is saved against the award found by premioID. Any validation or upload problem
 * returns a registration view chosen from the role, with ViewBag data refilled so the form can be
 * redrawn.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using WebPublico.WebUI.Models;
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.WebUI.Models;
using System.IO;
using System.Data;

namespace WebPublico.WebUI.Controllers
{
    public partial class AccountController : Controller
    {
        /// <summary>
        /// imagen, curriculum and etico are the uploaded files, bound by form field name, and
        /// premioID selects the award the new account joins. On success this redirects to Home;
        /// otherwise it returns a view or redirects back to the GET Register.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> Register(RegisterViewModel model, HttpPostedFileBase imagen,
            HttpPostedFileBase curriculum, HttpPostedFileBase etico, int? premioID)
        {
            // The four role records are built up front so the upload branches can fill fields such
            // as compromiso before the account exists. Later, only the records whose role matches
            // are saved.
            var jurado = new Jurado();
            var evaluador = new EvaluadorPremio();
            var secretaria = new Secretaria();
            var postulante = new Postulante();

            // The award is looked up before validation because both the error views and the saved
            // role records need it. The success path dereferences premio, so it must be found for
            // the given premioID.
            var premio = PremioRepository.GetPremioGetById(premioID);

            // La imagen llega como archivo y los datos de trabajo son solo de evaluadores: esos no se validan aquí.
            foreach (var campo in new[] { "Imagen", "SectorTrabajo", "LugarTrabajo" }) ModelState.Remove(campo);

            // When validation fails, this whole block is skipped and the form is redrawn by the
            // shared code at the end of the method.
            if (ModelState.IsValid)
            {
                // path holds where the image was saved and is later tested with File.Exists to
                // decide which image name the user keeps.
                string path = string.Empty;
                string pathSend = string.Empty;

                var nombre = "";
                string extension = "";

                //validar la imagen
                try
                {
                    // The image must be 1 to 3,999,999 bytes and have a .jpg, .jpeg or .png
                    // extension in any letter case. A file outside that size range redirects to
                    // the GET Register with only the role, so the entered data is not kept.
                    if (imagen != null)
                    {
                        int size = imagen.ContentLength;
                        if (imagen != null && size < 4000000 && size > 0)
                        {
                            var f = new FilePath
                            {
                                FileName = Path.GetFileName(imagen.FileName),
                                Extension = Path.GetExtension(imagen.FileName)
                            };

                            model.Files = new List<FilePath> { f };
                            // The GUID becomes the stored file name, so two users uploading
                            // photo.jpg do not overwrite each other. CreateDirectory does nothing
                            // when the folder already exists.
                            nombre = Guid.NewGuid().ToString();
                            var p2 = Server.MapPath("~/Usuarios/Imagenes");
                            Directory.CreateDirectory(p2);

                            extension = Path.GetExtension(imagen.FileName);
                            // A file with another extension, for example photo.gif, is not saved.
                            // File.Exists(path) then returns false below, and the user gets
                            // Default.jpg.
                            path = Path.Combine(p2, nombre + extension);

                            //valida la extension
                            if (extension.ToUpper() == ".JPG" || extension.ToUpper() == ".JPEG" || extension.ToUpper() == ".PNG")
                                imagen.SaveAs(path);
                        }
                        else
                        {
                            return RedirectToAction("Register", "Account", new { model.Role });
                        }
                    }
                    else
                        path = Server.MapPath("~/Usuarios/Imagenes/Default.jpg");
                }
                catch (DataException e)
                {
                    // Only a DataException is caught here. The message is added to ModelState, but
                    // processing still continues on to user creation with whatever path was set.
                    ModelState.AddModelError("", "El tipo de imagen seleccionado no es permitido, por favor seleccione un tipo de imagen: JPG O PNG");
                }

                // path2 receives the ethics document location. The user built below uppercases
                // names, role and optional text fields and leaves blank optional ones null. Its
                // Imagen is taken from nombre and extension before the document branches reuse and
                // overwrite those two variables.
                string path2 = string.Empty;

                //crear el usuario
                var user = new ApplicationUser
                {
                    UserName = model.Email,
                    Cargo = string.IsNullOrWhiteSpace(model.Cargo) ? null : model.Cargo.ToUpper(),
                    Email = model.Email,
                    Nombre = model.Nombre.ToUpper(),
                    Apellido = model.Apellido.ToUpper(),
                    NumeroDocumentoIdentidad = model.NumeroDocumentoIdentidad,
                    Telefono = model.Telefono,
                    TelefonoSecundario = model.TelefonoSecundario,
                    Genero = string.IsNullOrWhiteSpace(model.Genero) ? null : model.Genero.ToUpper(),
                    Estado = model.Estado,
                    Role = model.Role.ToUpper(),
                    Files = model.Files,
                    InstitucionPublicaID = model.OrganismoID,
                    TipoCuenta = string.IsNullOrWhiteSpace(model.TipoCuenta) ? null : model.TipoCuenta.ToUpper(),
                    PoliticaPrivacidad = model.PoliticaPrivacidad,
                    PoliticaUso = model.PoliticaUso,
                    CargoComiteID = model.CargoComiteID,
                    IsCoordinador = model.IsCoordinador,
                    FechaCreacion = DateTime.Now,
                    FechaModificacion = DateTime.Now,
                    Extension = model.Extension
                };

                //if the file is null or was not saved them the path is the default image
                if (imagen == null || !System.IO.File.Exists(path))
                    user.Imagen = "Default.jpg";
                else
                    user.Imagen = nombre + extension;

                //the user is active 
                if (user.Role.Contains("POSTULANTE"))
                    user.IsActive = true;

                else
                    user.IsActive = false;

                // Only roles containing POSTULANTE are made active, and only active users are
                // signed in after creation. This block runs only for roles containing
                // EVALUADOR-EXTERNO or exactly JURADO, so SECRETARIA-JURADO and POSTULANTE skip
                // work data and document uploads.
                if (user.Role.Contains("EVALUADOR-EXTERNO") || user.Role == "JURADO")
                {
                    // Aspirante is true only for external evaluators, and IsJurado becomes true
                    // only when Presidente was checked on the form.
                    user.Aspirante = user.Role.Contains("EVALUADOR-EXTERNO");
                    user.IsEmpleado = model.IsEmpleado;
                    user.LugarTrabajo = model.LugarTrabajo;
                    user.SectorTrabajo = model.SectorTrabajo;
                    user.IsJurado = false;
                    if (model.Presidente == true)
                        user.IsJurado = true;

                    //verificar si se subio el curriculum                
                    if (curriculum != null)
                    {
                        // The CV must be 1 to 4,000,000 bytes inclusive and have a .pdf extension
                        // in any letter case. The stored name of an accepted file is set on
                        // user.cv.
                        int size = curriculum.ContentLength;
                        if (size <= 4000000 && size > 0)
                        {
                            var f = new FilePath
                            {
                                FileName = Path.GetFileName(curriculum.FileName),
                                Extension = Path.GetExtension(curriculum.FileName)
                            };

                            // user.Files already holds the list assigned when the user was built,
                            // so replacing model.Files here does not change what is saved on the
                            // user.
                            model.Files = new List<FilePath> { f };
                            // nombre and extension are overwritten here, which is why user.Imagen
                            // had to be computed before this block.
                            nombre = Guid.NewGuid().ToString();
                            var p2 = Server.MapPath("~/Usuarios/Documentos/cv");

                            Directory.CreateDirectory(p2);

                            extension = Path.GetExtension(curriculum.FileName);
                            pathSend = Path.Combine(p2, nombre + extension);

                            if (extension.ToUpper() == ".PDF")
                            {
                                curriculum.SaveAs(pathSend);
                                user.cv = nombre + extension;
                            }
                            else // document with not PDF extension
                            {
                                // A rejected CV redraws a role-specific view: a role containing
                                // EVALUADOR gets RegistroEvaluador, and JURADO gets
                                // RegistroJurado. premioID and premio go back into ViewBag so the
                                // form keeps its award context.
                                ViewBag.mensaje = new Mensajes()
                                {
                                    mensaje = "Archivo Inválido",
                                    tipo = "error",
                                    texto = "El tipo de documento permitido es .pdf"
                                };
                                ViewBag.perfil = "evaluador";
                                ViewBag.premioID = premioID;
                                ViewBag.premio = premio;

                                RoleEvaluadorDropDownList(model.Role);

                                if (user.Role.Contains("EVALUADOR"))
                                {
                                    return View("RegistroEvaluador", model);
                                }
                                if (user.Role == "POSTULANTE")
                                {
                                    return View(model);
                                }

                                if (user.Role.Contains("JURADO"))
                                {
                                    return View("RegistroJurado", model);
                                }
                            }
                        }
                        else // document with more than 4 mb
                        {
                            // This is the same response as a wrong extension but with a size
                            // message. It is also reached for an empty upload of zero bytes.
                            ViewBag.mensaje = new Mensajes()
                            {
                                mensaje = "Archivo Inválido",
                                tipo = "error",
                                texto = "El archivo debe ser de 5 MB o menos"
                            };

                            ViewBag.perfil = "evaluador";
                            ViewBag.premioID = premioID;
                            ViewBag.premio = premio;

                            RoleEvaluadorDropDownList(model.Role);

                            if (user.Role.Contains("EVALUADOR"))
                            {
                                return View("RegistroEvaluador", model);
                            }
                            if (user.Role == "POSTULANTE")
                            {
                                return View(model);
                            }

                            if (user.Role.Contains("JURADO"))
                            {
                                return View("RegistroJurado", model);
                            }
                        }
                    }
                    else
                    {
                        // This is an exact, case-sensitive comparison with the posted role. The CV
                        // is required only for EVALUADOR-EXTERNO, so a JURADO with no CV continues
                        // on.
                        if (model.Role == "EVALUADOR-EXTERNO")
                        {
                            //verificar si es evaluador externo y no subio su curricullum
                            TempData["mensaje"] = "Documento Requerido";
                            TempData["type"] = "warning";
                            TempData["text"] = "Debe de subir un currículum";

                            ViewBag.mensaje = new Mensajes()
                            {
                                mensaje = "Documento Requerido",
                                tipo = "error",
                                texto = "es obligatorio subir un currículum"
                            };

                            ViewBag.perfil = "evaluador";
                            ViewBag.premioID = premioID;
                            ViewBag.premio = premio;

                            RoleEvaluadorDropDownList(model.Role);

                            if (user.Role.Contains("EVALUADOR"))
                            {
                                return View("RegistroEvaluador", model);
                            }
                        }
                    }

                    // The signed ethics document follows the same size and PDF rules and is
                    // written into the same cv folder. Its stored name goes to the evaluador or
                    // jurado record rather than to the user.
                    if (etico != null)
                    {
                        int size = etico.ContentLength;
                        if (size <= 4000000 && size > 0)
                        {

                            var f = new FilePath
                            {
                                FileName = Path.GetFileName(etico.FileName),
                                Extension = Path.GetExtension(etico.FileName)
                            };

                            model.Files = new List<FilePath> { f };
                            nombre = Guid.NewGuid().ToString();
                            var p2 = Server.MapPath("~/Usuarios/Documentos/cv");

                            Directory.CreateDirectory(p2);

                            extension = Path.GetExtension(etico.FileName);
                            path2 = Path.Combine(p2, nombre + extension);

                            if (extension.ToUpper() == ".PDF")
                            {
                                etico.SaveAs(path2);
                                // For example, role EVALUADOR-EXTERNO sets evaluador.compromiso
                                // and JURADO sets jurado.compromiso. These records are saved only
                                // after the account has been created.
                                if (model.Role == "EVALUADOR-EXTERNO")
                                    evaluador.compromiso = nombre + extension;

                                if (user.Role.ToUpper() == "JURADO")
                                    jurado.compromiso = nombre + extension;
                            }
                            else // document with not PDF extension
                            {
                                ViewBag.mensaje = new Mensajes()
                                {
                                    mensaje = "Archivo Inválido",
                                    tipo = "error",
                                    texto = "El tipo de documento permitido es .pdf"
                                };
                                ViewBag.perfil = "evaluador";
                                ViewBag.premioID = premioID;
                                ViewBag.premio = premio;

                                RoleEvaluadorDropDownList(model.Role);

                                if (user.Role.Contains("EVALUADOR"))
                                {
                                    return View("RegistroEvaluador", model);
                                }
                                if (user.Role == "POSTULANTE")
                                {
                                    return View(model);
                                }

                                if (user.Role.Contains("JURADO"))
                                {
                                    return View("RegistroJurado", model);
                                }
                            }
                        }
                        else // document with more than 4 mb
                        {
                            ViewBag.mensaje = new Mensajes()
                            {
                                mensaje = "Archivo Inválido",
                                tipo = "error",
                                texto = "El archivo debe ser de 5 MB o menos"
                            };

                            ViewBag.perfil = "evaluador";
                            ViewBag.premioID = premioID;
                            ViewBag.premio = premio;

                            RoleEvaluadorDropDownList(model.Role);

                            if (user.Role.Contains("EVALUADOR"))
                            {
                                return View("RegistroEvaluador", model);
                            }
                            if (user.Role == "POSTULANTE")
                            {
                                return View(model);
                            }

                            if (user.Role.Contains("JURADO"))
                            {
                                return View("RegistroJurado", model);
                            }
                        }
                    }
                    else
                    {
                        // As with the CV, only an external evaluator is required to upload the
                        // ethics document; a jury member without one continues on.
                        if (model.Role == "EVALUADOR-EXTERNO")
                        {

                            ViewBag.mensaje = new Mensajes()
                            {
                                mensaje = "Documento Requerido",
                                tipo = "error",
                                texto = "Debe de subir su código ético firmado"
                            };

                            ViewBag.perfil = "evaluador";
                            ViewBag.premioID = premioID;
                            ViewBag.premio = premio;

                            RoleEvaluadorDropDownList(model.Role);

                            if (user.Role.Contains("EVALUADOR"))
                            {
                                return View("RegistroEvaluador", model);
                            }
                        }
                    }
                }

                // Only DbEntityValidationException is handled here. Each entity validation error
                // becomes a ModelState error keyed by its property name.
                try
                {
                    // On failure, result carries the identity errors that AddErrors receives
                    // further down.
                    var result = await UserManager.CreateAsync(user, model.Password);
                    if (result.Succeeded)
                    {
                        // Each role block is checked on its own. The role is added to the account,
                        // and then a record links user.Id to premio.PremioID.
                        if (model.Role == "POSTULANTE")
                        {
                            //asignar rol
                            result = await UserManager.AddToRoleAsync(user.Id, model.Role);
                            postulante.PremioID = premio.PremioID;
                            postulante.IsActive = true;
                            postulante.UserID = user.Id;
                            postulante.IsManager = model.IsCoordinador;

                            // Repository failures are written to the console and rethrown. A
                            // DbEntityValidationException rethrown here reaches the outer handler,
                            // while the account created above stays in place.
                            try
                            {
                                PostulanteRepository.Guardar(postulante);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e);
                                throw;
                            }
                        }

                        if (model.Role.Contains("EVALUADOR-EXTERNO"))
                        {
                            //asignar rol
                            result = await UserManager.AddToRoleAsync(user.Id, model.Role);
                            evaluador.UsuarioID = user.Id;
                            evaluador.PremioID = premio.PremioID;
                            // External evaluators start inactive, both as users and in the
                            // evaluador record. NuevoAspiranteEvaluador is called with the user
                            // and award after that record is saved.
                            evaluador.IsActive = false;

                            try
                            {
                                EvaluadorPremioRepository.GuardarEvaluadorPermio(evaluador, user.Id);
                                NuevoAspiranteEvaluador(user, premio, null);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e);
                                throw;
                            }
                        }

                        // The role is uppercased and compared with Equals, so "jurado" matches but
                        // "SECRETARIA-JURADO" does not; that role is handled by the next block.
                        if (model.Role.ToUpper().Equals("JURADO"))
                        {
                            //asignar rol
                            result = await UserManager.AddToRoleAsync(user.Id, model.Role.ToUpper());

                            jurado.UsuarioId = user.Id;
                            jurado.PremioID = premio.PremioID;
                            jurado.Estado = true;
                            // Presidente is copied from the form, and this is the flag the
                            // redisplay path later queries to see whether an award already has a
                            // president.
                            jurado.Presidente = model.Presidente;
                            JuradoRepository.GuardarJurado(jurado);

                        }

                        if (model.Role.ToUpper().Contains("SECRETARIA-JURADO"))
                        {
                            //asignar rol                            
                            result = await UserManager.AddToRoleAsync(user.Id, model.Role.ToUpper());
                            secretaria.UsuarioID = user.Id;
                            secretaria.PremioID = premio.PremioID;
                            SecretariaRepository.GuardarSecretaria(secretaria);
                        }

                        //signin the user after it has been created
                        if (user.IsActive)
                            await SignInManager.SignInAsync(user, isPersistent: false, rememberBrowser: false);

                        //AFTER REGISTER
                        TempData["mensaje"] = "usuarioCreado";
                        // The confirmation email reads premio.TipoPremio.Siglas, so TipoPremio
                        // must be non-null on the found award.
                        NuevoUsuarioCreadoEmail(user, premio.TipoPremio.Siglas);

                        // The message, text and type travel as route values to Home/Index, built
                        // with the uppercased role, for example "Su usuario POSTULANTE se ha
                        // registrado correctamente...".
                        return RedirectToAction("Index", "Home", new { mensaje = "Usuario Creado", texto = "Su usuario " + model.Role.ToUpper() + " se ha registrado correctamente, por favor revise su correo electrónico", tipo = "success" });
                    }

                    // This is reached only when CreateAsync did not succeed, and the dropdown data
                    // is refilled for the redrawn form.
                    UnidadInternaParticipanteDropDownList(null);
                    // The lowercased role is compared against whole names. For example,
                    // "evaluador-externo" and "secretaria-jurado" match no case and fall to
                    // RoleDropDownList.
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

                    // The view receives existePresidente, which starts false and becomes true when
                    // an active jury member with Presidente set already exists for this premioID.
                    var existePresidente = false;
                    ViewBag.existePresidente = existePresidente;
                    var juradoPresidente = JuradoRepository.Jurado.FirstOrDefault(x => x.Estado && x.Presidente == true && x.PremioID == premioID);

                    if (juradoPresidente != null)
                        ViewBag.existePresidente = true;

                    ViewBag.perfil = user.Role;

                    CargoComiteDropDownList(null);

                    // AddErrors receives the failed IdentityResult, and execution then falls
                    // through to the shared redisplay below.
                    AddErrors(result);
                }
                catch (DbEntityValidationException dbEx)
                {
                    // Validation errors from every failing entity are flattened, so a single
                    // exception can add several ModelState entries.
                    var msg = dbEx.EntityValidationErrors;
                    foreach (var error in msg.SelectMany(x => x.ValidationErrors))
                        ModelState.AddModelError(error.PropertyName, error.ErrorMessage);
                }
            }

            // This shared redisplay is reached on invalid model state, on a failed CreateAsync, or
            // after a caught validation exception. The duplicate-email message is set in every one
            // of these cases.
            InstitucionPostulanteDropDownList(null);
            ViewBag.premioID = premioID;
            ViewBag.premio = premio;

            var mensajes = new Mensajes();
            mensajes.mensaje = "Este correo ya está registradp";
            mensajes.tipo = "error";
            mensajes.texto = "Ya existe un usuario registrado con ese correo electrónico";
            ViewBag.mensaje = mensajes;

            // The view is chosen from the posted role, testing EVALUADOR first, so
            // EVALUADOR-EXTERNO gets RegistroEvaluador. Exact POSTULANTE gets the default Register
            // view, and any role containing JURADO, including SECRETARIA-JURADO, gets
            // RegistroJurado. Any other role falls back to the default view at the end.
            if (model.Role.Contains("EVALUADOR"))
            {
                return View("RegistroEvaluador", model);
            }

            if (model.Role == "POSTULANTE")
            {
                return View(model);
            }

            if (model.Role.Contains("JURADO"))
            {
                return View("RegistroJurado", model);
            }

            // If we got this far, something failed, redisplay form
            return View(model);
        }
    }
}
