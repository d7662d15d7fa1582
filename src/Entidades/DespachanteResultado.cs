/*
 * A list of Despachante with a Total that is set separately, not derived from the list.
 */
using System.Collections.Generic;

namespace Privenex.Advanced.Ratificacion.Entidades
{
    public class DespachanteResultado
    {
        public List<Despachante> Despachantes { get; set; }
        public int Total { get; set; }
    }
}
