/*
 * Names three awards by the fixed numbers 1, 2 and 3, so they can be compared with PremioID
 * values.
 */
namespace ProyectoCalidad.Domain.Entities
{
    public static class Enums
    {
        public enum Premio { Dominicana = 1, Santiago = 2, Iberoamericano = 3 }
    }
}
