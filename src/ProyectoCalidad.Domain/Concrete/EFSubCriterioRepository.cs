/*
 * Exposes the sub-criteria table as a deferred query over the repository's own context, with no
 * write methods.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFSubCriterioRepository : ISubCriterioRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<SubCriterio> SubCriterios
        {
            get { return context.SubCriterios; }
        }
    }
}
