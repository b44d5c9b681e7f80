/*
 * Exposes regional directorates as a queryable set, plus a lookup of one row by its integer key.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IDireccionRegionalRepository
    {
        IQueryable<DireccionRegional> DireccionesRegionales { get; }
        DireccionRegional GetDireccionRegionalByID(int direccionRegionalID);
    }
}
