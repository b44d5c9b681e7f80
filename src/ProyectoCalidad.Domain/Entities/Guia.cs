/*
 * An evaluation guide with a description and an active flag. Its criteria come through the virtual
 * Criterios collection, which EF can lazy-load.
 */
using System.Collections.Generic;

namespace ProyectoCalidad.Domain.Entities
{
    public class Guia
    {
        public int GuiaID { get; set; }
        public string Descripcion { get; set; }
        public bool Estado { get; set; }
        public virtual ICollection<Criterio> Criterios { get; set; }
    }
}
