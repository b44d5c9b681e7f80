/*
 * Carries three settable string values, tipo, mensaje and texto, and has no behavior.
 */
using System.Web;

namespace ProyectoCalidad.WebUI.Models
{
   public class Mensajes
    {
       public string tipo { get; set; }

       public string mensaje { get; set; }

       public string texto { get; set; }
    }
}
