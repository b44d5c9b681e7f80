/*
 * Provides two message services for ASP.NET Identity. EmailService hands each message to GMailer
 * as an HTML mail and returns a completed task only after Send returns. SmsService returns a
 * completed task without sending anything.
 */
using System.Threading.Tasks;
using Microsoft.AspNet.Identity;
using ProyectoCalidad.Models;

namespace WebPublico.WebUI
{
    public class EmailService : IIdentityMessageService
    {
        public Task SendAsync(IdentityMessage message)
        {
            GMailer mailer = new GMailer();
            mailer.ToEmail = message.Destination;
            mailer.Subject = message.Subject;
            mailer.Body = message.Body;
            mailer.IsHtml = true;
            mailer.Send();
            return Task.FromResult(0);
        }
    }

    public class SmsService : IIdentityMessageService
    {
        public Task SendAsync(IdentityMessage message)
        {
            return Task.FromResult(0);
        }
    }
}
