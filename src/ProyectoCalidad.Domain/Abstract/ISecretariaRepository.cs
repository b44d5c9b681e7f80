/*
 * Exposes secretariats as a queryable set and saves one secretariat.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface ISecretariaRepository
    {
        IQueryable<Secretaria> Secretarias { get; }
        void GuardarSecretaria(Secretaria secretaria);
    }
}
