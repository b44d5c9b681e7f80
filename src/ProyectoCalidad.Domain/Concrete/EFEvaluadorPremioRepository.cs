/*
 * Reads and writes evaluator-to-award assignments through a context this instance keeps. Lookups
 * by user ID join assignments to awards. Saving inserts or updates depending on whether the ID is
 * zero, then commits everything pending in that context.
 */
using System.Collections.Generic;
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFEvaluadorPremioRepository : IEvaluadorPremioRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<EvaluadorPremio> EvaluadoresPorPremio
        {
            get { return context.EvaluadoresPremio; }
        }

        public EvaluadorPremio GetEvaluadorPremioById(int evaluadorPremioID)
        {
            return context.EvaluadoresPremio.Find(evaluadorPremioID);
        }

        /// <summary>
        /// Delegates to PremiosDelEvaluador, the same query the external lookup uses.
        /// </summary>
        public List<Premio> EvaluadoresInternosPremio(string usuarioID)
        {
            return PremiosDelEvaluador(usuarioID);
        }

        public List<Premio> EvaluadoresExternosPremio(string usuarioID)
        {
            return PremiosDelEvaluador(usuarioID);
        }

        /// <summary>
        /// Joins assignments to awards on PremioID, keeps only this user's rows and removes
        /// repeats. A user assigned twice to one award therefore gets it once, and assignments with
        /// no matching award drop out of the join.
        /// </summary>
        private List<Premio> PremiosDelEvaluador(string usuarioID)
        {
            return (from e in context.EvaluadoresPremio
                    join p in context.Premios on e.PremioID equals p.PremioID
                    where e.UsuarioID == usuarioID
                    select p).Distinct().ToList();
        }

        public void GuardarEvaluadorPermio(EvaluadorPremio evaluadorPremio, string userId)
        {
            // A zero ID marks a new assignment to insert; any other ID updates the stored row, and
            // an unknown ID changes nothing.
            if (evaluadorPremio.EvaluadorPremioID == 0)
            {
                context.EvaluadoresPremio.Add(evaluadorPremio);
            }
            else
            {
                EvaluadorPremio dbEntry = context.EvaluadoresPremio.Find(evaluadorPremio.EvaluadorPremioID);
                if (dbEntry != null)
                {
                    dbEntry.UsuarioID = evaluadorPremio.UsuarioID;
                    dbEntry.PremioID = evaluadorPremio.PremioID;
                    dbEntry.EquipoEvaluadorID = evaluadorPremio.EquipoEvaluadorID;
                    dbEntry.IsActive = evaluadorPremio.IsActive;
                    dbEntry.compromiso = evaluadorPremio.compromiso;
                }
            }
            context.SaveChanges();
        }
    }
}
