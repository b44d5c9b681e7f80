/*
 * Login form model holding only an Email string.
 */
namespace WebPublico.WebUI.Models
{
    public class LoginViewModel
    {
        public string Email { get; set; }
    }
}
