/*
 * Exposes evaluator teams as a queryable set for callers to filter.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IEquipoEvaluadorRepository
    {
        IQueryable<EquipoEvaluador> EquipoEvaluador { get; }
    }
}
