using System.Collections.Generic;

namespace Privenex.Advanced.Ratificacion.Entidades
{
    /// <summary>
    /// The answer of a can-ratify check: a message plus company and agent lists. The constructor
    /// starts both lists empty, so Count and Assert.Empty work without a null check unless a caller
    /// sets null.
    /// </summary>
    public class RespCanRatificar
    {
        public RespCanRatificar()
        {
            ListaEmpresas = new List<Empresa>();
            ListaAgentes = new List<agente>();
        }

        public string mensaje { get; set; }
        public List<Empresa> ListaEmpresas { get; set; }
        public List<agente> ListaAgentes { get; set; }
    }
}
