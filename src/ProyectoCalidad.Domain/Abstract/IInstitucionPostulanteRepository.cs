/*
 * Covers institutions' applications to awards: queries, lookups by key or by organism, and a check
 * for an existing application to an active award. It also saves applications and changes their
 * state. Per-criterion progress is computed from lists the caller has already loaded, not from
 * IDs.
 */
using System.Collections.Generic;
using WebPublico.WebUI.Models;
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IInstitucionPostulanteRepository
    {
        IQueryable<InstitucionPostulante> InstitucionPostulantes { get; }
        InstitucionPostulante GetInstitucionPostulanteById(int institucionPostulanteID);
        IQueryable<InstitucionPostulante> GetAllInstitucionPostulanteByOrganismoId(int organismoID);
        bool ValidateExisteInstitucionPostulanteAndPremioActivo(int organismoID, int premioID);
        void GuardarInstitucionPostulante(InstitucionPostulante institucionPostulante);
        void CambiarEstado(int institucionPostulanteID, string estado, string userId);
        List<ProgresBarViewModel> ProgressBar(List<Criterio> criterios, List<GuiaPostulantes> guia);
    }
}
