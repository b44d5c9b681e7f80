/*
 * Exposes application users, finds one by its string ID, and saves one.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IUsuariosRepository
    {
        IQueryable<ApplicationUser> Usuarios { get; }
        ApplicationUser GetUsuariosById(string id);
        void GuardarUsuarios(ApplicationUser usuario);
    }
}
