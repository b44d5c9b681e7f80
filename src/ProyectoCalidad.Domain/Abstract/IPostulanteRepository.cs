/*
 * Exposes applicants as a queryable set and saves one applicant.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IPostulanteRepository
    {
        IQueryable<Postulante> Postulantes { get; }
        void Guardar(Postulante postulante);
    }
}
