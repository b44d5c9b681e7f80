/*
 * Exposes award-guide links as a queryable set and finds one link by key.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IPremioGuiaRepository
    {
        IQueryable<PremioGuia> PremioGuiaList { get; }
        PremioGuia GetPremioGuiaById(int premioGuiaID);
    }
}
