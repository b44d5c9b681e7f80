/*
 * One guide line for one applicant institution and award. Beside the ids it stores copies of the
 * criterion's and sub-criterion's code, description and weight and the example's code and
 * description, so the row carries its texts without joins.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ProyectoCalidad.Domain.Entities
{
    public class GuiaPostulantes
    {
        /// <summary>
        /// [Key] is required because GuiaPostulanteID matches neither Id nor GuiaPostulantesId, the
        /// names EF's key convention looks for.
        /// </summary>
        [Key]
        public int GuiaPostulanteID { get; set; }
        public int PremioID { get; set; }
        public int InstitucionPostulanteID { get; set; }
        public int GuiaID { get; set; }
        public int CriterioID { get; set; }
        public string CriterioCodigo { get; set; }
        public string CriterioNombre { get; set; }
        public string CriterioDescripcion { get; set; }
        public int CriterioPonderacion { get; set; }
        public int SubCriterioID { get; set; }
        public string SubCriterioCodigo { get; set; }
        public string SubCriterioDescripcion { get; set; }
        public int SubCriterioPonderacion { get; set; }
        public int EjemploID { get; set; }
        public string EmeploCodigo { get; set; }
        public string EmeploDescripcion { get; set; }
        public int? EquipoEvaluadorID { get; set; }
        public int? PremioPersonaID { get; set; }
        public DateTime? UltimaActualizacion { get; set; }
    }
}
