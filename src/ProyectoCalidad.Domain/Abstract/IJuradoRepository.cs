/*
 * Exposes jury members, finds one by user ID, and saves one.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IJuradoRepository
    {
        IQueryable<Jurado> Jurado { get; }
        Jurado GetJuradoByUsuarioId(string usuarioId);
        void GuardarJurado(Jurado jurado);
    }
}
