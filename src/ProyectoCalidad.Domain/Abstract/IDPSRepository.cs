/*
 * Exposes DPS records as a queryable set for callers to filter.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IDPSRepository
    {
        IQueryable<DPS> DPS { get; }
    }
}
