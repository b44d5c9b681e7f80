/*
 * Exposes the municipality table as a deferred query over a context the repository creates and
 * holds; nothing is written.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFMunicipioRepository : IMunicipioRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<Municipios> Municipios
        {
            get { return context.Municipios; }
        }
    }
}
