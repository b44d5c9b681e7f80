/*
 * Gathers what guide-detail editing needs: the detail rows, the guides, criteria, subcriteria and
 * examples to pick from, and operations to save a row or mark it inactive.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IGuiaDetalleRepository
    {
        IQueryable<GuiaDetalle> GuiaDetalle { get; }
        IQueryable<Guia> Guia { get; }
        IQueryable<Criterio> Criterios { get; }
        IQueryable<SubCriterio> SubCriterios { get; }
        IQueryable<Ejemplo> Ejemplos { get; }
        void GuardarGuiaDetalle(GuiaDetalle guiaDetalle);
        void InactivarGuiaDetalle(int guiaDetalleID);
    }
}
