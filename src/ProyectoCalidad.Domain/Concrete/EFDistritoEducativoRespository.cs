/*
 * Serves educational districts from a context this instance creates; the query runs only when the
 * caller enumerates it.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFDistritoEducativoRespository : IDistritoEducativoRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<DistritoEducativo> DistritosEducativos
        {
            get { return context.DistritosEducativos; }
        }
    }
}
