/*
 * Reads and saves Postulante rows through the repository's own EF context. Guardar adds the entity
 * when PostulanteID is zero; otherwise it copies PremioID, UserID and both flags onto the stored
 * row. SaveChanges runs either way.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFPostulanteRepository : IPostulanteRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<Postulante> Postulantes
        {
            get { return context.Postulantes; }
        }

        public void Guardar(Postulante postulante)
        {
            if (postulante.PostulanteID == 0)
            {
                context.Postulantes.Add(postulante);
            }
            else
            {
                // The Usuario and Premio navigation properties are not copied, so relinking is
                // done through UserID and PremioID.
                Postulante dbEntry = context.Postulantes.Find(postulante.PostulanteID);
                if (dbEntry != null)
                {
                    dbEntry.PremioID = postulante.PremioID;
                    dbEntry.UserID = postulante.UserID;
                    dbEntry.IsActive = postulante.IsActive;
                    dbEntry.IsManager = postulante.IsManager;
                }
            }
            context.SaveChanges();
        }
    }
}
