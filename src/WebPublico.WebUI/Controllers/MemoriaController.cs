using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.Models;


namespace ProyectoCalidad.WebUI.Controllers
{
    /// <summary>
    /// Every action needs a signed-in user, and the stored memoria takes its UserID from that
    /// identity.
    /// </summary>
    [Authorize]
    public class MemoriaController : Controller
    {
        private readonly IInstitucionPostulanteRepository InstitucionPostulanteRepostitory;
        private readonly IInstitucionPublicaRepository OrganismoRepository;
        private readonly IUsuariosRepository UsuarioRepository;
        private readonly IPremioRepository PremioRepository;
        private readonly IGuiaPostulantesRepository GuiaPostulanteRepository;
        private readonly IMemoriaGuiaPostulanteRepository MemoriaRepository;

        public MemoriaController(IMemoriaGuiaPostulanteRepository memoriaRepository, IInstitucionPostulanteRepository institucionPostulanteRepostitory, IInstitucionPublicaRepository organismoRepository, IPremioRepository premioRepository, IUsuariosRepository usuarioRepository)
        {
            MemoriaRepository = memoriaRepository;
            PremioRepository = premioRepository;
            InstitucionPostulanteRepostitory = institucionPostulanteRepostitory;
            OrganismoRepository = organismoRepository;
            UsuarioRepository = usuarioRepository;
        }

        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Accepts one PDF for an applicant, saves it to disk, records it, sends notices, then sets
        /// the state to PENDIENTE-VALIDACION-MEMORIA. Every outcome redirects to
        /// InstitucionPostulante/Perfil, with any message passed in the route values.
        /// </summary>
        [HttpPost]
        public ActionResult GuardarMemoria(int InstitucionPostulanteID, HttpPostedFileBase memoria)
        {
            // The applicant's InstitucionID and PremioID pick the organism and award used in the
            // emails.
            var institucionpostulante = InstitucionPostulanteRepostitory.GetInstitucionPostulanteById(InstitucionPostulanteID);
            var organismo = OrganismoRepository.GetInstitucionById(institucionpostulante.InstitucionID);
            var premio = PremioRepository.GetPremioGetById(institucionpostulante.PremioID);
            var pathToSave = string.Empty;
            // A new GUID names the file on disk, so two uploads with the same original name never
            // overwrite each other. The original name is kept only in NombreArchivo.
            string id2 = System.Guid.NewGuid().ToString();
            if (memoria != null)
            {
                try
                {
                    int longitud = memoria.ContentLength;
                    // Both bounds are exclusive. 0 bytes is rejected, 4,999,999 bytes passes, and
                    // 5,000,000 bytes is rejected. The "5 MB" in the message means 5,000,000
                    // bytes.
                    if (longitud < 5000000 && (longitud > 0))
                    {
                        FilePath MIArchivo = new FilePath();
                        MIArchivo.FileName = System.IO.Path.GetFileName(memoria.FileName);
                        MIArchivo.Extension = System.IO.Path.GetExtension(memoria.FileName);

                        // Only the file name's extension is checked, case-insensitively, so ".pdf"
                        // and ".PDF" both pass. The content itself is not inspected.
                        if (System.IO.Path.GetExtension(memoria.FileName).ToUpper() == ".PDF")
                        {
                            string pathMemorias = Server.MapPath("~/Memorias");
                            // CreateDirectory does nothing when the folder already exists, so
                            // calling it on every upload is harmless.
                            System.IO.Directory.CreateDirectory(pathMemorias);
                            //Aquí almacenaremos la ruta en el disco duro
                            pathToSave = Path.Combine(pathMemorias + "/" + id2 + ".pdf");

                            try
                            {
                                memoria.SaveAs(pathToSave);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e);
                                // Rethrows the original exception. An IO failure is not a
                                // DataException, so it escapes this action.
                                throw;
                            }
                            // Confirms the file is on disk before any database record points to
                            // it.
                            if (System.IO.File.Exists(pathToSave))
                            {
                                MemoriaGuiaPostulante memoriaGuiaPostulante = new ProyectoCalidad.Domain.Entities.MemoriaGuiaPostulante()
                                {
                                    InstitucionPostulanteID = institucionpostulante.InstitucionPostulanteID,
                                    UserID = User.Identity.GetUserId(),
                                    NombreArchivo = memoria.FileName,
                                    UltimaActualizacion = DateTime.Now,
                                    PremioID = institucionpostulante.PremioID,
                                    RutaMemoria = id2+".pdf"
                                };
                                
                                // If saving the record or sending mail throws, the state change
                                // below is skipped, but the file already written stays on disk.
                                try
                                {
                                    MemoriaRepository.GuardareMemoria(memoriaGuiaPostulante, User.Identity.GetUserId());
                                    MemoriaEmail(organismo, institucionpostulante,premio);
                                }
                                catch (Exception e)
                                {

                                    return RedirectToAction("Perfil", "InstitucionPostulante", new { id = InstitucionPostulanteID, mensaje = "Detalle: " + e.Message });
                                }
                                // Runs only after the record is saved and the notices are sent.
                                institucionpostulante.Estado = "PENDIENTE-VALIDACION-MEMORIA";
                                InstitucionPostulanteRepostitory.CambiarEstado(institucionpostulante.InstitucionPostulanteID, institucionpostulante.Estado, User.Identity.GetUserId());
                                try
                                {
                                    InstitucionPostulanteRepostitory.GuardarInstitucionPostulante(institucionpostulante);
                                }
                                catch (Exception)
                                {
                                    return RedirectToAction("Perfil", "InstitucionPostulante", new { id = InstitucionPostulanteID, title = "Alerta", tipo = "warning", mensaje = "No se pudo actualizar el estado de la institución" });
                                }
                                
                            }
                            else
                            {
                                return RedirectToAction("Perfil", "InstitucionPostulante", new { id = InstitucionPostulanteID, title = "Remisión fallida", tipo = "error", mensaje = "La memoria no pudo ser guardada, por favor intentelo de nuevo o ponganse en contacto con la administración del premio" });
                            }

                        }
                        else
                        {
                            return RedirectToAction("Perfil", "InstitucionPostulante", new { id = InstitucionPostulanteID, title = "Archivo Inválido", tipo = "error", mensaje = "El tipo de documento permitido es .pdf" });
                        }
                    }
                    else
                    {
                        return RedirectToAction("Perfil", "InstitucionPostulante", new { id = InstitucionPostulanteID, title = "Archivo Inválido", tipo = "error", mensaje = "El archivo debe ser de 5 MB o menos" });
                    }



                }
                catch (DataException)
                {
                    ModelState.AddModelError("", "El tipo de imagen seleccionado no es permitigo, por favor seleccione un tipo de imagen: JPG O PNG");
                    return RedirectToAction("Perfil", "InstitucionPostulante", new { id = InstitucionPostulanteID, title = "Remisión fallida", tipo = "error", mensaje = "La memoria no pudo ser guardada, por favor intentelo de nuevo o ponganse en contacto con la administración del premio" });
                }
            } else {
                // No file was posted, so the redirect carries no message.
                return RedirectToAction("Perfil", "InstitucionPostulante", new {id = InstitucionPostulanteID});
            }

