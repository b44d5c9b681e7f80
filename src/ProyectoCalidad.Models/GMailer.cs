/*
 * Sends one email over SMTP using settings from the application's appSettings. The static
 * constructor fixes host, port and SSL once per application domain, falling back to
 * smtp.gmail.com, 587 and true. Each Send then reads the sender account and password and copies
 * them into the shared static credentials. It builds a fresh SmtpClient and a MailMessage from the
 * instance's ToEmail, Subject, Body and IsHtml, and disposes both afterwards. Send(string) differs
 * in choosing the account by an acronym, and in appending failures to a log file before rethrowing
 * them.
 */
using System;
using System.Net.Mail;
using System.Web;
using System.Configuration;
namespace ProyectoCalidad.Models
{
    public class GMailer
    {
         static GMailer()
        {
            // Runs once before first use of the class. A non-numeric mailPort or a non-boolean
            // mailSSL makes Convert throw, which surfaces as a TypeInitializationException on
            // every later use of GMailer.
            GmailHost = ConfigurationManager.AppSettings["mailHost"] ?? "smtp.gmail.com";
            GmailPort = Convert.ToInt32(ConfigurationManager.AppSettings["mailPort"] ?? "587");
            GmailSSL = Convert.ToBoolean(ConfigurationManager.AppSettings["mailSSL"] ?? "true");
        }
      
        /// <summary>
        /// Static, so every instance and every concurrent request share one value; each Send
        /// overwrites it with the account it is about to use.
        /// </summary>
        public static string GmailUsername { get; set; }

        public static string GmailPassword { get; set; }

        public static string GmailHost { get; set; }

        public static int GmailPort { get; set; }

        public static bool GmailSSL { get; set; }

        public string ToEmail { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public bool IsHtml { get; set; }

        public void Send()
        {
            /*Creacion de correo de servidor*/
            string correoEnvia = System.Configuration.ConfigurationManager.AppSettings["mailAccount"].ToString();
            // Indexing a missing key yields null, so ToString throws a NullReferenceException when
            // mailAccount or mailPassword is absent.
            string clave = System.Configuration.ConfigurationManager.AppSettings["mailPassword"].ToString();
            
            GmailUsername = correoEnvia; 
            GmailPassword = clave; 

            SmtpClient smtp = new SmtpClient();
            smtp.Host = GmailHost;
            smtp.Port = GmailPort;
            smtp.EnableSsl = GmailSSL;
            smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
            smtp.UseDefaultCredentials = false;
            smtp.Credentials = new System.Net.NetworkCredential(correoEnvia, clave);
            // The MailMessage constructor throws if ToEmail is null, empty or not a valid address,
            // so nothing is sent in that case.
            using (smtp)
            using (var message = new MailMessage(correoEnvia, ToEmail))
            {
                message.Subject = Subject;
                message.Body = Body;
                message.IsBodyHtml = IsHtml;
                smtp.Send(message);
            }
        }


        public void Send(string siglas)
        {
           /*correo por defecto de servidor*/
            string correoEnvia = System.Configuration.ConfigurationManager.AppSettings["mailAccount"].ToString();
            string clave = System.Configuration.ConfigurationManager.AppSettings["mailPassword"].ToString();
            /*selecion de correo segun el tipo premio*/
            switch (siglas)
            {
                // Only "PIMP" switches to its own account keys; "PNC", "PPC", null and any other
                // value keep the mailAccount and mailPassword read above.
                case "PNC":
                    correoEnvia = System.Configuration.ConfigurationManager.AppSettings["mailAccount"].ToString();
                    clave       = System.Configuration.ConfigurationManager.AppSettings["mailPassword"].ToString();
                   break;
                case "PPC":
                   correoEnvia  = System.Configuration.ConfigurationManager.AppSettings["mailAccount"].ToString();
                   clave        = System.Configuration.ConfigurationManager.AppSettings["mailPassword"].ToString();
                   break;

                case "PIMP":
                   correoEnvia  = System.Configuration.ConfigurationManager.AppSettings["PIMPmailAccount"].ToString();
                   clave        = System.Configuration.ConfigurationManager.AppSettings["PIMPmailPassword"].ToString();
                   break;



            }
            GmailUsername = correoEnvia; 
            GmailPassword = clave; 


            SmtpClient smtp = new SmtpClient();
            smtp.Host = GmailHost;
            smtp.Port = GmailPort;
            smtp.EnableSsl = GmailSSL;
            smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
            smtp.UseDefaultCredentials = false;
            smtp.Credentials = new System.Net.NetworkCredential(correoEnvia, clave);
            using (smtp)
            using (var message = new MailMessage(correoEnvia, ToEmail))
            {
                message.Subject = Subject;
                message.Body = Body;
                message.IsBodyHtml = IsHtml;
                try
                {
                    smtp.Send(message);
                }
                catch (Exception ex)
                {
                    String mensaje = String.Format("DENTRO DE GMAILER => Hubo un error enviado el correo: mensaje:{0}, innerException: {1}, Data: {2}", ex.Message, ex.InnerException, ex.Data);
                    logger(mensaje);
                    // A bare throw rethrows the original exception with its stack trace, so
                    // callers still see the SMTP failure after it is logged.
                    throw;
                }
            }
        }
        private void logger(string texto)
        {
            // Opens the fixed path in append mode and creates the file if it is missing. If the
            // directory does not exist the writer throws, and that exception replaces the one
            // being logged.
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(@"C:\Users\Administrator\source\Workspaces\IxraTia2\WebPublico.WebUI\Content\log_creando_InstitucionPostulante.txt", true))
            {
                sw.WriteLine(texto);
            }
        }
    }
}
