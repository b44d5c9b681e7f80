/*
 * Hands out agenda records straight from a context that each repository instance creates and keeps
 * for its lifetime; queries run only when enumerated.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFAgendasRepository : IAgendasRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<Agendas> Agendas
        {
            get { return context.Agendas; }
        }
    }
}
