using System.Collections.Generic;

namespace Privenex.Advanced.Ratificacion.Entidades
{
    /// <summary>
    /// Wraps one ParsedResponse whose ResponseObject is a string-to-string dictionary.
    /// </summary>
    public class ResponseAutoLoginGetOperadoresComboKit
    {
        public ParsedResponse<Dictionary<string, string>> ParsedResponse { get; set; }
    }
}
