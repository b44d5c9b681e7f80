/*
 * Empty interface with no members; EFPremioPersonasRepository implements it.
 */
namespace ProyectoCalidad.Domain.Abstract
{
    public interface IPremioPersonasRepository
    {
    }
}
