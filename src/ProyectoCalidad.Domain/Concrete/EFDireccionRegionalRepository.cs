/*
 * Reads regional directorates from a context owned by this instance, either as an open query or as
 * one row by key.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFDireccionRegionalRepository : IDireccionRegionalRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<DireccionRegional> DireccionesRegionales
        {
            get { return context.DireccionesRegionales; }
        }

        /// <summary>
        /// Find checks the entities already tracked by this context before querying, and returns
        /// null when no row has that key.
        /// </summary>
        public DireccionRegional GetDireccionRegionalByID(int direccionRegionalID)
        {
            return context.DireccionesRegionales.Find(direccionRegionalID);
        }
    }
}
