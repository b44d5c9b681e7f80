/*
 * Role entity for ASP.NET Identity that adds nothing to IdentityRole.
 */
using Microsoft.AspNet.Identity.EntityFramework;

namespace ProyectoCalidad.Domain.Entities
{
    public class ApplicationRole : IdentityRole
    {
    }
}
