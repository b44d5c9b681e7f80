using System;

namespace ProyectoCalidad.Domain.Entities
{
    // Una institución registrada es una institución: las mismas filas que Organismo.
    public class RegistroOrganismo : Organismo
    {
        public string Longitud { get; set; }
        public DateTime? FechaCierre { get; set; }
    }
}
