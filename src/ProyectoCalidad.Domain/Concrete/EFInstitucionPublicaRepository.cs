/*
 * Reads and saves public institutions (organisms) through a context owned by this instance. It
 * finds the organism linked to a login by going through the Identity user table in the same
 * context. Saving inserts when OrganismoID is zero and otherwise overwrites the stored row field
 * by field.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFInstitucionPublicaRepository : IInstitucionPublicaRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<Organismo> Instituciones
        {
            get { return context.Organismos; }
        }

        public Organismo GetInstitucionById(int? organismoID)
        {
            // Queries instead of using Find so a nullable ID is accepted; this always hits the
            // database and returns null when nothing matches.
            return context.Organismos.FirstOrDefault(x => x.OrganismoID == organismoID);
        }

        public Organismo GetOrganismoByUserId(string userId)
        {
            // An unknown user ID yields null directly; a known user is mapped through its
            // InstitucionPublicaID, which may itself find nothing.
            ApplicationUser usuario = context.Users.FirstOrDefault(x => x.Id == userId);
            return usuario == null ? null : GetInstitucionById(usuario.InstitucionPublicaID);
        }

        public void GuardarInstitucionPublica(Organismo organismo)
        {
            if (organismo.OrganismoID == 0)
            {
                context.Organismos.Add(organismo);
            }
            else
            {
                // An unknown ID leaves nothing to update, but SaveChanges still runs and commits
                // any other change pending in this context.
                Organismo dbEntry = context.Organismos.Find(organismo.OrganismoID);
                if (dbEntry != null)
                {
                    dbEntry.Nombre = organismo.Nombre;
                    dbEntry.RNC = organismo.RNC;
                    dbEntry.DireccionFisica = organismo.DireccionFisica;
                    dbEntry.ClasificacionSectorEducativo = organismo.ClasificacionSectorEducativo;
                    dbEntry.DireccionRegionalID = organismo.DireccionRegionalID;
                    dbEntry.DistritoEducativoID = organismo.DistritoEducativoID;
                    dbEntry.Sector = organismo.Sector;
                    dbEntry.ClasificacionSecotrSaludID = organismo.ClasificacionSecotrSaludID;
                    dbEntry.SRSID = organismo.SRSID;
                    dbEntry.DPSID = organismo.DPSID;
                    dbEntry.TelefonoOrganismo1 = organismo.TelefonoOrganismo1;
                    dbEntry.TelefonoOrganismo2 = organismo.TelefonoOrganismo2;
                    dbEntry.Email = organismo.Email;
                    dbEntry.Web = organismo.Web;
                    dbEntry.FuncionarioID = organismo.FuncionarioID;
                    dbEntry.FuncionarioNombre = organismo.FuncionarioNombre;
                    dbEntry.FuncionarioApellido = organismo.FuncionarioApellido;
                    dbEntry.FuncionarioCargo = organismo.FuncionarioCargo;
                    dbEntry.ProvinciaID = organismo.ProvinciaID;
                    dbEntry.MunicipioId = organismo.MunicipioId;
                    dbEntry.CodigoCentroEducativo = organismo.CodigoCentroEducativo;
                    // Audit fields are copied from the incoming entity, so the caller must set the
                    // modifying user and date before saving.
                    dbEntry.UsuarioUltModificacion = organismo.UsuarioUltModificacion;
                    dbEntry.FechaUltModificacion = organismo.FechaUltModificacion;
                }
            }
            context.SaveChanges();
        }
    }
}
