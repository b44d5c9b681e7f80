/*
 * Exposes guides and loads one guide together with its criteria.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IGuiaRepository
    {
        IQueryable<Guia> Guias { get; }
        Guia GuiaCompleta(int guiaID);
    }
}
