/*
 * Holds one scheduled activity of an award: its text, status text, start and end times and an
 * active flag.
 */
using System;

namespace ProyectoCalidad.Domain.Entities
{
    public class Agendas
    {
        public int AgendasID { get; set; }
        public int PremioID { get; set; }
        public string Actividad { get; set; }
        public string EstadoActividad { get; set; }
        public DateTime FechaHoraInicio { get; set; }
        public DateTime FechaHoraFinal { get; set; }
        public bool IsActive { get; set; }
    }
}
