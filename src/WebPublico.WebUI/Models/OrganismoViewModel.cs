/*
 * Groups an Organismo, a list of InstitucionPostulante records and one Premio, so that a single
 * view can show them together.
 */
using ProyectoCalidad.Domain.Entities;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.UI;

namespace WebPublico.WebUI.Models
{
    public class OrganismoViewModel
    {
        public Organismo Organismo { set; get; }
        public List<InstitucionPostulante> InstitucionesPostulantes { set; get; }
        public Premio Premio { get; set; }
    }
}
