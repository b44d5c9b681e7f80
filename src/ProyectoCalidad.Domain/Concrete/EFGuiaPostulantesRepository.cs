/*
 * Keeps an applicant's guide rows and exposes the guides, awards, examples, evaluator teams and
 * award persons from the same context, so related lookups share one unit of work. Saving inserts
 * when the ID is zero and otherwise updates a few fields on the stored row.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFGuiaPostulantesRepository : IGuiaPostulantesRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<GuiaPostulantes> GuiaPostulantes
        {
            get { return context.GuiaPostulantes; }
        }

        public IQueryable<Guia> Guia
        {
            get { return context.Guias; }
        }

        public IQueryable<Premio> Premio
        {
            get { return context.Premios; }
        }

        public IQueryable<Ejemplo> Ejemplos
        {
            get { return context.Ejemplos; }
        }

        public IQueryable<EquipoEvaluador> EquipoEvaluador
        {
            get { return context.EquiposEvaluadores; }
        }

        public IQueryable<PremioPersonas> PremioPersonas
        {
            get { return context.PremioPersonas; }
        }

        public void GuardarGuiaPostulante(GuiaPostulantes guiaPostulante, string userId)
        {
            if (guiaPostulante.GuiaPostulanteID == 0)
            {
                context.GuiaPostulantes.Add(guiaPostulante);
            }
            else
            {
                GuiaPostulantes dbEntry = context.GuiaPostulantes.Find(guiaPostulante.GuiaPostulanteID);
                if (dbEntry != null)
                {
                    // On update, only the evaluator team, award person and last-update stamp
                    // change; everything else on the stored row stays as it was.
                    dbEntry.EquipoEvaluadorID = guiaPostulante.EquipoEvaluadorID;
                    dbEntry.PremioPersonaID = guiaPostulante.PremioPersonaID;
                    // A non-null UltimaActualizacion is what ProgressBar counts as a worked row.
                    dbEntry.UltimaActualizacion = guiaPostulante.UltimaActualizacion;
                }
            }
            context.SaveChanges();
        }
    }
}
