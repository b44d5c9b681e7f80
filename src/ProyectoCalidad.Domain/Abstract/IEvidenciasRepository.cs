/*
 * Exposes evidence records, finds one by key, and saves one together with the acting user's ID.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IEvidenciasRepository
    {
        IQueryable<Evidencia> Evidencias { get; }
        Evidencia GetEvidenciaById(int evidenciaID);
        void GuardarEvidencia(Evidencia evidencia, string userId);
    }
}
