/*
 * Gives read-only access to PremioGuia rows, either as a query or by key through Find, which
 * returns null for an unknown id.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFPremioGuiaRepository : IPremioGuiaRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<PremioGuia> PremioGuiaList
        {
            get { return context.PremioGuias; }
        }

        public PremioGuia GetPremioGuiaById(int premioGuiaID)
        {
            return context.PremioGuias.Find(premioGuiaID);
        }
    }
}
