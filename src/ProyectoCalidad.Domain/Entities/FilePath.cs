/*
 * A file record with a name and an extension, collected by ApplicationUser.Files and
 * InstitucionPostulante.Files.
 */
namespace ProyectoCalidad.Domain.Entities
{
    public class FilePath
    {
        public int FilePathID { get; set; }
        public string FileName { get; set; }
        public string Extension { get; set; }
    }
}
