/*
 * Four settable members: a success flag, a RequiresPostComboAgente flag, and two string-to-string
 * maps for company and agent combo values, null until set.
 */
using System.Collections.Generic;

namespace Privenex.Advanced.Ratificacion.Entidades
{
    public class CanRatificarResultado
    {
        public bool WasSuccessful { get; set; }
        public bool RequiresPostComboAgente { get; set; }
        public Dictionary<string, string> ComboEmpresaValues { get; set; }
        public Dictionary<string, string> ComboAgenteValues { get; set; }
    }
}
