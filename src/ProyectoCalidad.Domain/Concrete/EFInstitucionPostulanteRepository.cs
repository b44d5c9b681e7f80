/*
 * Manages institutions' applications to awards through a context that this instance creates and
 * keeps. It reads applications by key or by organism, and checks for an application to an active
 * award by joining awards. Applications are saved by insert or by field-by-field update, and a
 * state change touches only state and user. ProgressBar works purely in memory on lists the caller
 * has already loaded, turning guide rows into per-criterion percentages.
 */
using System.Collections.Generic;
using WebPublico.WebUI.Models;
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFInstitucionPostulanteRepository : IInstitucionPostulanteRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<InstitucionPostulante> InstitucionPostulantes
        {
            get { return context.InstitucionPostulantes; }
        }

        public InstitucionPostulante GetInstitucionPostulanteById(int institucionPostulanteID)
        {
            return context.InstitucionPostulantes.Find(institucionPostulanteID);
        }

        public IQueryable<InstitucionPostulante> GetAllInstitucionPostulanteByOrganismoId(int organismoID)
        {
            // Returns a deferred query on InstitucionID; nothing runs until the caller enumerates
            // it, and it runs on this instance's context.
            return context.InstitucionPostulantes.Where(x => x.InstitucionID == organismoID);
        }

        public bool ValidateExisteInstitucionPostulanteAndPremioActivo(int organismoID, int premioID)
        {
            // True only when some application matches both organism and award and the joined award
            // has Estado set; an application whose award is inactive or missing makes it false.
            return (from i in context.InstitucionPostulantes
                    join p in context.Premios on i.PremioID equals p.PremioID
                    where i.InstitucionID == organismoID && i.PremioID == premioID && p.Estado
                    select i).Any();
        }

        public void GuardarInstitucionPostulante(InstitucionPostulante institucionPostulante)
        {
            // A zero ID inserts; otherwise the stored row receives every listed field, and an
            // unknown ID saves nothing new.
            if (institucionPostulante.InstitucionPostulanteID == 0)
            {
                context.InstitucionPostulantes.Add(institucionPostulante);
            }
            else
            {
                InstitucionPostulante dbEntry = context.InstitucionPostulantes.Find(institucionPostulante.InstitucionPostulanteID);
                if (dbEntry != null)
                {
                    dbEntry.InstitucionID = institucionPostulante.InstitucionID;
                    dbEntry.InstitucionNombre = institucionPostulante.InstitucionNombre;
                    dbEntry.PremioID = institucionPostulante.PremioID;
                    dbEntry.PremioGuiaID = institucionPostulante.PremioGuiaID;
                    dbEntry.UserID = institucionPostulante.UserID;
                    dbEntry.Estado = institucionPostulante.Estado;
                    dbEntry.FuncionarioID = institucionPostulante.FuncionarioID;
                    dbEntry.FucionarioResponsable = institucionPostulante.FucionarioResponsable;
                    dbEntry.MaximaAutoridad = institucionPostulante.MaximaAutoridad;
                    dbEntry.DireccionFisica = institucionPostulante.DireccionFisica;
                    dbEntry.Telefono = institucionPostulante.Telefono;
                    dbEntry.Email = institucionPostulante.Email;
                    dbEntry.RutaCartaCompromiso = institucionPostulante.RutaCartaCompromiso;
                    dbEntry.UltimaActualizacion = institucionPostulante.UltimaActualizacion;
                }
            }
            context.SaveChanges();
        }

        public void CambiarEstado(int institucionPostulanteID, string estado, string userId)
        {
            // Only Estado and UserID change; an unknown ID returns without calling SaveChanges.
            InstitucionPostulante dbEntry = context.InstitucionPostulantes.Find(institucionPostulanteID);
            if (dbEntry != null)
            {
                dbEntry.Estado = estado;
                dbEntry.UserID = userId;
                context.SaveChanges();
            }
        }

        // Avance de la guía por criterio: la parte de los ejemplos de la guía ya trabajados
        // (actualizados por la institución) que corresponde a cada criterio; la suma es el total.
        public List<ProgresBarViewModel> ProgressBar(List<Criterio> criterios, List<GuiaPostulantes> guia)
        {
            var progress = new List<ProgresBarViewModel>();
            // An empty criteria list yields an empty result.
            foreach (var criterio in criterios)
            {
                int trabajados = guia.Count(x => x.CriterioID == criterio.CriterioID && x.UltimaActualizacion != null);
                // The denominator is every guide row, not just this criterion's: with 10 rows, 3
                // worked rows under criterion A give 100 * 3 / 10 = 30. An empty guide list gives
                // 0 instead of dividing by zero.
                progress.Add(new ProgresBarViewModel
                {
                    Criterio = criterio.Nombre,
                    porcentaje = guia.Count == 0 ? 0 : 100f * trabajados / guia.Count
                });
            }
            return progress;
        }
    }
}
