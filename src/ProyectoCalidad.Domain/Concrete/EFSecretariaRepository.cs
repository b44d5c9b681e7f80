/*
 * Reads and saves Secretaria rows through an EF context created with the repository.
 * GuardarSecretaria adds a row whose SecretariaID is zero, or copies UsuarioID, PremioID and
 * Estado onto the stored one. It then saves.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFSecretariaRepository : ISecretariaRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<Secretaria> Secretarias
        {
            get { return context.Secretarias; }
        }

        public void GuardarSecretaria(Secretaria secretaria)
        {
            if (secretaria.SecretariaID == 0)
            {
                context.Secretarias.Add(secretaria);
            }
            else
            {
                Secretaria dbEntry = context.Secretarias.Find(secretaria.SecretariaID);
                // An unknown non-zero id changes nothing, though SaveChanges still runs.
                if (dbEntry != null)
                {
                    dbEntry.UsuarioID = secretaria.UsuarioID;
                    dbEntry.PremioID = secretaria.PremioID;
                    dbEntry.Estado = secretaria.Estado;
                }
            }
            context.SaveChanges();
        }
    }
}
