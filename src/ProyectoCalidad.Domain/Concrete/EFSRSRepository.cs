/*
 * Exposes the SRS table as a read-only deferred query over the repository's own context.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFSRSRepository : ISRSRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<SRS> SRS
        {
            get { return context.SRS; }
        }
    }
}
