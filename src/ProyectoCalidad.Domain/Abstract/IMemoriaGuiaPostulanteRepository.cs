/*
 * Exposes guide memories, finds one by its own key or by the applying institution, and saves one
 * with the acting user's ID.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IMemoriaGuiaPostulanteRepository
    {
        IQueryable<MemoriaGuiaPostulante> Memorias { get; }
        MemoriaGuiaPostulante GetMemoriaById(int memoriaID);
        MemoriaGuiaPostulante GetMemoriaByPostulanteId(int institucionPostulanteID);
        void GuardareMemoria(MemoriaGuiaPostulante memoria, string userId);
    }
}
