/*
 * Pairs an uploaded file with a document-type ID for form binding.
 */
using System.Web;

namespace WebPublico.WebUI.Models
{
    public class EvidenciaTipoDocumentoModel
    {
        public int TipoDocumentoID { get; set; }
        public HttpPostedFileBase Evidencia { get; set; }
    }
}
