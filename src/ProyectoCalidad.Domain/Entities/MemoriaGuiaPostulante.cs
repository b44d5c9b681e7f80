/*
 * One memory file of an applicant institution for an award: file name, storage path, state text,
 * owning user and last update time.
 */
using System;

namespace ProyectoCalidad.Domain.Entities
{
    public class MemoriaGuiaPostulante
    {
        public int MemoriaGuiaPostulanteID { get; set; }
        public int InstitucionPostulanteID { get; set; }
        public int PremioID { get; set; }
        public string UserID { get; set; }
        public string NombreArchivo { get; set; }
        public string RutaMemoria { get; set; }
        public string Estado { get; set; }
        public DateTime? UltimaActualizacion { get; set; }
    }
}
