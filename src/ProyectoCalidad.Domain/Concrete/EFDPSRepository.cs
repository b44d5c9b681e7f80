/*
 * Serves DPS records directly from the DPS set of a context owned by this instance.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFDPSRepository : IDPSRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<DPS> DPS
        {
            get { return context.DPS; }
        }
    }
}
