/*
 * A broker entry: a Cuit and a Nombre, both plain settable strings.
 */
namespace Privenex.Advanced.Ratificacion.Entidades
{
    public class Despachante
    {
        public string Cuit { get; set; }
        public string Nombre { get; set; }
    }
}
