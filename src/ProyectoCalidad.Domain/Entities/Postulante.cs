/*
 * Ties a user to an award as an applicant, with active and manager flags. The virtual Usuario and
 * Premio properties allow EF lazy loading.
 */
namespace ProyectoCalidad.Domain.Entities
{
    public class Postulante
    {
        public int PostulanteID { get; set; }
        public int PremioID { get; set; }
        public string UserID { get; set; }
        public bool IsActive { get; set; }
        public bool IsManager { get; set; }
        public virtual ApplicationUser Usuario { get; set; }
        public virtual Premio Premio { get; set; }
    }
}
