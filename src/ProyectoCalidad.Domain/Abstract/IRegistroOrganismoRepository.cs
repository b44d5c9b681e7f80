/*
 * Exposes organism registrations as a queryable list, finds one by an organism ID, and saves one.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IRegistroOrganismoRepository
    {
        IQueryable<RegistroOrganismo> RegitroOrganismoLista { get; }
        RegistroOrganismo GetrRegistroOrganismoById(int organismoID);
        void GuardarRegistroOrganismo(RegistroOrganismo registroOrganismo);
    }
}
