/*
 * Stores evidence records through a context owned by this instance. Records can be read as a query
 * or by key, and are saved by inserting new ones or copying fields onto the stored row.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFEvidenciaRepository : IEvidenciasRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<Evidencia> Evidencias
        {
            get { return context.Evidencias; }
        }

        public Evidencia GetEvidenciaById(int evidenciaID)
        {
            return context.Evidencias.Find(evidenciaID);
        }

        public void GuardarEvidencia(Evidencia evidencia, string userId)
        {
            // ID zero inserts the entity as given; otherwise the tracked row is found and
            // overwritten field by field, and a missing row leaves nothing to change.
            if (evidencia.EvidenciaID == 0)
            {
                context.Evidencias.Add(evidencia);
            }
            else
            {
                Evidencia dbEntry = context.Evidencias.Find(evidencia.EvidenciaID);
                if (dbEntry != null)
                {
                    dbEntry.Descripcion = evidencia.Descripcion;
                    dbEntry.NombreArchivo = evidencia.NombreArchivo;
                    dbEntry.NombreExtension = evidencia.NombreExtension;
                    dbEntry.RutaEvidencia = evidencia.RutaEvidencia;
                    dbEntry.Estado = evidencia.Estado;
                    // On update, the editor recorded is the userId argument, not the incoming
                    // entity's UsuarioID.
                    dbEntry.UsuarioID = userId;
                    dbEntry.UltimaActualizacion = evidencia.UltimaActualizacion;
                }
            }
            context.SaveChanges();
        }
    }
}
