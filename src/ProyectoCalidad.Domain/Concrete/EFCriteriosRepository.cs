/*
 * Serves criteria from a context owned by this repository instance; callers can add further
 * filters before the query executes.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFCriteriosRepository : ICriteriosRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<Criterio> Criterios
        {
            get { return context.Criterios; }
        }
    }
}
