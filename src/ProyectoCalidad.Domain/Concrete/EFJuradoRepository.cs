/*
 * Reads and saves Jurado rows through one EF context that the repository creates for itself and
 * keeps for its whole life. The Jurado property hands callers a deferred query to filter.
 * GuardarJurado inserts when the key is zero; otherwise it copies the five editable fields onto
 * the stored row. Either way it then saves.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFJuradoRepository : IJuradoRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<Jurado> Jurado
        {
            get { return context.Jurados; }
        }

        public Jurado GetJuradoByUsuarioId(string usuarioId)
        {
            return context.Jurados.FirstOrDefault(x => x.UsuarioId == usuarioId);
        }

        public void GuardarJurado(Jurado jurado)
        {
            if (jurado.JuradoID == 0)
            {
                context.Jurados.Add(jurado);
            }
            else
            {
                Jurado dbEntry = context.Jurados.Find(jurado.JuradoID);
                // A non-zero JuradoID with no stored row changes nothing, though SaveChanges still
                // runs.
                if (dbEntry != null)
                {
                    dbEntry.UsuarioId = jurado.UsuarioId;
                    dbEntry.PremioID = jurado.PremioID;
                    dbEntry.Estado = jurado.Estado;
                    dbEntry.Presidente = jurado.Presidente;
                    dbEntry.compromiso = jurado.compromiso;
                }
            }
            context.SaveChanges();
        }
    }
}
