/*
 * Reads guides and assembles one guide with its ordered criteria.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFGuiaRepository : IGuiaRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<Guia> Guias
        {
            get { return context.Guias; }
        }

        public Guia GuiaCompleta(int guiaID)
        {
            Guia guia = context.Guias.Find(guiaID);
            if (guia != null)
            {
                // Criteria are loaded by GuiaID and sorted by Codigo before being set on the
                // guide; a missing guide returns null with no criteria query.
                guia.Criterios = context.Criterios.Where(x => x.GuiaID == guiaID).OrderBy(x => x.Codigo).ToList();
            }
            return guia;
        }
    }
}
