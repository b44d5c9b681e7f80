/*
 * One evidence file of an applicant institution for an example in its guide. It records the
 * evidence number, description, file name, extension, storage path, user and a state text.
 * FechaAgregada is required, while UltimaActualizacion may be null.
 */
using System;

namespace ProyectoCalidad.Domain.Entities
{
    public class Evidencia
    {
        public int EvidenciaID { get; set; }
        public int InstitucionPostulanteID { get; set; }
        public int GuiaPostulanteID { get; set; }
        public int EjemploID { get; set; }
        public int NumeroEvidencia { get; set; }
        public string Descripcion { get; set; }
        public string NombreArchivo { get; set; }
        public string NombreExtension { get; set; }
        public string RutaEvidencia { get; set; }
        public string UsuarioID { get; set; }
        public string Estado { get; set; }
        public DateTime FechaAgregada { get; set; }
        public DateTime? UltimaActualizacion { get; set; }
    }
}
