/*
 * Exposes evaluator-to-award assignments and finds one by key. It lists the awards tied to a user
 * ID in two ways, and saves an assignment together with the acting user's ID.
 */
using System.Collections.Generic;
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IEvaluadorPremioRepository
    {
        IQueryable<EvaluadorPremio> EvaluadoresPorPremio { get; }
        EvaluadorPremio GetEvaluadorPremioById(int evaluadorPremioID);
        List<Premio> EvaluadoresInternosPremio(string usuarioID);
        List<Premio> EvaluadoresExternosPremio(string usuarioID);
        void GuardarEvaluadorPermio(EvaluadorPremio evaluadorPremio, string userId);
    }
}