            // Reached only when the file, the record and the state update have all succeeded.
            return RedirectToAction("Perfil", "InstitucionPostulante", new { id = InstitucionPostulanteID, title = "Remisión realizada!", tipo = "success", mensaje = "Su memoria ha sido remitida para fines de validación" });


        }



        /// <summary>
        /// Uses one GMailer for three kinds of notice: the award inbox, each user of the organism,
        /// and org.Email. Each Send failure is caught, so a mail problem never aborts the upload.
        /// </summary>
        private void MemoriaEmail(Organismo org, InstitucionPostulante institucionPostulante, Premio p)
        {
            //Nos envian un mensaje a nosotros con la notificación
            var emailmessage = "";

            var body = "La institución: " + org.Nombre + " ha cargado su memoria de postulación";
               
            // The award inbox is chosen from PremioID.
            var notifyemail = new GMailer();

            //SETEAMOS LA CUENTA DE CORREO TOMANDO EL PREMIO AL CUAL SE POSTULA LA INSTITUCION
            if(institucionPostulante.PremioID == (int)Enums.Premio.Iberoamericano)
                notifyemail.ToEmail = "iberoamericano@premios.example";
            if(institucionPostulante.PremioID == (int)Enums.Premio.Santiago)
                notifyemail.ToEmail = "santiago@premios.example";
            if(institucionPostulante.PremioID == (int)Enums.Premio.Dominicana)
                notifyemail.ToEmail = "nacional@premios.example";

            notifyemail.Subject = "Postulación Completa";
            notifyemail.Body = body;
            notifyemail.IsHtml = true;


            try
            {
                notifyemail.Send();
                emailmessage = "Mensaje enviado al postulante";
            }
            catch (Exception e)
            {
                emailmessage = "Mensaje no enviado al postulante. Error:" + e.Message;                
            }

            var emailmessage1 = "";
            //Correo que se envía a los suscriptores
            var correo = UsuarioRepository.Usuarios.Where(x => x.InstitucionPublicaID == org.OrganismoID);

            // body1 is shared by the subscriber mails and the organism mail. {0} is the organism
            // name and {1} is the award description.
            var body1 = string.Format("<p>Señores {0}, les informamos que hemos recibido la memoria de postulación al {1}, de manera oportuna le estaremos notificando sobre los resultados de la revisión y su nivel de cumplimiento ",
                    org.Nombre,p.Descripcion);

            notifyemail.Subject = "Remisión de Memoria";
            notifyemail.IsHtml = true;

            // The query runs when it is enumerated. One mail goes to each user of the organism,
            // reusing the same GMailer with only ToEmail changed.
            foreach (var us in correo)
            {
                notifyemail.ToEmail = us.Email;
                notifyemail.Body = body1;

                try
                {
                    notifyemail.Send();
                    emailmessage1 = "Mensaje enviado al postulante";
                }
                catch (Exception e1)
                {
                    emailmessage1 = "Mensaje no enviado al postulante. Error:" + e1.Message;
                }
                // TempData ends up holding only the status of the last subscriber mail. It is not
                // set at all when the organism has no users.
                TempData["MensajeEmail"] = emailmessage1;
                
            }

            //AGREGARMOS EL USUARIO AL CORREO DEL ORGANISMO
            notifyemail.ToEmail = org.Email;
            // The organism's own address gets the same text as the subscribers.
            notifyemail.Body = body1;

            try
            {
                notifyemail.Send();
                emailmessage = "Mensaje enviado al postulante";
            }
            catch (Exception ex)
            {
                emailmessage = "Mensaje no enviado al postulante. Error:" + ex.Message;
            }
        }

    }
}
