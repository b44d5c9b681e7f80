/*
 * Exposes examples as a queryable set for callers to filter.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IEjemplosRepository
    {
        IQueryable<Ejemplo> Ejemplo { get; }
    }
}
