/*
 * Looks up awards through a context owned by the repository, by key or by the Siglas of their
 * award type.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFPremioRepository : IPremioRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<Premio> Premio
        {
            get { return context.Premios; }
        }

        public Premio GetPremioGetById(int? premioID)
        {
            return context.Premios.FirstOrDefault(x => x.PremioID == premioID);
        }

        public Premio GetPremioGetBySiglas(string siglas)
        {
            // Only an award whose Estado is true qualifies. If several share the Siglas, the first
            // row the database returns is taken.
            return context.Premios.FirstOrDefault(x => x.TipoPremio.Siglas == siglas && x.Estado);
        }
    }
}
