/*
 * Exposes applicant guide scores as a queryable list and saves one score record.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IGuiaPostulantePuntuacionPPCRepository
    {
        IQueryable<GuiaPostulantePuntuacionPPC> Lista { get; }
        void Guardar(GuiaPostulantePuntuacionPPC puntuacion);
    }
}
