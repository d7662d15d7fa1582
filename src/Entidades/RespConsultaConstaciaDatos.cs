/*
 * Two strings, Apellido and Nombres, each null until set.
 */
namespace Privenex.Advanced.Ratificacion.Entidades
{
    public class RespConsultaConstaciaDatos
    {
        public string Apellido { get; set; }
        public string Nombres { get; set; }
    }
}
