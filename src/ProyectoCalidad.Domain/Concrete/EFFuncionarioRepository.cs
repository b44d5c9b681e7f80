/*
 * Reads and saves officials through a context this instance keeps. Saving inserts when the ID is
 * zero and otherwise copies names and position onto the stored row.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFFuncionarioRepository : IFuncionariosRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<Funcionario> Funcionarios
        {
            get { return context.Funcionarios; }
        }

        public Funcionario GetFuncionarioById(int? funcionarioID)
        {
            // Uses a query instead of Find so the nullable ID can be compared; unlike Find, it
            // always goes to the database.
            return context.Funcionarios.FirstOrDefault(x => x.FuncionarioID == funcionarioID);
        }

        public void GuardarFuncionario(Funcionario funcionario)
        {
            if (funcionario.FuncionarioID == 0)
            {
                context.Funcionarios.Add(funcionario);
            }
            else
            {
                Funcionario dbEntry = context.Funcionarios.Find(funcionario.FuncionarioID);
                if (dbEntry != null)
                {
                    dbEntry.Nombre = funcionario.Nombre;
                    dbEntry.Apellidos = funcionario.Apellidos;
                    dbEntry.Cargo = funcionario.Cargo;
                    // FullName is copied as sent, not rebuilt from Nombre and Apellidos, so
                    // callers must keep it consistent.
                    dbEntry.FullName = funcionario.FullName;
                }
            }
            context.SaveChanges();
        }
    }
}
