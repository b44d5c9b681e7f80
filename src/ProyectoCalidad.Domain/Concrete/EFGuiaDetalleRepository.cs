/*
 * Maintains the rows that link a guide to its criteria, subcriteria and examples. It exposes those
 * catalogs from the same context, so selections come from one source. Rows are created active,
 * edited in place, and deactivated rather than deleted.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFGuiaDetalleRepository : IGuiaDetalleRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<GuiaDetalle> GuiaDetalle
        {
            get { return context.GuiaDetalles; }
        }

        public IQueryable<Guia> Guia
        {
            get { return context.Guias; }
        }

        public IQueryable<Criterio> Criterios
        {
            get { return context.Criterios; }
        }

        public IQueryable<SubCriterio> SubCriterios
        {
            get { return context.SubCriterios; }
        }

        public IQueryable<Ejemplo> Ejemplos
        {
            get { return context.Ejemplos; }
        }

        public void GuardarGuiaDetalle(GuiaDetalle guiaDetalle)
        {
            // New rows are forced active regardless of what the caller set.
            if (guiaDetalle.GuiaDetalleID == 0)
            {
                guiaDetalle.Estado = true;
                context.GuiaDetalles.Add(guiaDetalle);
            }
            else
            {
                GuiaDetalle dbEntry = context.GuiaDetalles.Find(guiaDetalle.GuiaDetalleID);
                if (dbEntry != null)
                {
                    // Updating changes only the four links; Estado is left as stored, so an
                    // inactivated row stays inactive after an edit.
                    dbEntry.GuiaID = guiaDetalle.GuiaID;
                    dbEntry.CriterioID = guiaDetalle.CriterioID;
                    dbEntry.SubCriterioID = guiaDetalle.SubCriterioID;
                    dbEntry.EjemploID = guiaDetalle.EjemploID;
                }
            }
            context.SaveChanges();
        }

        /// <summary>
        /// Soft delete: sets Estado to false and saves only when the row exists; an unknown ID is
        /// ignored.
        /// </summary>
        public void InactivarGuiaDetalle(int guiaDetalleID)
        {
            GuiaDetalle dbEntry = context.GuiaDetalles.Find(guiaDetalleID);
            if (dbEntry != null)
            {
                dbEntry.Estado = false;
                context.SaveChanges();
            }
        }
    }
}
