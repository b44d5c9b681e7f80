/*
 * Exposes criteria as a queryable set for callers to filter and order.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface ICriteriosRepository
    {
        IQueryable<Criterio> Criterios { get; }
    }
}
