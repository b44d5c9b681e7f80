/*
 * Gathers an applicant's guide rows with the guides, awards, examples, evaluator teams and award
 * persons used alongside them, and saves a row with the acting user's ID.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IGuiaPostulantesRepository
    {
        IQueryable<GuiaPostulantes> GuiaPostulantes { get; }
        IQueryable<Guia> Guia { get; }
        IQueryable<Premio> Premio { get; }
        IQueryable<Ejemplo> Ejemplos { get; }
        IQueryable<EquipoEvaluador> EquipoEvaluador { get; }
        IQueryable<PremioPersonas> PremioPersonas { get; }
        void GuardarGuiaPostulante(GuiaPostulantes guiaPostulante, string userId);
    }
}
