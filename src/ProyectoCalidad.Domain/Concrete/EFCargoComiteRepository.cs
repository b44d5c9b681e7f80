/*
 * Serves committee positions from the CargosComite set of this instance's own context; the
 * returned query stays open until the caller enumerates it.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFCargoComiteRepository : ICargoComiteRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<CargoComite> CargoComite
        {
            get { return context.CargosComite; }
        }
    }
}
