/*
 * Holds one string, idPersona, null until set and never validated.
 */
namespace Privenex.Advanced.Ratificacion.Entidades
{
    public class ConsultaConstaciaDatos
    {
        public string idPersona { get; set; }
    }
}
