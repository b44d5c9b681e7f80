/*
 * Exposes public institutions (organisms) and finds one by nullable key or through the organism
 * linked to a user ID. It also saves one.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IInstitucionPublicaRepository
    {
        IQueryable<Organismo> Instituciones { get; }
        Organismo GetInstitucionById(int? organismoID);
        Organismo GetOrganismoByUserId(string userId);
        void GuardarInstitucionPublica(Organismo organismo);
    }
}
