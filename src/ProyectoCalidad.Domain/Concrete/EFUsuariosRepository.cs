/*
 * Reads and updates the Identity user table through an EF context owned by the repository. Users
 * can be queried or fetched by their string Id. GuardarUsuarios copies a fixed set of profile
 * fields onto the stored user and saves; it never inserts a user.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFUsuariosRepository : IUsuariosRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<ApplicationUser> Usuarios
        {
            get { return context.Users; }
        }

        public ApplicationUser GetUsuariosById(string id)
        {
            return context.Users.FirstOrDefault(x => x.Id == id);
        }

        public void GuardarUsuarios(ApplicationUser usuario)
        {
            // The query runs on the same context, so a user loaded earlier through this repository
            // comes back as that same tracked instance.
            ApplicationUser dbEntry = context.Users.FirstOrDefault(x => x.Id == usuario.Id);
            // When dbEntry is the very object passed in, its edits are already tracked and
            // SaveChanges writes them without copying. A user with no stored row changes nothing.
            if (dbEntry != null && dbEntry != usuario)
            {
                // Fields outside this list keep their stored values: Genero, TipoCuenta, Imagen,
                // Estado, IsActive, CargoComiteID, Files and the password and lockout data.
                dbEntry.Email = usuario.Email;
                dbEntry.UserName = usuario.UserName;
                dbEntry.Nombre = usuario.Nombre;
                dbEntry.Apellido = usuario.Apellido;
                dbEntry.NumeroDocumentoIdentidad = usuario.NumeroDocumentoIdentidad;
                dbEntry.Telefono = usuario.Telefono;
                dbEntry.TelefonoSecundario = usuario.TelefonoSecundario;
                dbEntry.Extension = usuario.Extension;
                dbEntry.Cargo = usuario.Cargo;
                dbEntry.Role = usuario.Role;
                dbEntry.cv = usuario.cv;
                dbEntry.IsCoordinador = usuario.IsCoordinador;
                dbEntry.IsJurado = usuario.IsJurado;
                dbEntry.IsEmpleado = usuario.IsEmpleado;
                dbEntry.Aspirante = usuario.Aspirante;
                dbEntry.LugarTrabajo = usuario.LugarTrabajo;
                dbEntry.SectorTrabajo = usuario.SectorTrabajo;
                dbEntry.InstitucionPublicaID = usuario.InstitucionPublicaID;
                dbEntry.PoliticaUso = usuario.PoliticaUso;
                dbEntry.PoliticaPrivacidad = usuario.PoliticaPrivacidad;
                dbEntry.FechaCreacion = usuario.FechaCreacion;
                dbEntry.FechaModificacion = usuario.FechaModificacion;
            }
            context.SaveChanges();
        }
    }
}
