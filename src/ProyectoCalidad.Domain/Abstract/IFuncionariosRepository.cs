/*
 * Exposes officials, finds one by a nullable key, and saves one, inserting or updating according
 * to its ID.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IFuncionariosRepository
    {
        IQueryable<Funcionario> Funcionarios { get; }
        Funcionario GetFuncionarioById(int? funcionarioID);
        void GuardarFuncionario(Funcionario funcionario);
    }
}
