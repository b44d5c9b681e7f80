/*
 * Stores per-row applicant guide scores, pre and post, through a context owned by this instance.
 * New records are inserted as given; existing ones are updated selectively.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFGuiaPostulantePuntuacionPPCRepository : IGuiaPostulantePuntuacionPPCRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<GuiaPostulantePuntuacionPPC> Lista
        {
            get { return context.GuiaPostulantePuntuacionesPPC; }
        }

        public void Guardar(GuiaPostulantePuntuacionPPC puntuacion)
        {
            if (puntuacion.GuiaPostulantePuntuacionPPCID == 0)
            {
                context.GuiaPostulantePuntuacionesPPC.Add(puntuacion);
            }
            else
            {
                GuiaPostulantePuntuacionPPC dbEntry = context.GuiaPostulantePuntuacionesPPC.Find(puntuacion.GuiaPostulantePuntuacionPPCID);
                if (dbEntry != null)
                {
                    // Cada acción trae una sola de las dos puntuaciones: la otra (0) queda como estaba.
                    if (puntuacion.PuntuacionPostulantePre != 0) dbEntry.PuntuacionPostulantePre = puntuacion.PuntuacionPostulantePre;
                    // Example: with a stored Pre of 3 and Post of 5, an incoming Pre of 0 and Post
                    // of 4 leaves Pre at 3 and Post at 4.
                    if (puntuacion.PuntuacionPostulantePost != 0) dbEntry.PuntuacionPostulantePost = puntuacion.PuntuacionPostulantePost;
                    // The modification stamp, state and user are copied every time, even when both
                    // scores arrive as zero.
                    dbEntry.Modificacion = puntuacion.Modificacion;
                    dbEntry.Estado = puntuacion.Estado;
                    dbEntry.UserId = puntuacion.UserId;
                }
            }
            context.SaveChanges();
        }
    }
}
