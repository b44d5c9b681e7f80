/*
 * Exposes the award-type table as a deferred query over a context created with the repository;
 * nothing is written.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFTipoPremioRepository : ITipoPremioRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<TipoPremio> TipoPremio
        {
            get { return context.TipoPremio; }
        }
    }
}
