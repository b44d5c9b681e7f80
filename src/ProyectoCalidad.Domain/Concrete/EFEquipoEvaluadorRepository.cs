/*
 * Serves evaluator teams from the EquiposEvaluadores set of a context this instance creates and
 * keeps.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFEquipoEvaluadorRepository : IEquipoEvaluadorRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<EquipoEvaluador> EquipoEvaluador
        {
            get { return context.EquiposEvaluadores; }
        }
    }
}
