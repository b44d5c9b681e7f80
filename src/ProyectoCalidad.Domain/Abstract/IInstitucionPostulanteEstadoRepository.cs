/*
 * Declares an empty repository contract, so implementing it requires no members.
 */
namespace ProyectoCalidad.Domain.Abstract
{
    public interface IInstitucionPostulanteEstadoRepository
    {
    }
}
