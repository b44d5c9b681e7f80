/*
 * Lists, finds and saves RegistroOrganismo rows through one EFDbContext that each repository
 * instance creates and keeps. The list property hands out the context's set as a query. The lookup
 * returns the first row whose OrganismoID matches, or null. The save method either adds a new row
 * or copies fields onto the stored one, then commits.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFRegistroOrganismoRepository : IRegistroOrganismoRepository
    {
        /// <summary>
        /// Never replaced, so the row that the save method loads through the lookup belongs to the
        /// same context that SaveChanges commits.
        /// </summary>
        private EFDbContext context = new EFDbContext();

        public IQueryable<RegistroOrganismo> RegitroOrganismoLista
        {
            get { return context.RegistroOrganismos; }
        }

        public RegistroOrganismo GetrRegistroOrganismoById(int organismoID)
        {
            return context.RegistroOrganismos.FirstOrDefault(x => x.OrganismoID == organismoID);
        }

        public void GuardarRegistroOrganismo(RegistroOrganismo registroOrganismo)
        {
            // An OrganismoID of 0 marks a new record, which is added as given; any other id
            // updates the stored row.
            if (registroOrganismo.OrganismoID == 0)
            {
                context.RegistroOrganismos.Add(registroOrganismo);
            }
            else
            {
                RegistroOrganismo dbEntry = GetrRegistroOrganismoById(registroOrganismo.OrganismoID);
                // An id with no stored row is skipped without error, and SaveChanges below still
                // runs.
                if (dbEntry != null)
                {
                    // Fields not copied here, among them Web, Direccion1, DistritoEducativoID and
                    // UsuarioID, keep their stored values on update.
                    dbEntry.Nombre = registroOrganismo.Nombre;
                    dbEntry.RNC = registroOrganismo.RNC;
                    dbEntry.Estado = registroOrganismo.Estado;
                    dbEntry.Sector = registroOrganismo.Sector;
                    dbEntry.ClasificacionSectorEducativo = registroOrganismo.ClasificacionSectorEducativo;
                    dbEntry.CodigoCentroEducativo = registroOrganismo.CodigoCentroEducativo;
                    dbEntry.DireccionRegionalID = registroOrganismo.DireccionRegionalID;
                    dbEntry.SRSID = registroOrganismo.SRSID;
                    dbEntry.DPSID = registroOrganismo.DPSID;
                    dbEntry.DireccionFisica = registroOrganismo.DireccionFisica;
                    dbEntry.TelefonoOrganismo1 = registroOrganismo.TelefonoOrganismo1;
                    dbEntry.TelefonoOrganismo2 = registroOrganismo.TelefonoOrganismo2;
                    dbEntry.Email = registroOrganismo.Email;
                    dbEntry.FuncionarioID = registroOrganismo.FuncionarioID;
                    dbEntry.FuncionarioNombre = registroOrganismo.FuncionarioNombre;
                    dbEntry.FuncionarioApellido = registroOrganismo.FuncionarioApellido;
                    dbEntry.FuncionarioCargo = registroOrganismo.FuncionarioCargo;
                    dbEntry.ProvinciaID = registroOrganismo.ProvinciaID;
                    dbEntry.MunicipioId = registroOrganismo.MunicipioId;
                    dbEntry.Longitud = registroOrganismo.Longitud;
                    dbEntry.FechaCreacion = registroOrganismo.FechaCreacion;
                    dbEntry.FechaUltModificacion = registroOrganismo.FechaUltModificacion;
                    dbEntry.FechaCierre = registroOrganismo.FechaCierre;
                    dbEntry.UsuarioUltModificacion = registroOrganismo.UsuarioUltModificacion;
                }
            }
            // One call commits either branch.
            context.SaveChanges();
        }
    }
}
