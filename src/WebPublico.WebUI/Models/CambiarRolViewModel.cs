/*
 * Carries the name of the role to assign and the target user's ID.
 */
using System.Web;

namespace WebPublico.WebUI.Models
{
    public class CambiarRolViewModel
    {
        public string RoleToAssign { get; set; }
        public string UserId { get; set; }
    }
}
