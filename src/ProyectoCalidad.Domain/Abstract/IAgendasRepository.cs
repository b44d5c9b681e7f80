/*
 * Exposes agenda records as a queryable set that callers filter before it runs.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IAgendasRepository
    {
        IQueryable<Agendas> Agendas { get; }
    }
}
