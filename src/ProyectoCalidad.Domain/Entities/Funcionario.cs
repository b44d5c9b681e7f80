/*
 * An official with name, surnames and position, plus a FullName that is stored separately rather
 * than computed from them.
 */
namespace ProyectoCalidad.Domain.Entities
{
    public class Funcionario
    {
        public int FuncionarioID { get; set; }
        public string Nombre { get; set; }
        public string Apellidos { get; set; }
        public string Cargo { get; set; }
        public string FullName { get; set; }
    }
}
