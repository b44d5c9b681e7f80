/*
 * Exposes the province table as a deferred query over a context created with the repository;
 * nothing is written.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFProvinciaRepository : IProvinciaRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<Provincias> Provincias
        {
            get { return context.Provincias; }
        }
    }
}
