/*
 * Exposes awards and finds one either by nullable key or by its acronym.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IPremioRepository
    {
        IQueryable<Premio> Premio { get; }
        Premio GetPremioGetById(int? premioID);
        Premio GetPremioGetBySiglas(string siglas);
    }
}
