/*
 * A company option with a description and a code; the constructor takes description first, then
 * code.
 */
namespace Privenex.Advanced.Ratificacion.Entidades
{
    public class Empresa
    {
        public Empresa(string descripcion, string codigo)
        {
            Descripcion = descripcion;
            Codigo = codigo;
        }

        public string Descripcion { get; set; }
        public string Codigo { get; set; }
    }
}
