/*
 * Serves examples from the Ejemplos set of a context owned by this repository instance.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFEjemplosRepository : IEjemplosRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<Ejemplo> Ejemplo
        {
            get { return context.Ejemplos; }
        }
    }
}
