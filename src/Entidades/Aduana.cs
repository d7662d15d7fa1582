/*
 * A customs office record: a code and a description, both settable strings.
 */
namespace Privenex.Advanced.Ratificacion.Entidades
{
    public class Aduana
    {
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
    }
}
