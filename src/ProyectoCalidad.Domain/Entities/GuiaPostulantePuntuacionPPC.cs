/*
 * Holds one applicant institution's two integer scores, PuntuacionPostulantePre and
 * PuntuacionPostulantePost, for a sub-criterion of its guide. It also stores the user who set
 * them, an active flag and the creation and modification times.
 */
using System;

namespace ProyectoCalidad.Domain.Entities
{
    public class GuiaPostulantePuntuacionPPC
    {
        public int GuiaPostulantePuntuacionPPCID { get; set; }
        public int InstitucionPostulanteID { get; set; }
        public int GuiaPostulanteID { get; set; }
        public int CriterioID { get; set; }
        public int SubCriterioID { get; set; }
        public int PuntuacionPostulantePre { get; set; }
        public int PuntuacionPostulantePost { get; set; }
        public string UserId { get; set; }
        public bool Estado { get; set; }
        public DateTime Creacion { get; set; }
        public DateTime Modificacion { get; set; }
    }
}
