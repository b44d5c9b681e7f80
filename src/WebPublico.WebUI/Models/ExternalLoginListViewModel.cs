/*
 * Holds the URL to return to after an external login.
 */
using System.Web;

namespace WebPublico.WebUI.Models
{
    public class ExternalLoginListViewModel
    {
        public string ReturnUrl { get; set; }
    }
}
