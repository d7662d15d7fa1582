namespace Privenex.Advanced.Ratificacion.Entidades
{
    /// <summary>
    /// An agent option with a description and a code; as with Empresa, the constructor takes
    /// description before code.
    /// </summary>
    public class agente
    {
        public agente(string descripcion, string codigo)
        {
            Descripcion = descripcion;
            Codigo = codigo;
        }

        public string Descripcion { get; set; }
        public string Codigo { get; set; }
    }
}
