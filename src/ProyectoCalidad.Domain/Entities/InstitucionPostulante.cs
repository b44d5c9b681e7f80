/*
 * One institution's entry to an award. It holds the institution and award guide, the user and
 * responsible official, contact data, the commitment letter path, a coordinator comment and a
 * state text. Files holds attached records, and both timestamps are nullable.
 */
using System;
using System.Collections.Generic;

namespace ProyectoCalidad.Domain.Entities
{
    public class InstitucionPostulante
    {
        public int InstitucionPostulanteID { get; set; }
        public int InstitucionID { get; set; }
        public string InstitucionNombre { get; set; }
        public int PremioID { get; set; }
        public int PremioGuiaID { get; set; }
        public string UserID { get; set; }
        public string Estado { get; set; }
        public int FuncionarioID { get; set; }
        public string FucionarioResponsable { get; set; }
        public string MaximaAutoridad { get; set; }
        public string DireccionFisica { get; set; }
        public string Telefono { get; set; }
        public string Email { get; set; }
        public string RutaCartaCompromiso { get; set; }
        public string ComentarioCoordinador { get; set; }
        public DateTime? FechaCreacion { get; set; }
        public DateTime? UltimaActualizacion { get; set; }
        public virtual ICollection<FilePath> Files { get; set; }
    }
}
