/*
 * Exposes educational districts as a queryable set that callers filter before it executes.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IDistritoEducativoRepository
    {
        IQueryable<DistritoEducativo> DistritosEducativos { get; }
    }
}
