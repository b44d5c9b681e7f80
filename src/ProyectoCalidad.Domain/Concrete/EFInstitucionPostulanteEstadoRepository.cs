/*
 * Implements the empty applicant-state contract, so it holds no state or members.
 */
using ProyectoCalidad.Domain.Abstract;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFInstitucionPostulanteEstadoRepository : IInstitucionPostulanteEstadoRepository
    {
    }
}
