/*
 * Holds two small view models: a count with three flags, and a single purpose string.
 */
using System.Web;

namespace WebPublico.WebUI.Models
{
    public class LimiteUsuariosViewModel
    {
       public int cantidad { get; set; }
        public bool HasCoordinado { get; set; }
        public bool Has { get; set; }
        /// <summary>
        /// Defaults to true, so it reads as active unless code sets it to false.
        /// </summary>
        public bool PremioIsActive { get; set; } = true;
    }

    public class FactorViewModel
    {
        public string Purpose { get; set; }
    }
}
