/*
 * Stores MemoriaGuiaPostulante file records of applicant institutions through one EF context owned
 * by the repository. Rows are found by key or by institution. GuardareMemoria either adds a new
 * row or overwrites the file name, path, state, user and timestamp of the stored one, then calls
 * SaveChanges once.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFMemoriaGuiaPostulanteRepository : IMemoriaGuiaPostulanteRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<MemoriaGuiaPostulante> Memorias
        {
            get { return context.Memorias; }
        }

        public MemoriaGuiaPostulante GetMemoriaById(int memoriaID)
        {
            return context.Memorias.Find(memoriaID);
        }

        /// <summary>
        /// An institution may own several rows, and ordering by descending key returns the highest
        /// id: ids 3 and 7 give 7. With no rows the result is null.
        /// </summary>
        public MemoriaGuiaPostulante GetMemoriaByPostulanteId(int institucionPostulanteID)
        {
            return context.Memorias.Where(x => x.InstitucionPostulanteID == institucionPostulanteID)
                .OrderByDescending(x => x.MemoriaGuiaPostulanteID).FirstOrDefault();
        }

        public void GuardareMemoria(MemoriaGuiaPostulante memoria, string userId)
        {
            if (memoria.MemoriaGuiaPostulanteID == 0)
            {
                context.Memorias.Add(memoria);
            }
            else
            {
                MemoriaGuiaPostulante dbEntry = context.Memorias.Find(memoria.MemoriaGuiaPostulanteID);
                if (dbEntry != null)
                {
                    dbEntry.NombreArchivo = memoria.NombreArchivo;
                    dbEntry.RutaMemoria = memoria.RutaMemoria;
                    dbEntry.Estado = memoria.Estado;
                    // On update the owner comes from the userId argument rather than
                    // memoria.UserID. On insert the argument is ignored and memoria.UserID is
                    // stored as given.
                    dbEntry.UserID = userId;
                    dbEntry.UltimaActualizacion = memoria.UltimaActualizacion;
                }
            }
            context.SaveChanges();
        }
    }
}
